using System.Reflection;
using Volo.Abp.Application.Dtos;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement;

/// <summary>
/// The module's data for the life of the process: MCP servers, and workspaces with their MCP server
/// connections. One instance per process; the application services hold its lock while they read or
/// change it.
/// </summary>
public class AIManagementInMemoryStore
{
    public Dictionary<Guid, McpServerRecord> McpServers { get; } = new();

    public Dictionary<Guid, WorkspaceRecord> Workspaces { get; } = new();

    /// <summary>
    /// Sorts by <see cref="PagedAndSortedResultRequestDto.Sorting"/> ("Name", "CreationTime DESC",
    /// "name desc, DisplayName"; newest first when empty), then takes the requested page.
    /// </summary>
    public static PagedResultDto<T> GetPage<T>(IReadOnlyCollection<T> items, PagedAndSortedResultRequestDto input)
    {
        var sorting = string.IsNullOrWhiteSpace(input.Sorting) ? "CreationTime DESC" : input.Sorting;
        IOrderedEnumerable<T>? sorted = null;
        foreach (var field in sorting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = field.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var property = typeof(T).GetProperty(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new ArgumentException($"Cannot sort by '{words[0]}'.");
            var descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
            Func<T, object?> key = x => property.GetValue(x);
            sorted = sorted == null
                ? descending ? items.OrderByDescending(key) : items.OrderBy(key)
                : descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
        }

        return new PagedResultDto<T>(items.Count, (sorted ?? items.AsEnumerable()).Skip(input.SkipCount).Take(input.MaxResultCount).ToList());
    }
}

/// <summary>A stored MCP server: its configuration and the outcome of the last connection test.</summary>
public class McpServerRecord : McpServerDetailDto
{
    public int ToolCount { get; set; }

    public string? ConnectionError { get; set; }

    public DateTime? LastConnectedAt { get; set; }
}

/// <summary>A stored workspace and the MCP servers it is connected to.</summary>
public class WorkspaceRecord : WorkspaceDetailDto
{
    public List<WorkspaceMcpServerConnection> McpServerConnections { get; set; } = new();
}

public class WorkspaceMcpServerConnection
{
    public Guid McpServerId { get; set; }

    public bool IsEnabled { get; set; }
}
