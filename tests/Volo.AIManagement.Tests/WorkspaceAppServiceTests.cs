/*
 * Tests the workspace application service together with the MCP server service. Both come from one
 * provider that is built again for every test instance. The cases cover name rules, duplication,
 * the lifecycle of a workspace's MCP server connections, and the providers the service offers.
 * Refusals are expected as UserFriendlyException.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;
using Xunit;

namespace Volo.AIManagement.Tests;

public class WorkspaceAppServiceTests
{
    private readonly IWorkspaceAppService _service;
    private readonly IMcpServerAppService _mcpServers;

    public WorkspaceAppServiceTests()
    {
        // Both services share this provider, so workspace connections can see the servers created
        // through _mcpServers.
        var provider = new ServiceCollection().AddLogging().AddApplication<AIManagementBlazorModule>().BuildServiceProvider();
        _service = provider.GetRequiredService<IWorkspaceAppService>();
        _mcpServers = provider.GetRequiredService<IMcpServerAppService>();
    }

    [Fact]
    public async Task Create_and_update_refuse_a_missing_or_taken_name()
    {
        await _service.CreateAsync(new WorkspaceCreateInput { Name = "Support" });
        var sales = await _service.CreateAsync(new WorkspaceCreateInput { Name = "Sales" });

        // Names are unique regardless of case: "support" clashes with "Support", and so does
        // renaming Sales to "SUPPORT". A blank name and a lookup of an unknown name fail as well.
        await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateAsync(new WorkspaceCreateInput { Name = "support" }));
        await Assert.ThrowsAsync<UserFriendlyException>(() => _service.CreateAsync(new WorkspaceCreateInput { Name = " " }));
        await Assert.ThrowsAsync<UserFriendlyException>(() => _service.UpdateAsync(sales.Id, new WorkspaceUpdateInput { Name = "SUPPORT" }));
        await Assert.ThrowsAsync<UserFriendlyException>(() => _service.GetByNameAsync("Marketing"));
        // Keeping a workspace's own name on update is allowed.
        await _service.UpdateAsync(sales.Id, new WorkspaceUpdateInput { Name = "Sales", ModelName = "small" });

        // Lookup by name also ignores case.
        Assert.Equal("small", (await _service.GetByNameAsync("sales")).ModelName);
        // The refused creates stored nothing, so exactly two workspaces exist.
        Assert.Equal(2, (await _service.GetListAsync(new WorkspaceGetListInput())).TotalCount);
    }

    [Fact]
    public async Task Duplicate_copies_the_configuration_and_connections_and_takes_the_given_values()
    {
        var files = await _mcpServers.CreateAsync(new McpServerCreateInput { Name = "files" });
        var time = await _mcpServers.CreateAsync(new McpServerCreateInput { Name = "time" });
        var source = await _service.CreateAsync(new WorkspaceCreateInput
        {
            Name = "Support", Provider = "OpenAI", ModelName = "small", ApiBaseUrl = "http://127.0.0.1:5100/v1", SystemPrompt = "Be brief.",
            Temperature = 0.5f, VectorStoreProvider = "InMemory", McpServers = [new() { McpServerId = files.Id }]
        });

        // The first copy overrides only ModelName and the second only the connections; everything
        // else comes from the source.
        await _service.DuplicateAsync(source.Id, new WorkspaceDuplicateInput { Name = "Support 2", ModelName = "large" });
        await _service.DuplicateAsync(source.Id, new WorkspaceDuplicateInput { Name = "Support 3", McpServers = [new() { McpServerId = time.Id }] });

        var copy = await _service.GetByNameAsync("Support 2");
        Assert.NotEqual(source.Id, copy.Id);
        Assert.Equal(("OpenAI", "large", "http://127.0.0.1:5100/v1", "Be brief.", 0.5f, "InMemory"),
            (copy.Provider, copy.ModelName, copy.ApiBaseUrl, copy.SystemPrompt, copy.Temperature, copy.VectorStoreProvider));
        // When the input gives no McpServers, the copy takes over the source's connections.
        Assert.Equal("files", Assert.Single(await _service.GetMcpServerConnectionsAsync(copy.Id)).McpServer.Name);
        var third = await _service.GetByNameAsync("Support 3");
        // Given connections replace the source's rather than add to them: "Support 3" has only
        // time, not files.
        Assert.Equal("time", Assert.Single(await _service.GetMcpServerConnectionsAsync(third.Id)).McpServer.Name);
        // A copy may not take an existing name.
        await Assert.ThrowsAsync<UserFriendlyException>(() => _service.DuplicateAsync(source.Id, new WorkspaceDuplicateInput { Name = "Support" }));
    }

    [Fact]
    public async Task Connections_start_enabled_switch_on_and_off_and_go_with_removal_or_the_server()
    {
        var files = await _mcpServers.CreateAsync(new McpServerCreateInput { Name = "files" });
        var time = await _mcpServers.CreateAsync(new McpServerCreateInput { Name = "time" });
        var workspace = await _service.CreateAsync(new WorkspaceCreateInput { Name = "Support" });
        async Task<string> ConnectionsAsync() => string.Join(",",
            (await _service.GetMcpServerConnectionsAsync(workspace.Id)).Select(x => $"{x.McpServer.Name}:{x.IsEnabled}"));

        await _service.AddMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerConnectionInput { McpServerId = files.Id });
        await _service.AddMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerConnectionInput { McpServerId = time.Id });
        // Added connections start enabled.
        Assert.Equal("files:True,time:True", await ConnectionsAsync());

        await _service.UpdateMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerUpdateInput { McpServerId = files.Id, IsEnabled = false });
        Assert.Equal("files:False,time:True", await ConnectionsAsync());
        await _service.UpdateMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerUpdateInput { McpServerId = files.Id, IsEnabled = true });
        Assert.Equal("files:True,time:True", await ConnectionsAsync());

        // Removing a connection leaves the server in place, while deleting a server also removes
        // its connection.
        await _service.RemoveMcpServerConnectionAsync(workspace.Id, files.Id);
        Assert.Equal("time:True", await ConnectionsAsync());
        await _mcpServers.DeleteAsync(time.Id);
        Assert.Equal("", await ConnectionsAsync());
        // A removed connection can be added again, and it starts enabled once more.
        await _service.AddMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerConnectionInput { McpServerId = files.Id });
        Assert.Equal("files:True", await ConnectionsAsync());
    }

    [Fact]
    public async Task Offers_the_providers_the_module_can_call()
    {
        // The provider filter ignores case. Exactly one provider is on offer: "openai" finds it
        // and "Azure" finds nothing.
        Assert.Equal("OpenAI", Assert.Single((await _service.GetProvidersAsync(new WorkspaceGetProvidersInput { Filter = "openai" })).Items).Provider);
        Assert.Empty((await _service.GetProvidersAsync(new WorkspaceGetProvidersInput { Filter = "Azure" })).Items);
        Assert.Equal("OpenAI", Assert.Single((await _service.GetEmbedderProvidersAsync()).Items).Provider);
        Assert.Equal("InMemory", Assert.Single((await _service.GetVectorStoreProvidersAsync()).Items).Provider);

        var template = await _service.GetProviderTemplateAsync("OpenAI");
        // The provider's template reports that it takes both an API key and an API URL.
        Assert.Equal((true, true, "OpenAI"), (template.HasApiKey, template.HasApiUrl, Assert.Single(template.Providers).Provider));
    }
}
