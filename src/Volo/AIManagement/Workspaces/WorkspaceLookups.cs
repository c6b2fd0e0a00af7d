/*
 * Request and result shapes for workspaces and their provider names. List requests build on ABP's
 * paged and sorted request and add an optional Filter text. Provider entries pair a Provider key
 * with a DisplayName. ProviderInformationDto tells what a provider offers: its models as one
 * comma-separated string, whether it has an API key and URL, and whether models can be fetched.
 * The MCP types link a workspace to an MCP server by McpServerId: one is created with secret
 * values, one sets IsEnabled, and one returns the server with its state.
 */
using Volo.Abp.Application.Dtos;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Workspaces;

public class WorkspaceGetListInput : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }
}

public class WorkspaceGetProvidersInput
{
    public string? Filter { get; set; }
}

public class WorkspaceProviderDto
{
    public string Provider { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;
}

public class EmbedderProviderDto
{
    public string Provider { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;
}

public class VectorStoreProviderDto
{
    public string Provider { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;
}

public class ProviderInformationDto
{
    public List<WorkspaceProviderDto> Providers { get; set; } = new();

    /// <summary>Comma-separated model names.</summary>
    public string? ModelList { get; set; }

    public bool HasApiKey { get; set; }

    public bool HasApiUrl { get; set; }

    public bool SupportsModelRetrieval { get; set; }
}

public class GetWorkspaceMcpServerLookupInput
{
    public int PageSize { get; set; }
}

public class WorkspaceMcpServerDto
{
    public Guid McpServerId { get; set; }

    public bool IsEnabled { get; set; }

    /// <summary>
    /// The default! initializer leaves McpServer null until something assigns it; it only stops the
    /// nullable warning.
    /// </summary>
    public McpServerDto McpServer { get; set; } = default!;
}

public class WorkspaceMcpServerConnectionInput
{
    public Guid McpServerId { get; set; }
}

public class WorkspaceMcpServerUpdateInput
{
    public Guid McpServerId { get; set; }

    public bool IsEnabled { get; set; }
}

public class WorkspaceMcpServerCreateInput
{
    public Guid McpServerId { get; set; }

    /// <summary>
    /// This list starts empty rather than null.
    /// </summary>
    public List<AIManagementSecretValueDto> SecretValues { get; set; } = new();
}

public enum WorkspaceCeTenantTab
{
    AIProvider,
    Embedder,
    VectorStore
}

/// <summary>The chat and embedding providers the module can call.</summary>
public static class AIManagementProviders
{
    /// <summary>An OpenAI-compatible endpoint, reached at the workspace's ApiBaseUrl.</summary>
    public const string OpenAI = "OpenAI";
}

public static class AIManagementVectorStoreProviders
{
    public const string InMemory = "InMemory";
    public const string PgVector = "PgVector";
}
