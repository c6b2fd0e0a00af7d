/*
 * Renders the workspace data-sources page with bUnit over the Blazor module and the shared LLM
 * server fixture. It drives the page as a user would: clicking toolbar and row buttons, filling
 * the upload modal, answering confirmations and reading table cells. RenderAsync builds a fresh
 * context for each test, grants permissions to the local user, can lower the maximum file size,
 * creates the workspace, and renders the message and notification hosts beside the page. The
 * nested Page class keeps those rendered parts together and finds rows and cells by column
 * position. RenderWithFailedUploadsAsync uploads against an unreachable embedder and then repoints
 * the workspace at the fixture.
 */
using System.Text;
using AngleSharp.Dom;
using Blazorise;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.Users;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.WorkspaceDataSources;
using Volo.AIManagement.Workspaces;
using Xunit;
using WorkspaceDataSourcesPage = Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources.WorkspaceDataSources;

namespace Volo.AIManagement.Tests;

public class WorkspaceDataSourcesTests : IClassFixture<LlmServerFixture>
{
    /// <summary>
    /// This is shorter than the service tests' notes; its length also sets the size shown in the
    /// list and the size-limit case.
    /// </summary>
    private const string Notes = "Team notes.\n\nThe staging database password rotates every Tuesday.";
    private const string Guide = "# Guide\n\nDeploy with the blue button.";
    /// <summary>
    /// The tests treat this embedder address as unreachable, so indexing fails while the upload
    /// itself completes.
    /// </summary>
    private const string UnreachableEmbedder = "http://127.0.0.1:9/v1";

    private readonly LlmServerFixture _llm;

    public WorkspaceDataSourcesTests(LlmServerFixture llm)
    {
        _llm = llm;
        // The embedder's client retries an unreachable endpoint for a few seconds before it gives up.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30);
    }

    /// <summary>The page of a new workspace, with the message dialog and the toasts beside it.</summary>
    private sealed class Page : IDisposable
    {
        /// <summary>
        /// Each Page owns its own bUnit context, and Dispose releases it along with every rendered
        /// component.
        /// </summary>
        public BunitContext Context { get; } = new();

        /// <summary>
        /// RenderAsync fills this and the rendered parts below after creating the page; until then
        /// they hold default! placeholders.
        /// </summary>
        public WorkspaceDetailDto Workspace { get; set; } = default!;

        public IRenderedComponent<WorkspaceDataSourcesPage> Cut { get; set; } = default!;

        public IRenderedComponent<UiMessageAlert> Messages { get; set; } = default!;

        public IRenderedComponent<UiNotificationAlert> Notifications { get; set; } = default!;

        /// <summary>
        /// Matches the trimmed button text exactly. Passing a row limits the search to that row,
        /// which is needed where every row has the same action labels. First throws if no button
        /// has the text.
        /// </summary>
        public IElement Button(string text, IElement? within = null) =>
            (within?.QuerySelectorAll("button") ?? Cut.FindAll("button")).First(b => b.TextContent.Trim() == text);

        /// <summary>
        /// The rows are queried again on each access, so the list reflects the latest render.
        /// </summary>
        public List<IElement> Rows => Cut.FindAll("tbody tr").ToList();

        /// <summary>
        /// Column 2 holds the file name. Single throws when the file is absent or listed twice.
        /// </summary>
        public IElement Row(string fileName) => Rows.Single(r => r.Children[2].TextContent.Trim() == fileName);

        /// <summary>The text of a row's Status cell.</summary>
        public string Status(string fileName) => Row(fileName).Children[6].TextContent.Trim();

        /// <summary>
        /// Retries until the dialog shows a button with this text, then clicks it. A dialog that
        /// has not appeared yet therefore does not fail the step.
        /// </summary>
        public void Answer(string answer) => Messages.WaitForAssertion(() =>
            Messages.FindAll(".ui-message button").First(b => b.TextContent.Trim() == answer).Click());

        /// <summary>Uploads through the modal (whose Upload button waits for a file), and waits until the upload has ended.</summary>
        public async Task UploadAsync(string fileName, string text)
        {
            // Opens the upload modal from the toolbar.
            await Button("Upload file").ClickAsync(new());
            // Upload stays disabled until a file is chosen.
            Assert.True(Button("Upload").HasAttribute("disabled"));
            // Supplies the file through the InputFile inside the modal, not through the page's own
            // multi-file picker.
            Cut.FindComponent<Modal>().FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(text, fileName, null, "text/plain"));
            // The description typed here shows up in the row's description column, for example
            // "about notes.txt".
            Cut.Find(".modal textarea").Input($"about {fileName}");
            Assert.False(Button("Upload").HasAttribute("disabled"));
            // The click is awaited, so callers can read the table and notifications straight after
            // this method returns.
            await Button("Upload").ClickAsync(new());
        }

        public void Dispose() => Context.Dispose();
    }

    /// <summary>
    /// A null granted list grants every permission. A null maxFileSize keeps the configured
    /// default.
    /// </summary>
    private async Task<Page> RenderAsync(string? embedderUrl = null, string[]? granted = null, long? maxFileSize = null)
    {
        var page = new Page();
        // In loose mode, JS calls that are not set up return defaults and are still recorded; the
        // download test reads those records.
        page.Context.JSInterop.Mode = JSRuntimeMode.Loose;
        page.Context.Services.AddLogging();
        page.Context.Services.AddApplication<Blazor.AIManagementBlazorModule>();
        // In place of bUnit's placeholder, the authorization that the module registers.
        page.Context.Services.AddTransient<IAuthorizationService, DefaultAuthorizationService>();
        // The granted permissions are added to any that are already configured.
        page.Context.Services.Configure<LocalUserOptions>(o => o.GrantedPermissions.UnionWith(granted ?? AIManagementPermissions.GetAll()));
        page.Context.Services.Configure<WorkspaceDataSourceOptions>(o => o.MaxFileSize = maxFileSize ?? o.MaxFileSize);
        page.Workspace = await page.Context.Services.GetRequiredService<IWorkspaceAppService>().CreateAsync(new WorkspaceCreateInput
        {
            Name = "support", Provider = "OpenAI", ModelName = "llm-server-chat", ApiBaseUrl = _llm.ApiBaseUrl,
            EmbedderProvider = "OpenAI", EmbedderModelName = "llm-server-embed", EmbedderApiBaseUrl = embedderUrl ?? _llm.ApiBaseUrl
        });
        // The message and notification hosts are rendered as separate roots in the same context,
        // so the page's dialogs and toasts can be read through them.
        page.Messages = page.Context.Render<UiMessageAlert>();
        page.Notifications = page.Context.Render<UiNotificationAlert>();
        // The page receives the new workspace's id as its WorkspaceId parameter.
        page.Cut = page.Context.Render<WorkspaceDataSourcesPage>(p => p.Add(x => x.WorkspaceId, page.Workspace.Id));
        return page;
    }

    [Fact]
    public async Task Upload_lists_the_files_with_size_type_and_processed_status()
    {
        using var page = await RenderAsync();

        await page.UploadAsync("notes.txt", Notes);
        await page.UploadAsync("guide.md", Guide);

        Assert.Equal(2, page.Rows.Count);
        Assert.Equal("Data sources - support", page.Cut.Find(".page-header h1").TextContent.Trim());
        var notes = page.Row("notes.txt").Children.Select(c => c.TextContent.Trim()).ToList();
        // Columns 2 to 6 are name, description, size, type and status. The size is Notes.Length
        // bytes because the text is ASCII.
        Assert.Equal(["notes.txt", "about notes.txt", $"{Notes.Length} Bytes", "text/plain", "Processed"], notes.Skip(2).Take(5));
        Assert.Equal("Processed", page.Status("guide.md"));
        Assert.Contains("Uploaded successfully", page.Notifications.Markup);

        // Newest first until a header sorts the list through the service.
        foreach (var (header, order) in new[] { ("File name", "guide.md,notes.txt"), ("File name", "notes.txt,guide.md"), ("File size", "guide.md,notes.txt") })
        {
            page.Cut.FindAll("thead th").First(th => th.TextContent.Trim().StartsWith(header)).Click();
            // Sorting reloads through the service, so the new order is awaited rather than read at
            // once.
            page.Cut.WaitForAssertion(() => Assert.Equal(order, string.Join(",", page.Rows.Select(r => r.Children[2].TextContent.Trim()))));
        }
    }

    [Fact]
    public async Task Upload_files_uploads_each_chosen_file_that_passes_the_checks()
    {
        using var page = await RenderAsync();

        // Drops three files at once on the page's own picker; setup.exe is refused by its
        // extension while the other two are uploaded.
        page.Cut.FindComponent<FileEdit>().FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromText(Notes, "notes.txt", null, "text/plain"),
            InputFileContent.CreateFromText("MZ", "setup.exe"),
            InputFileContent.CreateFromText(Guide, "guide.md", null, "text/plain"));

        // The refused file never gets a row, so the test waits for exactly two processed rows.
        page.Cut.WaitForAssertion(() => Assert.Equal(["Processed", "Processed"], page.Rows.Select(r => r.Children[6].TextContent.Trim())));
        Assert.Contains("This file type is not allowed.", page.Notifications.Markup);
        // Ordered first because this assertion does not rely on the listing order.
        Assert.Equal(["guide.md", "notes.txt"], page.Rows.Select(r => r.Children[2].TextContent.Trim()).Order());
    }

    [Theory]
    [InlineData("setup.exe", null, "This file type is not allowed. Allowed file types: .txt, .md, .pdf")]
    [InlineData("notes.txt", 16L, "The file is too large. The maximum file size is 0.02 KB.")]
    public async Task Upload_refuses_a_file_of_another_type_or_over_the_maximum_size(string fileName, long? maxFileSize, string message)
    {
        using var page = await RenderAsync(maxFileSize: maxFileSize);

        await page.UploadAsync(fileName, Notes);

        page.Notifications.WaitForAssertion(() => Assert.Contains(message, page.Notifications.Markup));
        Assert.Empty(page.Rows);
        // After a refusal the modal stays open and still names the chosen file.
        Assert.Contains(fileName, page.Cut.Find(".modal").TextContent);
    }

    [Fact]
    public async Task Search_lists_the_files_whose_name_contains_the_text()
    {
        using var page = await RenderAsync();
        await page.UploadAsync("notes.txt", Notes);
        await page.UploadAsync("guide.md", Guide);

        // The search text is upper case against lower-case names. The search runs when the button
        // holding the search icon is clicked.
        page.Cut.Find("input[placeholder=Search]").Input("GUIDE");
        await page.Cut.Find(".fa-search").ParentElement!.ClickAsync(new());

        page.Cut.WaitForAssertion(() => Assert.Equal("guide.md", Assert.Single(page.Rows).Children[2].TextContent.Trim()));
    }

    [Fact]
    public async Task Download_hands_the_uploaded_bytes_to_the_browser()
    {
        using var page = await RenderAsync();
        await page.UploadAsync("notes.txt", Notes);

        await page.Button("Download", page.Row("notes.txt")).ClickAsync(new());

        page.Cut.WaitForAssertion(() =>
        {
            // The page hands the file to the browser through this JS function: the content as
            // base64 first, then the file name. Loose interop recorded the call.
            var download = page.Context.JSInterop.Invocations["__abpDownloadBase64"].Single();
            Assert.Equal(Notes, Encoding.UTF8.GetString(Convert.FromBase64String((string)download.Arguments[0]!)));
            Assert.Equal("notes.txt", download.Arguments[1]);
        });
    }

    [Fact]
    public async Task An_unreachable_embedder_leaves_the_upload_failed_with_its_error_shown()
    {
        using var page = await RenderAsync(UnreachableEmbedder);

        await page.UploadAsync("notes.txt", Notes);

        // The badge carries the error text in its title attribute, so the failure detail appears
        // on hover while the cell shows "Failed".
        var failed = page.Row("notes.txt").QuerySelector(".badge")!;
        Assert.Equal("Failed", failed.TextContent.Trim());
        Assert.False(string.IsNullOrEmpty(failed.GetAttribute("title")));
    }

    /// <summary>Both files uploaded while the embedder was unreachable (so failed), and the embedder mended since.</summary>
    private async Task<Page> RenderWithFailedUploadsAsync()
    {
        var page = await RenderAsync(UnreachableEmbedder);
        await page.UploadAsync("notes.txt", Notes);
        await page.UploadAsync("guide.md", Guide);
        // Maps the workspace captured at creation, so only the embedder URL differs in the update.
        var update = page.Context.Services.GetRequiredService<Volo.Abp.ObjectMapping.IObjectMapper<Blazor.AIManagementBlazorModule>>()
            .Map<WorkspaceDetailDto, WorkspaceUpdateInput>(page.Workspace);
        update.EmbedderApiBaseUrl = _llm.ApiBaseUrl;
        await page.Context.Services.GetRequiredService<IWorkspaceAppService>().UpdateAsync(page.Workspace.Id, update);
        return page;
    }

    [Fact]
    public async Task Re_index_one_and_all_process_the_files_again()
    {
        using var page = await RenderWithFailedUploadsAsync();

        // The confirmation appears in the message host and is answered there after the click.
        page.Button("Re-index", page.Row("notes.txt")).Click();
        page.Answer("Yes");

        page.Cut.WaitForAssertion(() => Assert.Equal("Processed", page.Status("notes.txt")));
        // The failed status is checked with StartsWith, so any text after the word in the cell
        // does not matter.
        Assert.StartsWith("Failed", page.Status("guide.md"));

        // Re-index all asks for confirmation too, and it is answered the same way.
        page.Button("Re-index all").Click();
        page.Answer("Yes");

        page.Cut.WaitForAssertion(() => Assert.Equal("Processed", page.Status("guide.md")));
    }

    [Fact]
    public async Task Re_index_selected_processes_the_ticked_files()
    {
        using var page = await RenderWithFailedUploadsAsync();
        // The button is disabled while no row is ticked.
        Assert.True(page.Button("Re-index selected").HasAttribute("disabled"));

        page.Row("guide.md").QuerySelector("input[type=checkbox]")!.Change(true);
        // No confirmation is asked here, and the status is read straight after the awaited click.
        await page.Button("Re-index selected").ClickAsync(new());

        Assert.Equal("Processed", page.Status("guide.md"));
        Assert.StartsWith("Failed", page.Status("notes.txt"));
        // The notification counts the ticked rows, here one. The selection is cleared afterwards,
        // which disables the button again.
        Assert.Contains("Re-indexing of 1 document(s) started.", page.Notifications.Markup);
        Assert.True(page.Button("Re-index selected").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Delete_asks_and_removes_the_file_and_its_chunks()
    {
        using var page = await RenderAsync();
        await page.UploadAsync("notes.txt", Notes);
        // The id is read through the service so the index can be checked after the row is gone.
        var id = (await page.Context.Services.GetRequiredService<IWorkspaceDataSourceAppService>()
            .GetListByWorkspaceIdAsync(page.Workspace.Id, new WorkspaceDataSourceGetListInput())).Items.Single().Id;

        page.Button("Delete", page.Row("notes.txt")).Click();
        // Answering No leaves the file in place.
        page.Answer("No");
        Assert.Single(page.Rows);

        page.Button("Delete", page.Row("notes.txt")).Click();
        page.Answer("Yes");

        page.Cut.WaitForAssertion(() => Assert.Empty(page.Rows));
        // Deleting also leaves no chunks for that id in the index.
        Assert.Equal(0, page.Context.Services.GetRequiredService<WorkspaceDataSourceIndex>().Count(id));
    }

    [Fact]
    public async Task Settings_modal_changes_the_embedder_and_saves()
    {
        using var page = await RenderAsync();

        await page.Button("Settings").ClickAsync(new());
        page.Button("Embedder").Click();
        // The first input of the active tab is taken as the embedder model field.
        var embedderModel = page.Cut.FindAll(".tab-pane.active input").First();
        embedderModel.Input("other-embed");
        await page.Button("Save").ClickAsync(new());

        page.Cut.WaitForAssertion(() => Assert.Contains("Saved successfully", page.Notifications.Markup));
        var saved = await page.Context.Services.GetRequiredService<IWorkspaceAppService>().GetAsync(page.Workspace.Id);
        // Name and chat model must come back unchanged, so the save changed only the embedder
        // model.
        Assert.Equal(("other-embed", "support", "llm-server-chat"), (saved.EmbedderModelName, saved.Name, saved.ModelName));
    }

    [Theory]
    [InlineData("Playground", "ai-management/workspaces/support")]
    [InlineData("Back to workspaces", "ai-management/workspaces")]
    public async Task Toolbar_buttons_open_the_chat_and_the_workspaces(string button, string path)
    {
        using var page = await RenderAsync();

        page.Button(button).Click();

        var navigation = page.Context.Services.GetRequiredService<NavigationManager>();
        Assert.Equal(path, navigation.ToBaseRelativePath(navigation.Uri));
    }

    [Fact]
    public async Task Actions_follow_the_granted_permissions()
    {
        // Only view and create are granted, so Upload file stays while Settings, Playground, the
        // row actions and any dropdown are absent.
        using var page = await RenderAsync(granted: [AIManagementPermissions.WorkspaceDataSources.Default, AIManagementPermissions.WorkspaceDataSources.Create]);
        await page.UploadAsync("notes.txt", Notes);

        var buttons = page.Cut.FindAll("button").Select(b => b.TextContent.Trim()).ToList();
        Assert.Contains("Upload file", buttons);
        Assert.DoesNotContain("Settings", buttons);
        Assert.DoesNotContain("Playground", buttons);
        Assert.Empty(page.Row("notes.txt").QuerySelectorAll("button.entity-action"));
        Assert.Empty(page.Cut.FindAll(".dropdown"));
    }
}
