/*
 * Renders the MCP servers page with bUnit on the real module and compares what it shows with what
 * IMcpServerAppService reports as stored. Every AIManagement permission is granted unless a test
 * withdraws one. Tests drive the page as a user would, through buttons, labelled fields and the
 * search form, and wait out its asynchronous reloads with WaitForAssertion. McpServersPageQueries
 * supplies the lookups by visible text.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Xunit;
using McpServersPage = Volo.AIManagement.Blazor.Pages.AIManagement.McpServers.McpServers;

namespace Volo.AIManagement.Tests;

public class McpServersPageTests : BunitContext
{
    public McpServersPageTests()
    {
        Services.AddLogging();
        // bunit's placeholder authorization service gives way to the module's (permission policies).
        Services.RemoveAll<IAuthorizationService>();
        Services.AddApplication<AIManagementBlazorModule>();
        // Starts from every permission so that a single test can remove one.
        Services.Configure<LocalUserOptions>(o => o.GrantedPermissions.UnionWith(AIManagementPermissions.GetAll()));
        // Loose mode returns defaults for page JS calls that no test sets up.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private IMcpServerAppService Service => Services.GetRequiredService<IMcpServerAppService>();

    private IRenderedComponent<McpServersPage> RenderPage(string query = "")
    {
        // Navigates before rendering so that the page sees the query string, such as
        // openCreateModal.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/ai-management/mcp-servers" + query);
        return Render<McpServersPage>();
    }

    /// <summary>
    /// Reads back the stored servers by name as name:display name:transport:command-or-endpoint.
    /// Command and endpoint are concatenated, so a stdio server shows its command and an HTTP one
    /// its endpoint, for example everything::Stdio:node.
    /// </summary>
    private async Task<string> StoredAsync() =>
        string.Join("|", (await Service.GetListAsync(new McpServerGetListInput { Sorting = "Name" })).Items
            .Select(x => $"{x.Name}:{x.DisplayName}:{x.TransportType}:{x.Command}{x.Endpoint}"));

    /// <summary>
    /// Takes the text of each body row's second cell, which these tests treat as the server name.
    /// </summary>
    private static string Names(IRenderedComponent<McpServersPage> page) =>
        string.Join(",", page.FindAll("tbody tr").Select(r => r.Children[1].TextContent.Trim()));

    [Fact]
    public async Task Lists_the_servers_newest_first_and_pages_and_sorts_them_through_the_service()
    {
        // The 5 ms gaps give each server a distinct creation time, which fixes the newest-first
        // order; the first page then holds ten servers.
        for (var i = 1; i <= 12; i++)
        {
            await Service.CreateAsync(new McpServerCreateInput { Name = $"s{i:00}", Command = "npx" });
            await Task.Delay(5);
        }

        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal("s12,s11,s10,s09,s08,s07,s06,s05,s04,s03", Names(page)));
        Assert.Contains("Standard I/O (stdio)", page.Find("tbody tr").TextContent);

        // Page two holds the two oldest servers.
        page.Button("2", ".pagination").Click();
        page.WaitForAssertion(() => Assert.Equal("s02,s01", Names(page)));

        // Sorting by name keeps the current page, so page two now holds s11 and s12.
        page.FindAll("thead th").First(th => th.TextContent.Trim() == "Name").Click();
        page.WaitForAssertion(() => Assert.Equal("s11,s12", Names(page)));

        // A search lists its first page, and the pager goes with it.
        page.Find("input.get-list-input-filter").Input("s");
        page.Button("Submit", "#search-form").Click();
        page.WaitForAssertion(() => Assert.Equal("s01,s02,s03,s04,s05,s06,s07,s08,s09,s10", Names(page)));
        Assert.Equal("1", page.Find(".pagination .active").TextContent.Trim());
        page.Button("2", ".pagination").Click();
        page.WaitForAssertion(() => Assert.Equal("s11,s12", Names(page)));
    }

    [Fact]
    public async Task New_saves_a_stdio_server_only_once_it_has_a_command()
    {
        var page = RenderPage();
        page.Button("New MCP server").Click();
        page.Field("Name").Input("everything");

        // A name without a command must be rejected inside the dialog, and nothing may be stored.
        page.Button("Save", ".modal").Click();

        page.WaitForAssertion(() => Assert.Contains("A command is required for a stdio server.", page.Find(".modal").TextContent));
        Assert.Equal("", await StoredAsync());

        // Field skips hidden sections, so the stdio section must be opened before its Command
        // input can be found.
        page.Button("Stdio configuration").Click();
        page.Field("Command").Input("node");
        page.Field("Arguments").Input("node_modules/@modelcontextprotocol/server-everything/dist/index.js stdio");
        page.Button("Save", ".modal").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        // The display name was left empty, hence the double colon.
        Assert.Equal("everything::Stdio:node", await StoredAsync());
        Assert.Equal("everything", Names(page));
    }

    [Fact]
    public async Task New_saves_an_http_server_only_once_it_has_an_endpoint()
    {
        var page = RenderPage();
        page.Button("New MCP server").Click();
        page.Field("Name").Input("remote");
        // Switching the transport moves the requirement from a command to an endpoint.
        page.Field("Transport type").Change(nameof(McpServerTransportType.StreamableHttp));

        page.Button("Save", ".modal").Click();

        page.WaitForAssertion(() => Assert.Contains("An endpoint is required for an HTTP server.", page.Find(".modal").TextContent));
        Assert.Equal("", await StoredAsync());

        page.Button("HTTP configuration").Click();
        page.Field("Endpoint").Input("http://127.0.0.1:3001/mcp");
        page.Field("Headers").Input("X-Api-Key: 42");
        page.Button("Save", ".modal").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        Assert.Equal("remote::StreamableHttp:http://127.0.0.1:3001/mcp", await StoredAsync());
        // StoredAsync leaves out headers, so they are read from the detail of the only stored
        // server.
        Assert.Equal("X-Api-Key: 42", (await Service.GetAsync((await Service.GetListAsync(new())).Items[0].Id)).Headers);
    }

    [Fact]
    public async Task Edit_changes_the_display_name()
    {
        await Service.CreateAsync(new McpServerCreateInput { Name = "files", DisplayName = "Files", Command = "npx" });
        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal("files", Names(page)));

        page.Button("Edit").Click();
        // Waits until the dialog has loaded the stored display name before typing over it.
        page.WaitForAssertion(() => Assert.Equal("Files", page.Field("Display name").GetAttribute("value")));
        page.Field("Display name").Input("File system");
        page.Button("Save", ".modal").Click();

        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
        Assert.Equal("files:File system:Stdio:npx", await StoredAsync());
        Assert.Contains("File system", page.Find("tbody tr").TextContent);
    }

    [Fact]
    public async Task Delete_removes_the_server_only_when_the_user_confirms()
    {
        await Service.CreateAsync(new McpServerCreateInput { Name = "files", Command = "npx" });
        // The confirmation appears in a separately rendered UiMessageAlert, not inside the page,
        // so that component is rendered first.
        var dialog = Render<UiMessageAlert>();
        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal("files", Names(page)));

        page.Button("Delete").Click();
        dialog.WaitForAssertion(() => Assert.Contains("The MCP server 'files' will be deleted.", dialog.Markup));
        // Answering No must leave the server in place.
        dialog.FindAll("button").Single(b => b.TextContent == "No").Click();
        Assert.Equal("files::Stdio:npx", await StoredAsync());

        page.Button("Delete").Click();
        // Clicks inside WaitForAssertion so the Yes button is retried until the second
        // confirmation has rendered.
        dialog.WaitForAssertion(() => dialog.FindAll("button").Single(b => b.TextContent == "Yes").Click());

        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        Assert.Equal("", await StoredAsync());
    }

    [Fact]
    public async Task Search_lists_the_servers_whose_name_matches()
    {
        await Service.CreateAsync(new McpServerCreateInput { Name = "files", Command = "npx" });
        await Service.CreateAsync(new McpServerCreateInput { Name = "everything", Command = "node" });
        var page = RenderPage();
        // Waiting for both rows first ensures the filtered result cannot be mistaken for the
        // initial load.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));

        page.Find(".get-list-input-filter").Input("every");
        page.Find("#search-form button[type=submit]").Click();

        page.WaitForAssertion(() => Assert.Equal("everything", Names(page)));
    }

    [Fact]
    public async Task Transport_filter_lists_the_servers_of_that_transport()
    {
        await Service.CreateAsync(new McpServerCreateInput { Name = "files", Command = "npx" });
        await Service.CreateAsync(new McpServerCreateInput { Name = "remote", TransportType = McpServerTransportType.Sse, Endpoint = "http://127.0.0.1:1/sse" });
        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));

        // The select in the filter row limits the grid to one transport; the empty value clears
        // it, and both servers return.
        page.Find(".datagrid-filter-row select").Change(nameof(McpServerTransportType.Sse));
        page.WaitForAssertion(() => Assert.Equal("remote", Names(page)));

        page.Find(".datagrid-filter-row select").Change("");
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr").Count));
    }

    [Fact]
    public void Query_openCreateModal_opens_the_page_with_a_fresh_create_dialog()
    {
        var page = RenderPage("?openCreateModal=true");

        // The query alone opens the create dialog, empty and with Stdio preselected.
        page.WaitForAssertion(() => Assert.Equal("New MCP server", page.Find(".modal .modal-title").TextContent));
        Assert.Equal("", page.Field("Name").GetAttribute("value") ?? "");
        Assert.Equal(nameof(McpServerTransportType.Stdio), page.Field("Transport type").GetAttribute("value"));
    }

    [Theory]
    [InlineData(AIManagementPermissions.McpServers.Create, "Edit,Delete,Test connection")]
    [InlineData(AIManagementPermissions.McpServers.Update, "Delete")]
    [InlineData(AIManagementPermissions.McpServers.Delete, "Edit,Test connection")]
    public async Task Actions_follow_the_permissions_and_openCreateModal_needs_the_create_permission(string withheld, string rowActions)
    {
        // Withdraws one permission before the first service is resolved, because the test's
        // service collection can no longer change after that.
        Services.Configure<LocalUserOptions>(o => o.GrantedPermissions.Remove(withheld));
        await Service.CreateAsync(new McpServerCreateInput { Name = "files", Command = "npx" });

        var page = RenderPage("?openCreateModal=true");

        page.WaitForAssertion(() => Assert.Equal("files", Names(page)));
        // Row actions by withheld permission. Without Create, all three appear. Without Update,
        // only Delete remains, so Test connection needs Update as well. Without Delete, Edit and
        // Test connection remain.
        Assert.Equal(rowActions, string.Join(",", page.FindAll("tbody .entity-action").Select(b => b.TextContent.Trim())));
        // Without Create, neither the New button nor the dialog requested by the query may appear.
        var mayCreate = withheld != AIManagementPermissions.McpServers.Create;
        Assert.Equal(mayCreate, page.FindAll("button").Any(b => b.TextContent.Trim() == "New MCP server"));
        Assert.Equal(mayCreate, page.FindAll(".modal").Count == 1);
    }

    [Fact]
    public void Create_dialog_stays_open_on_a_click_outside_it_and_closes_on_cancel()
    {
        var page = RenderPage("?openCreateModal=true");
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".modal")));

        // Clicking the modal element itself must not close it; only Cancel does.
        page.Find(".modal").Click();
        Assert.Single(page.FindAll(".modal"));

        page.Button("Cancel", ".modal").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
    }

    /// <summary>
    /// Each row gives the transport, the name, and a command or endpoint. A blank or
    /// whitespace-only value counts as missing, and a null error means the save must succeed and
    /// store one server.
    /// </summary>
    [Theory]
    [InlineData("Stdio", "", "node", "The Name field is required.")]
    [InlineData("Stdio", "a", "   ", "A command is required")]
    [InlineData("Stdio", "a", "node", null)]
    [InlineData("Sse", "a", " ", "An endpoint is required")]
    [InlineData("Sse", "a", "http://127.0.0.1:1/sse", null)]
    [InlineData("StreamableHttp", "a", "", "An endpoint is required")]
    public async Task Save_requires_a_name_and_the_command_of_a_stdio_server_or_the_endpoint_of_an_http_one(
        string transport, string name, string commandOrEndpoint, string? error)
    {
        var page = RenderPage();
        page.Button("New MCP server").Click();
        page.Field("Name").Input(name);
        page.Field("Transport type").Change(transport);
        // Opens the configuration section of the chosen transport so that Field can reach its
        // input.
        page.Button(transport == "Stdio" ? "Stdio configuration" : "HTTP configuration").Click();
        page.Field(transport == "Stdio" ? "Command" : "Endpoint").Input(commandOrEndpoint);

        page.Button("Save", ".modal").Click();

        if (error == null)
        {
            page.WaitForAssertion(() => Assert.Empty(page.FindAll(".modal")));
            Assert.Single((await Service.GetListAsync(new())).Items);
        }
        else
        {
            page.WaitForAssertion(() => Assert.Contains(error, page.Find(".modal").TextContent));
            Assert.Empty((await Service.GetListAsync(new())).Items);
        }
    }
}

/// <summary>
/// Lookups by visible text for the page tests. Field ignores form groups that have an ancestor
/// styled display:none, so a collapsed section must be opened before its fields can be found. It
/// returns the first input, select or textarea of the first group whose label starts with the given
/// text.
/// </summary>
internal static class McpServersPageQueries
{
    /// <summary>
    /// Finds the first button whose trimmed text equals text, inside the CSS scope given by within;
    /// the empty default searches the whole page. First throws when no button matches.
    /// </summary>
    public static IElement Button<T>(this IRenderedComponent<T> page, string text, string within = "")
        where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll($"{within} button").First(b => b.TextContent.Trim() == text);

    /// <summary>The input, select or textarea of the visible field whose label starts with the text.</summary>
    public static IElement Field<T>(this IRenderedComponent<T> page, string label)
        where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll(".modal .mb-3")
            .Where(f => f.Ancestors<IElement>().All(a => a.GetAttribute("style")?.Contains("display:none") != true))
            .First(f => f.QuerySelector("label")?.TextContent.Trim().StartsWith(label) == true)
            .QuerySelector("input, select, textarea")!;
}
