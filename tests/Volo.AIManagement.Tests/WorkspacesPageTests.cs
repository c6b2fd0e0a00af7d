/*
 * Drives the workspaces list page with bUnit over the Blazor module's services. It covers
 * creating, editing, duplicating and deleting workspaces, connecting MCP servers, the query-string
 * shortcut to an edit dialog, and showing only the actions the local user is granted. xUnit makes
 * a new class instance for each test, so each test gets its own context, disposed at the end.
 * AddServices has to run before any service is resolved. RenderPage then navigates to the list
 * URL, renders the message host and the page, and waits for the table. Small helpers find modals
 * by title, inputs by label, rows by name and buttons by trimmed text. Confirmations are clicked
 * without awaiting and answered through the message host.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.PermissionManagement.Blazor.Components;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using Xunit;
using WorkspacesPage = Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces.Workspaces;

namespace Volo.AIManagement.Tests;

public class WorkspacesPageTests : IDisposable
{
    /// <summary>
    /// Holds the services and every rendered component of one test.
    /// </summary>
    private readonly BunitContext _context = new();
    /// <summary>
    /// RenderPage sets these; they hold default! placeholders until then.
    /// </summary>
    private IRenderedComponent<UiMessageAlert> _messages = default!;
    private IRenderedComponent<WorkspacesPage> _page = default!;

    /// <summary>
    /// Resolved from the context on each access, after AddServices has registered the module.
    /// </summary>
    private IWorkspaceAppService Service => _context.Services.GetRequiredService<IWorkspaceAppService>();

    /// <summary>
    /// With no permissions passed, every permission is granted. Passing some grants only those.
    /// </summary>
    private void AddServices(params string[] granted)
    {
        _context.JSInterop.Mode = JSRuntimeMode.Loose;
        _context.Services.AddApplication<AIManagementBlazorModule>();
        // bUnit's placeholder authorization service gives way to the real one over the local user's grants.
        _context.Services.Replace(ServiceDescriptor.Transient<IAuthorizationService, DefaultAuthorizationService>());
        // UnionWith adds to the local user's granted set. The permission tests pass explicit lists
        // to see which buttons disappear.
        _context.Services.Configure<LocalUserOptions>(o => o.GrantedPermissions.UnionWith(granted.Length == 0 ? AIManagementPermissions.GetAll() : granted));
    }

    private void RenderPage(string query = "")
    {
        // Navigating before rendering lets the page read the query string, such as openEditModal,
        // on its first render.
        _context.Services.GetRequiredService<NavigationManager>().NavigateTo("/ai-management/workspaces" + query);
        // Rendering the message host again in a later call replaces the one a test reads dialogs
        // from.
        _messages = _context.Render<UiMessageAlert>();
        _page = _context.Render<WorkspacesPage>();
        // Waits until the list has loaded and the table exists, so callers can query rows at once.
        _page.WaitForAssertion(() => Assert.NotNull(_page.Find("table")));
    }

    /// <summary>
    /// Creates "support" through the service with a fixed provider, model, URL, prompt and
    /// temperature. Later tests compare stored and copied values against these.
    /// </summary>
    private async Task<WorkspaceDetailDto> CreateSupportAsync(params WorkspaceMcpServerCreateInput[] mcpServers) =>
        await Service.CreateAsync(new WorkspaceCreateInput
        {
            Name = "support", Provider = "OpenAI", ModelName = "small", ApiBaseUrl = "http://127.0.0.1:5100/v1",
            SystemPrompt = "Be brief.", Temperature = 0.5f, McpServers = mcpServers.ToList()
        });

    /// <summary>
    /// Registers a stdio MCP server record named as given, for the connection and duplicate tests.
    /// </summary>
    private Task<McpServerDetailDto> CreateMcpServerAsync(string name) =>
        _context.Services.GetRequiredService<IMcpServerAppService>().CreateAsync(new McpServerCreateInput
        {
            Name = name, TransportType = McpServerTransportType.Stdio, Command = "node",
            Arguments = "node_modules/@modelcontextprotocol/server-everything/dist/index.js stdio"
        });

    /// <summary>Opens the new-workspace modal and waits until it shows its first tab.</summary>
    private async Task OpenNewWorkspace()
    {
        // Clicks the header's "New workspace" button, then waits until the modal's active tab
        // reads Basics.
        await Click(_page.Find(".card-header"), "New workspace");
        _page.WaitForAssertion(() => Assert.Equal("Basics", Modal("New workspace").QuerySelector(".nav-link.active")?.TextContent.Trim()));
    }

    /// <summary>
    /// The title is matched by prefix, so "MCP server connections" also finds "MCP server
    /// connections - support". Last takes the latest matching open modal in markup order.
    /// </summary>
    private IElement Modal(string title) =>
        _page.FindAll(".modal.show").Last(m => m.QuerySelector(".modal-title")?.TextContent.Trim().StartsWith(title) == true);

    /// <summary>The input of the field labelled so, in the scope.</summary>
    private static IElement Input(IElement scope, string label) =>
        scope.QuerySelectorAll("label.form-label").First(l => l.TextContent.Trim() == label).ParentElement!
            .QuerySelector("input, select, textarea")!;

    /// <summary>
    /// Looks at both buttons and links, and matches on exact trimmed text.
    /// </summary>
    private static Task Click(IElement scope, string text) =>
        scope.QuerySelectorAll("button, a").First(b => b.TextContent.Trim() == text).ClickAsync(new MouseEventArgs());

    /// <summary>
    /// Raises an input event, for fields that bind on each keystroke.
    /// </summary>
    private static Task Type(IElement input, string value) => input.InputAsync(new ChangeEventArgs { Value = value });

    /// <summary>
    /// Raises a change event, which selects and some bound inputs, such as Temperature and the MCP
    /// dialog name, react to.
    /// </summary>
    private static Task Choose(IElement input, string value) => input.ChangeAsync(new ChangeEventArgs { Value = value });

    /// <summary>
    /// Column 1 is matched by prefix, so with both "support" and "support-2" listed Row("support")
    /// finds two rows and Single throws. It is only used while one match exists.
    /// </summary>
    private IElement Row(string name) => _page.FindAll("tbody tr").Single(r => r.Children[1].TextContent.Trim().StartsWith(name));

    private List<string> ListedNames() => _page.FindAll("tbody tr").Select(r => r.Children[1].TextContent.Trim()).ToList();

    private Task ClickAction(string workspace, string action) => Click(Row(workspace), action);

    /// <summary>Clicks without waiting: the click waits for the answer to its confirmation.</summary>
    private static void ClickToConfirm(IElement scope, string text) => _ = Click(scope, text);

    private Task Answer(string button)
    {
        // Waits until the confirmation dialog exists before clicking inside it.
        _messages.WaitForAssertion(() => _messages.Find(".ui-message"));
        return Click(_messages.Find(".ui-message"), button);
    }

    [Fact]
    public async Task New_workspace_is_saved_listed_and_found_by_search()
    {
        AddServices();
        RenderPage();

        foreach (var name in new[] { "support", "sales" })
        {
            await OpenNewWorkspace();
            // Name and Instructions sit on the Basics tab; the provider fields need the AI
            // provider tab opened first.
            await Type(Input(Modal("New workspace"), "Name"), name);
            await Type(Input(Modal("New workspace"), "Instructions"), "Be brief.");
            await Click(Modal("New workspace"), "AI provider");
            await Choose(Input(Modal("New workspace"), "AI provider"), "OpenAI");
            await Type(Input(Modal("New workspace"), "Model"), "small");
            await Type(Input(Modal("New workspace"), "API URL"), "http://127.0.0.1:5100/v1");
            await Choose(Input(Modal("New workspace"), "Temperature"), "0.5");
            // Submits through the footer's submit button, so the form's validation runs.
            await Modal("New workspace").QuerySelector(".modal-footer button[type=submit]")!.ClickAsync(new MouseEventArgs());
            // Each name must be listed before the next creation starts.
            _page.WaitForAssertion(() => Assert.Contains(name, ListedNames()));
        }

        var support = await Service.GetByNameAsync("support");
        Assert.Equal(("OpenAI", "small", "http://127.0.0.1:5100/v1", "Be brief.", 0.5f),
            (support.Provider, support.ModelName, support.ApiBaseUrl, support.SystemPrompt, support.Temperature));
        // Types the filter and submits the form; "sup" must leave only "support".
        await Type(_page.Find("input.get-list-input-filter"), "sup");
        await _page.Find("form").SubmitAsync();
        _page.WaitForAssertion(() => Assert.Equal(["support"], ListedNames()));
    }

    [Fact]
    public async Task New_workspace_refuses_an_empty_name_and_a_taken_one()
    {
        AddServices();
        await CreateSupportAsync();
        RenderPage();
        await OpenNewWorkspace();

        // An empty name is stopped by form validation inside the modal.
        await Modal("New workspace").QuerySelector(".modal-footer button[type=submit]")!.ClickAsync(new MouseEventArgs());
        _page.WaitForAssertion(() => Assert.Contains("The Name field is required.", Modal("New workspace").TextContent));

        await Type(Input(Modal("New workspace"), "Name"), "support");
        // A taken name passes the form but is refused by the service; the refusal appears in the
        // message dialog.
        await Modal("New workspace").QuerySelector(".modal-footer button[type=submit]")!.ClickAsync(new MouseEventArgs());
        _messages.WaitForAssertion(() => Assert.Contains("already exists", _messages.Find(".ui-message-text").TextContent));
        // Only the first "support" exists after both refusals.
        Assert.Single((await Service.GetListAsync(new WorkspaceGetListInput())).Items);
    }

    [Fact]
    public async Task Edit_changes_the_description_and_model()
    {
        AddServices();
        var support = await CreateSupportAsync();
        RenderPage();

        await ClickAction("support", "Edit");
        _page.WaitForAssertion(() => Modal("Edit workspace"));
        await Click(Modal("Edit workspace"), "Embedder");
        // Hidden options are skipped. The embedder provider offers an empty choice and OpenAI.
        Assert.Equal(["", "OpenAI"], Input(Modal("Edit workspace"), "Embedder provider").QuerySelectorAll("option:not([hidden])").Select(o => o.GetAttribute("value")));
        await Click(Modal("Edit workspace"), "Basics");
        await Type(Input(Modal("Edit workspace"), "Description"), "Answers customers.");
        await Click(Modal("Edit workspace"), "AI provider");
        await Type(Input(Modal("Edit workspace"), "Model name"), "large");
        await Click(Modal("Edit workspace"), "Save");

        _page.WaitForAssertion(() => Assert.Contains("large", Row("support").TextContent));
        var stored = await Service.GetAsync(support.Id);
        // The API URL must survive the edit unchanged.
        Assert.Equal(("Answers customers.", "large", "http://127.0.0.1:5100/v1"), (stored.Description, stored.ModelName, stored.ApiBaseUrl));
    }

    [Fact]
    public async Task Query_openEditModal_opens_the_named_workspaces_edit_dialog()
    {
        AddServices();
        await CreateSupportAsync();

        // An unknown name in openEditModal opens no dialog and leaves the list intact.
        RenderPage("?openEditModal=nobody");
        Assert.Empty(_page.FindAll(".modal.show"));
        Assert.Equal(["support"], ListedNames());

        // Rendering again in the same context with a known name opens its edit dialog, filled from
        // the stored workspace.
        RenderPage("?openEditModal=support");
        _page.WaitForAssertion(() => Assert.Equal("support", Input(Modal("Edit workspace"), "Workspace name").GetAttribute("value")));
        Assert.Equal("small", Input(Modal("Edit workspace"), "Model name").GetAttribute("value"));
    }

    [Fact]
    public async Task Delete_asks_and_removes()
    {
        AddServices();
        await CreateSupportAsync();
        RenderPage();

        // The click is left pending while the dialog waits; No must keep the row and Yes must
        // remove it.
        ClickToConfirm(Row("support"), "Delete");
        await Answer("No");
        Assert.Single(ListedNames());
        ClickToConfirm(Row("support"), "Delete");
        await Answer("Yes");

        _page.WaitForAssertion(() => Assert.Empty(ListedNames()));
    }

    [Fact]
    public async Task Duplicate_copies_the_configuration_and_mcp_connections()
    {
        AddServices();
        var files = await CreateMcpServerAsync("files");
        // The source workspace has one MCP connection, so the copy can be checked for it.
        var support = await CreateSupportAsync(new WorkspaceMcpServerCreateInput { McpServerId = files.Id });
        RenderPage();

        await ClickAction("support", "Duplicate");
        // Duplicate opens the new-workspace modal filled from the source, including the same name.
        _page.WaitForAssertion(() => Assert.Equal("support", Input(Modal("New workspace"), "Name").GetAttribute("value")));
        var provider = Input(Modal("New workspace"), "AI provider");
        Assert.Equal(["OpenAI"], provider.QuerySelectorAll("option:not([hidden])").Select(o => o.GetAttribute("value")));
        Assert.Equal("OpenAI", provider.GetAttribute("value"));
        // The name is changed before saving, since the unchanged "support" is refused as taken.
        await Type(Input(Modal("New workspace"), "Name"), "support-2");
        await Click(Modal("New workspace"), "Create");

        _page.WaitForAssertion(() => Assert.Equal(["support", "support-2"], ListedNames().Order()));
        var copy = await Service.GetByNameAsync("support-2");
        Assert.Equal((support.Provider, support.ModelName, support.ApiBaseUrl, support.SystemPrompt, support.Temperature),
            (copy.Provider, copy.ModelName, copy.ApiBaseUrl, copy.SystemPrompt, copy.Temperature));
        // The copy carries the same MCP server connection as the source.
        Assert.Equal([files.Id], (await Service.GetMcpServerConnectionsAsync(copy.Id)).Select(x => x.McpServerId));
    }

    [Fact]
    public async Task Mcp_connections_are_picked_disabled_enabled_and_disconnected()
    {
        AddServices();
        await CreateMcpServerAsync("server-everything");
        var support = await CreateSupportAsync();
        RenderPage();

        await ClickAction("support", "MCP Servers");
        // With nothing connected the modal shows an empty message, and its title ends with the
        // workspace name.
        _page.WaitForAssertion(() => Assert.Contains("No MCP servers are connected", Modal("MCP server connections - support").TextContent));
        await Click(Modal("MCP server connections"), "Add MCP server");
        _page.WaitForAssertion(() => Modal("Select an MCP server"));
        // Selects the server in the picker list before Connect.
        await Modal("Select an MCP server").QuerySelectorAll("a.list-group-item").Single(a => a.TextContent.Contains("server-everything")).ClickAsync(new MouseEventArgs());
        await Click(Modal("Select an MCP server"), "Connect");

        _page.WaitForAssertion(() => Assert.Contains("Active", Modal("MCP server connections").QuerySelector(".card")!.TextContent));
        // Disable should show Disabled and Enable should show Active; each round is also checked
        // against the stored IsEnabled flag.
        foreach (var (action, state) in new[] { ("Disable", "Disabled"), ("Enable", "Active") })
        {
            // Actions opens the connection's menu before each action can be clicked.
            await Click(Modal("MCP server connections"), "Actions");
            await Click(Modal("MCP server connections"), action);
            _page.WaitForAssertion(() => Assert.Contains(state, Modal("MCP server connections").QuerySelector(".badge")!.TextContent));
            Assert.Equal(state == "Active", (await Service.GetMcpServerConnectionsAsync(support.Id)).Single().IsEnabled);
        }

        await Click(Modal("MCP server connections"), "Actions");
        // Remove asks for confirmation, so the click is left pending until Yes is answered.
        ClickToConfirm(Modal("MCP server connections"), "Remove");
        await Answer("Yes");
        _page.WaitForAssertion(() => Assert.Null(Modal("MCP server connections").QuerySelector(".card")));
        Assert.Empty(await Service.GetMcpServerConnectionsAsync(support.Id));
    }

    [Fact]
    public async Task Mcp_server_created_in_place_is_offered_in_the_picker()
    {
        AddServices();
        RenderPage();
        await OpenNewWorkspace();

        // The first button-like link in the new-workspace modal opens the MCP server dialog
        // without leaving the modal.
        await Modal("New workspace").QuerySelector("a[role=button]")!.ClickAsync(new MouseEventArgs());
        _page.WaitForAssertion(() => _page.Find(".mcp-server-dialog input[name=Name]"));
        // The name is set with a change event, which this input binds on.
        await Choose(_page.Find(".mcp-server-dialog input[name=Name]"), "files");
        await Click(_page.Find(".mcp-server-dialog"), "Save");

        // The dialog closes after saving, and the new server must then be offered by the
        // autocomplete.
        _page.WaitForAssertion(() => Assert.Empty(_page.FindAll(".mcp-server-dialog")));
        await Type(_page.Find(".autocomplete input"), "fil");
        await Click(_page.Find(".autocomplete"), "files");
        // The button with the plus icon adds the chosen server to the modal's connection table.
        await Modal("New workspace").QuerySelectorAll("button").First(b => b.QuerySelector(".fa-plus") != null).ClickAsync(new MouseEventArgs());
        _page.WaitForAssertion(() => Assert.Contains("files", Modal("New workspace").QuerySelector("tbody")!.TextContent));
    }

    [Fact]
    public async Task Playground_and_data_sources_actions_go_to_their_pages()
    {
        AddServices();
        var support = await CreateSupportAsync();
        RenderPage();
        var navigation = _context.Services.GetRequiredService<NavigationManager>();

        // The name cell links to the playground by workspace name.
        Assert.Equal("/ai-management/workspaces/support", Row("support").QuerySelector("a")!.GetAttribute("href"));
        await ClickAction("support", "Playground");
        Assert.EndsWith("/ai-management/workspaces/support", navigation.Uri);
        await ClickAction("support", "Manage data sources");
        // The data-sources page is addressed by workspace id, whereas the playground uses the
        // name.
        Assert.EndsWith($"/ai-management/workspaces/{support.Id}/data-sources", navigation.Uri);
    }

    [Fact]
    public async Task Permissions_opens_the_modal_with_the_local_users_grants()
    {
        // Only view and manage-permissions are granted, which the modal should show as checked or
        // unchecked.
        AddServices(AIManagementPermissions.Workspaces.Default, AIManagementPermissions.Workspaces.ManagePermissions);
        await CreateSupportAsync();
        RenderPage();

        await ClickAction("support", "Permissions");

        var modal = _page.FindComponent<ResourcePermissionManagementModal>();
        modal.WaitForAssertion(() => Assert.Contains("support", modal.Find(".modal-title").TextContent));
        // Maps each permission's listed name to whether its checkbox is checked.
        var granted = modal.FindAll(".permission-list li").ToDictionary(l => l.TextContent.Trim(), l => l.QuerySelector("input")!.HasAttribute("checked"));
        Assert.True(granted[AIManagementPermissions.Workspaces.ManagePermissions]);
        Assert.False(granted[AIManagementPermissions.Workspaces.Delete]);
        // The modal lists one entry per permission the module defines.
        Assert.Equal(AIManagementPermissions.GetAll().Length, granted.Count);
    }

    [Fact]
    public async Task Actions_show_only_with_their_permissions()
    {
        // With view and update granted, only Edit and MCP Servers appear. The header has no
        // buttons, and the name is not rendered as a link.
        AddServices(AIManagementPermissions.Workspaces.Default, AIManagementPermissions.Workspaces.Update);
        await CreateSupportAsync();
        RenderPage();

        var actions = Row("support").QuerySelectorAll("button.entity-action").Select(b => b.TextContent.Trim());
        Assert.Equal(["Edit", "MCP Servers"], actions);
        Assert.Empty(_page.Find(".card-header").QuerySelectorAll("button"));
        Assert.Null(Row("support").QuerySelector("a"));
    }

    public void Dispose() => _context.Dispose();
}
