/*
 * Checks two pieces of module wiring: which main menu entries appear for a set of granted
 * permissions, and how the object mapper turns an MCP server detail into an update input. Each
 * case builds its own provider that grants only the permissions it is given.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.ObjectMapping;
using Volo.Abp.UI.Navigation;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Xunit;

namespace Volo.AIManagement.Tests;

public class ModuleTests
{
    private static ServiceProvider CreateServices(params string[] granted)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddApplication<AIManagementBlazorModule>();
        services.Configure<LocalUserOptions>(o => o.GrantedPermissions.UnionWith(granted));
        return services.BuildServiceProvider();
    }

    [Theory]
    [InlineData(null, "AI Management", "Workspaces|MCP Servers")]
    [InlineData(AIManagementPermissions.McpServers.Default, null, null)]
    [InlineData(AIManagementPermissions.Workspaces.Default, "AI Management", "Workspaces")]
    public async Task Main_menu_shows_the_items_whose_permissions_are_granted(string? granted, string? group, string? items)
    {
        // A null row grants every permission; any other row grants only the one named.
        using var provider = CreateServices(granted == null ? AIManagementPermissions.GetAll() : [granted]);

        var menu = await provider.GetRequiredService<IMenuManager>().GetAsync(StandardMenus.Main);

        // Expects at most one second-level item across the main menu, the AI Management group;
        // SingleOrDefault throws if there are more.
        var aiManagement = menu.Items.SelectMany(i => i.Items).SingleOrDefault();
        Assert.Equal(group, aiManagement?.DisplayName);
        // With only the MCP servers permission, no group appears at all. With only the workspaces
        // permission, the group shows Workspaces alone.
        Assert.Equal(items, aiManagement == null ? null : string.Join("|", aiManagement.Items.Select(i => i.DisplayName)));
        if (aiManagement != null)
        {
            // Workspaces leads the group whenever the group is shown.
            Assert.Equal("/ai-management/workspaces", aiManagement.Items[0].Url);
        }
    }

    [Fact]
    public void Mapper_copies_the_detail_into_the_update_input_and_leaves_the_stamp_unset()
    {
        using var provider = CreateServices();
        var mapper = provider.GetRequiredService<IObjectMapper<AIManagementBlazorModule>>();
        var detail = new McpServerDetailDto
        {
            Id = Guid.NewGuid(), Name = "everything", DisplayName = "Everything", Description = "all tools",
            IsActive = true, TransportType = McpServerTransportType.Stdio, Command = "node", Arguments = "index.js stdio",
            Endpoint = "http://127.0.0.1:3001/mcp", Headers = "X-Key: 1", AuthType = McpServerAuthType.Bearer, ApiKey = "secret",
            TimeoutSeconds = 30, ExtraProperties = { ["x"] = 1 }
        };

        var input = mapper.Map<McpServerDetailDto, McpServerUpdateInput>(detail);

        Assert.Equal(("everything", "Everything", "all tools", true), (input.Name, input.DisplayName, input.Description, input.IsActive));
        Assert.Equal((McpServerTransportType.Stdio, "node", "index.js stdio"), (input.TransportType, input.Command, input.Arguments));
        Assert.Equal(("http://127.0.0.1:3001/mcp", "X-Key: 1", McpServerAuthType.Bearer, "secret", 30),
            (input.Endpoint, input.Headers, input.AuthType, input.ApiKey, input.TimeoutSeconds));
        // Every other field is copied, but ConcurrencyStamp stays null.
        Assert.Null(input.ConcurrencyStamp);
    }
}
