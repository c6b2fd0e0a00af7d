/*
 * Tests the MCP server application service against a provider that is built again for every test,
 * because xUnit constructs the class once per test and the field initializer runs each time. The
 * cases cover filtering, sorting and paging of the list, and updates. They also cover connection
 * tests that launch a real stdio server through node, or a command that cannot start, checking
 * that each outcome is written back onto the stored server.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Xunit;

namespace Volo.AIManagement.Tests;

public class McpServerAppServiceTests
{
    private readonly IMcpServerAppService _service = new ServiceCollection().AddLogging()
        .AddApplication<AIManagementBlazorModule>().BuildServiceProvider().GetRequiredService<IMcpServerAppService>();

    [Fact]
    public async Task List_filters_by_name_or_display_name_and_activity_then_sorts_and_pages()
    {
        // Created in this order. "git" is inactive and only its display name contains FILES;
        // "time" has no display name.
        foreach (var (name, displayName, isActive) in new[] { ("files", "File system", true), ("everything", "Everything", true), ("git", "Git FILES", false), ("time", null, true) })
        {
            await _service.CreateAsync(new McpServerCreateInput { Name = name, DisplayName = displayName, IsActive = isActive });
        }

        async Task<string> NamesAsync(McpServerGetListInput input)
        {
            var page = await _service.GetListAsync(input);
            return page.TotalCount + ":" + string.Join(",", page.Items.Select(x => x.Name));
        }

        // Without sorting the newest comes first, the reverse of creation order.
        Assert.Equal("4:time,git,everything,files", await NamesAsync(new McpServerGetListInput()));
        // The filter matches name or display name ignoring case: "files" by its name, "git" by its
        // display name.
        Assert.Equal("2:git,files", await NamesAsync(new McpServerGetListInput { Filter = "FILE" }));
        // Adding IsActive drops the inactive "git".
        Assert.Equal("1:files", await NamesAsync(new McpServerGetListInput { Filter = "file", IsActive = true }));
        // TotalCount is taken before paging. By name descending the order is time, git, files,
        // everything; skipping one and taking two leaves git, files, while the count stays 4.
        Assert.Equal("4:git,files", await NamesAsync(new McpServerGetListInput { Sorting = "name desc", SkipCount = 1, MaxResultCount = 2 }));
        Assert.Equal("4:everything,files", await NamesAsync(new McpServerGetListInput { Sorting = "Name", MaxResultCount = 2 }));
    }

    [Fact]
    public async Task Update_with_an_empty_concurrency_stamp_changes_the_stored_server()
    {
        var created = await _service.CreateAsync(new McpServerCreateInput { Name = "everything", Command = "npx" });

        // Copies the created server and sends an empty ConcurrencyStamp; the update must still be
        // stored, keeping the name and the creation time.
        await _service.UpdateAsync(created.Id, new McpServerUpdateInput(created) { Command = "node", ConcurrencyStamp = "" });

        var stored = await _service.GetAsync(created.Id);
        Assert.Equal(("everything", "node", created.CreationTime), (stored.Name, stored.Command, stored.CreationTime));
    }

    [Fact]
    public async Task Test_connection_lists_the_tools_of_a_stdio_server_and_keeps_the_outcome()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "package.json")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        // The script path is quoted, so the server must still start when the arguments carry
        // quotes.
        var server = await _service.CreateAsync(new McpServerCreateInput
        {
            Name = "everything", TransportType = McpServerTransportType.Stdio, Command = "node", WorkingDirectory = root,
            Arguments = "\"node_modules/@modelcontextprotocol/server-everything/dist/index.js\" stdio", TimeoutSeconds = 60
        });

        var result = await _service.TestConnectionAsync(server.Id);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(("mcp-servers/everything", "Everything Reference Server"), (result.ServerName, result.DisplayName));
        Assert.Contains("\"message\"", Assert.Single(result.Tools, x => x.Name == "echo").ParametersSchema);
        var listed = Assert.Single((await _service.GetListAsync(new McpServerGetListInput())).Items);
        // Success is kept on the stored server: its tool count, no error, and a connection time.
        Assert.Equal((result.Tools.Count, null, true), (listed.ToolCount, listed.ConnectionError, listed.LastConnectedAt != null));
    }

    [Fact]
    public async Task Test_connection_returns_the_failure_of_a_command_that_cannot_start()
    {
        var server = await _service.CreateAsync(new McpServerCreateInput { Name = "missing", Command = "no-such-mcp-server-command", TimeoutSeconds = 10 });

        var result = await _service.TestConnectionAsync(server.Id);

        Assert.False(result.Success);
        Assert.False(string.IsNullOrWhiteSpace(result.ErrorMessage));
        var listed = Assert.Single((await _service.GetListAsync(new McpServerGetListInput())).Items);
        // Failure is kept too: no tools, the same error text, and no connection time.
        Assert.Equal((0, result.ErrorMessage, null), (listed.ToolCount, listed.ConnectionError, listed.LastConnectedAt));
    }
}
