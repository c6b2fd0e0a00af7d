/*
 * Runs the chat playground page of a workspace in a bUnit context, with the application's services
 * set up by AddApplication, the local user granted every AI management permission, and answers
 * coming from the LLM server fixture. Each test creates a workspace through IWorkspaceAppService,
 * renders the page and drives it through the DOM by typing, submitting and clicking buttons found
 * by their text. It then asserts on the markup, on navigation, on the texts the UI message service
 * raised, and on the localStorage calls made through JS interop. AnswerYes records every message
 * and confirms it, but only after RenderPage has attached it. Local storage exists only as
 * recorded setItem calls until KeepLocalStorage replays them as getItem results.
 */
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using Xunit;
using ChatPage = Volo.AIManagement.Blazor.Pages.AIManagement.Chat.Chat;

namespace Volo.AIManagement.Tests;

public class ChatPageTests : BunitContext, IClassFixture<LlmServerFixture>
{
    /// <summary>
    /// Tests run as the default local user, so this id is the one the page puts in its storage
    /// keys.
    /// </summary>
    private static readonly string UserId = new LocalUserOptions().Id.ToString();
    private readonly LlmServerFixture _llm;
    private readonly List<string> _messages = new();

    public ChatPageTests(LlmServerFixture llm)
    {
        _llm = llm;
        Services.AddLogging();
        // AddAuthorizationCore only adds services that are not registered yet, so an
        // IAuthorizationService already in the container would otherwise stay in place of the one
        // the modules register.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddApplication<AIManagementBlazorModule>();
        // Runs after the modules' own configuration, so every AI management permission is granted
        // and no guarded button or menu item is hidden.
        Services.Configure<LocalUserOptions>(o => o.GrantedPermissions.UnionWith(AIManagementPermissions.GetAll()));
        // Loose mode lets JS calls without a setup return a default instead of failing, while
        // Invocations still records them, which is what the storage assertions read.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>Every message is noted and every confirmation is answered with yes.</summary>
    private Task AnswerYes(UiMessage message)
    {
        _messages.Add(message.Text);
        // TrySetResult leaves an already answered message unchanged instead of throwing.
        message.Answer.TrySetResult(true);
        return Task.CompletedTask;
    }

    private IWorkspaceAppService Workspaces => Services.GetRequiredService<IWorkspaceAppService>();

    private Task<WorkspaceDetailDto> CreateWorkspaceAsync(string name = "support") =>
        Workspaces.CreateAsync(new WorkspaceCreateInput
        {
            Name = name, Provider = "OpenAI", ModelName = "llm-server-chat", ApiBaseUrl = _llm.ApiBaseUrl
        });

    private IRenderedComponent<ChatPage> RenderPage(string workspaceName = "support")
    {
        var page = Render<ChatPage>(p => p.Add(c => c.WorkspaceName, workspaceName));
        // As in the host's layout, messages are listened to once the page has begun to load.
        var messages = (UiMessageService)Services.GetRequiredService<IUiMessageService>();
        // Removing before adding keeps one handler when RenderPage runs a second time, as in the
        // reload test, so each message is recorded once.
        messages.MessageReceived -= AnswerYes;
        messages.MessageReceived += AnswerYes;
        // One of the two selectors appears whether the workspace loads or not, so this waits for
        // loading to end in both cases.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".chat-client-chat, .card-header p")));
        return page;
    }

    /// <summary>What the page last stored under each local-storage key is read back, as after a reload.</summary>
    private void KeepLocalStorage()
    {
        // Groups the calls by key, and Last takes the newest value of each; for example, a chat
        // list stored twice is read back as its second version.
        foreach (var stored in JSInterop.Invocations["localStorage.setItem"].GroupBy(i => (string)i.Arguments[0]!))
        {
            JSInterop.Setup<string>("localStorage.getItem", stored.Key).SetResult((string)stored.Last().Arguments[1]!);
        }
    }

    private static string[] ChatNames(IRenderedComponent<ChatPage> page) =>
        page.FindAll(".ai-management-chat-history .list-group-item span").Select(s => s.TextContent.Trim()).ToArray();

    private static IElement ChatRow(IRenderedComponent<ChatPage> page, string name) =>
        page.FindAll(".ai-management-chat-history .list-group-item").First(r => r.TextContent.Trim() == name);

    private static void Send(IRenderedComponent<ChatPage> page, string message, string expectedInAnswer)
    {
        // Counting the answers first makes the wait below pass on exactly one new answer, not on
        // an older one that already holds the text.
        var answers = page.FindAll(".chat-message-assistant").Count;
        page.Find(".chat-client-chat input.form-control").Input(message);
        page.Find(".chat-client-chat form").Submit();
        page.WaitForAssertion(() =>
        {
            var all = page.FindAll(".chat-message-assistant");
            Assert.Equal(answers + 1, all.Count);
            Assert.Contains(expectedInAnswer, all.Last().TextContent);
            // The input is enabled again once the whole answer is in and stored.
            Assert.False(page.Find(".chat-client-chat input.form-control").HasAttribute("disabled"));
        }, TimeSpan.FromSeconds(20));
    }

    private static IElement Button(IRenderedComponent<ChatPage> page, string text)
    {
        IElement? button = null;
        // The assignment inside the assertion keeps the button once it renders; until then the
        // assertion fails and is retried.
        page.WaitForAssertion(() => Assert.NotNull(button = page.FindAll("button").FirstOrDefault(b => b.TextContent.Trim() == text)));
        return button!;
    }

    /// <summary>The input of the modal's field whose label is the text.</summary>
    private static IElement Field(IRenderedComponent<ChatPage> page, string label) =>
        page.FindAll(".modal .mb-3").First(f => f.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input")!;

    private static string[] Messages(IRenderedComponent<ChatPage> page) =>
        page.FindAll(".chat-message-user").Select(m => m.TextContent).ToArray();

    [Fact]
    public async Task Opens_the_playground_of_the_workspace_and_navigates_back_and_to_its_data_sources()
    {
        var workspace = await CreateWorkspaceAsync();
        var navigation = Services.GetRequiredService<BunitNavigationManager>();

        var page = RenderPage();

        Assert.Equal("Chat playground - support", page.Find("h1").TextContent);
        Assert.Equal(["AI Management", "Workspaces", "Chat playground - support"],
            page.FindAll(".breadcrumb-item").Select(b => b.TextContent.Trim()));
        Assert.Equal(["New chat"], ChatNames(page));
        Button(page, "Manage data sources").Click();
        // The data-sources link goes by workspace id, while the playground itself is addressed by
        // name.
        Assert.EndsWith($"/ai-management/workspaces/{workspace.Id}/data-sources", navigation.Uri);
        Button(page, "Back to workspaces").Click();
        Assert.EndsWith("/ai-management/workspaces", navigation.Uri);
    }

    [Fact]
    public void Shows_that_an_unknown_workspace_is_not_available()
    {
        var page = RenderPage("missing");

        Assert.Contains(page.FindAll(".card-header"), h => h.TextContent.Contains("Workspace: missing is not available."));
        // The missing workspace raises exactly one message, and no chat client is rendered.
        Assert.Equal(["There is no workspace named 'missing'."], _messages);
        Assert.Empty(page.FindAll(".chat-client-chat"));
    }

    [Fact]
    public async Task Chats_answer_and_the_first_message_names_the_chat()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();

        Send(page, "hello there", "hello there");
        Send(page, "what did I say first?", "\"hello there\"");

        // After a second message the chat keeps the name given by the first.
        Assert.Equal(["hello there"], ChatNames(page));
        // The chat list is stored under a key made of the workspace name and the user id; the last
        // call for that key holds the current list as JSON.
        var stored = JSInterop.Invocations["localStorage.setItem"].Last(i => (string)i.Arguments[0]! == $"ai-chat-list-support-{UserId}");
        Assert.Contains("\"Name\":\"hello there\"", (string)stored.Arguments[1]!);
    }

    [Fact]
    public async Task New_chat_adds_a_chat_and_switching_shows_each_chats_own_messages()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();
        Send(page, "first chat", "first chat");

        Button(page, "New chat").Click();
        // The new chat is listed first and opens empty.
        page.WaitForAssertion(() => Assert.Equal(["New chat", "first chat"], ChatNames(page)));
        Assert.Empty(Messages(page));
        Send(page, "second chat", "second chat");
        Assert.Equal(["second chat", "first chat"], ChatNames(page));
        // Replays what was stored before switching, so the page reads each chat's messages back
        // from storage when a row is clicked.
        KeepLocalStorage();

        ChatRow(page, "first chat").Click();
        page.WaitForAssertion(() => Assert.Equal(["first chat"], Messages(page)));
        ChatRow(page, "second chat").Click();
        page.WaitForAssertion(() => Assert.Equal(["second chat"], Messages(page)));
    }

    [Fact]
    public async Task Rename_commits_with_enter_and_cancels_with_escape()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();
        Send(page, "hello there", "hello there");

        ChatRow(page, "hello there").QuerySelector("button[title=Rename]")!.Click();
        page.WaitForElement(".ai-management-chat-history input").Input("Greetings");
        // Enter commits the rename and the stored list gets the new name, as checked below.
        page.Find(".ai-management-chat-history input").KeyPress("Enter");
        page.WaitForAssertion(() => Assert.Equal(["Greetings"], ChatNames(page)));

        ChatRow(page, "Greetings").QuerySelector("span")!.DoubleClick();
        page.WaitForElement(".ai-management-chat-history input").Input("Other");
        // Escape drops the typed "Other", and the name stays "Greetings".
        page.Find(".ai-management-chat-history input").KeyDown("Escape");
        page.WaitForAssertion(() => Assert.Equal(["Greetings"], ChatNames(page)));
        var stored = JSInterop.Invocations["localStorage.setItem"].Last(i => (string)i.Arguments[0]! == $"ai-chat-list-support-{UserId}");
        Assert.Contains("\"Name\":\"Greetings\"", (string)stored.Arguments[1]!);
    }

    [Fact]
    public async Task Delete_asks_then_removes_the_chat_and_its_stored_messages()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();
        Send(page, "first chat", "first chat");
        Button(page, "New chat").Click();
        Send(page, "second chat", "second chat");
        // Index 1 of the stored list is the second chat, the one deleted below, so storage keeps
        // chats in creation order while the history lists the newest first.
        var id = JsonSerializer.Deserialize<List<JsonElement>>((string)JSInterop.Invocations["localStorage.setItem"]
            .Last(i => (string)i.Arguments[0]! == $"ai-chat-list-support-{UserId}").Arguments[1]!)![1].GetProperty("Id").GetString();

        KeepLocalStorage();

        ChatRow(page, "second chat").QuerySelector("button[title=Delete]")!.Click();

        page.WaitForAssertion(() => Assert.Equal(["first chat"], ChatNames(page)));
        // The confirmation is the only message, and AnswerYes confirms it.
        Assert.Equal(["Are you sure you want to delete this chat?"], _messages);
        Assert.Equal(["first chat"], Messages(page));
        var removed = JSInterop.Invocations["localStorage.removeItem"].Select(i => (string)i.Arguments[0]!);
        // Exactly two keys are removed, the chat's history and then its model, and only for the
        // deleted chat.
        Assert.Equal([$"ai-chat-history-support-{UserId}-{id}", $"ai-chat-model-support-{UserId}-{id}"], removed);
    }

    [Fact]
    public async Task Chat_list_and_messages_are_there_after_a_reload()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();
        Send(page, "first chat", "first chat");
        Button(page, "New chat").Click();
        Send(page, "second chat", "second chat");

        KeepLocalStorage();
        // Disposing the page and rendering a new one over the replayed storage acts as a reload.
        await DisposeComponentsAsync();
        page = RenderPage();

        page.WaitForAssertion(() => Assert.Equal(["second chat", "first chat"], ChatNames(page)));
        // After the reload the newest chat is the one opened.
        page.WaitForAssertion(() => Assert.Equal(["second chat"], Messages(page)));
        ChatRow(page, "first chat").Click();
        page.WaitForAssertion(() => Assert.Equal(["first chat"], Messages(page)));
    }

    [Fact]
    public async Task Settings_save_the_model_and_a_new_name_reloads_the_page_at_it()
    {
        var workspace = await CreateWorkspaceAsync();
        var navigation = Services.GetRequiredService<BunitNavigationManager>();
        var page = RenderPage();

        Button(page, "Settings").Click();
        Button(page, "LLM").Click();
        Field(page, "Model name").Input("llm-server-large");
        Button(page, "Submit").Click();

        // The assertion polls the app service until the saved model name shows up.
        page.WaitForAssertion(async () => Assert.Equal("llm-server-large", (await Workspaces.GetAsync(workspace.Id)).ModelName));
        // Changing only the model causes no navigation.
        Assert.Empty(navigation.History);

        Button(page, "Settings").Click();
        Field(page, "Name").Input("helpdesk");
        Button(page, "Submit").Click();

        page.WaitForAssertion(() => Assert.EndsWith("/ai-management/workspaces/helpdesk", navigation.Uri));
        // A new name changes the page's address, so the page is loaded again at the new name with
        // a forced reload.
        Assert.True(navigation.History.Last().Options.ForceLoad);
        Assert.Equal("helpdesk", (await Workspaces.GetAsync(workspace.Id)).Name);
    }

    [Fact]
    public async Task Mcp_servers_connect_disable_enable_show_tools_and_disconnect_and_the_chat_calls_their_tools()
    {
        await CreateWorkspaceAsync();
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder to the folder holding package.json, whose
        // node_modules has the MCP server that node starts over stdio.
        while (!File.Exists(Path.Combine(root, "package.json")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        await Services.GetRequiredService<IMcpServerAppService>().CreateAsync(new McpServerCreateInput
        {
            Name = "everything", DisplayName = "Everything", TransportType = McpServerTransportType.Stdio, Command = "node",
            WorkingDirectory = root, Arguments = "node_modules/@modelcontextprotocol/server-everything/dist/index.js stdio"
        });
        var page = RenderPage();

        Button(page, "MCP Servers").Click();
        Button(page, "Add MCP server").Click();
        // Picks the created server from the list of servers that can be added.
        page.FindAll("a.list-group-item").Single(a => a.TextContent.Contains("Everything")).Click();
        Button(page, "Connect").Click();
        page.WaitForAssertion(() => Assert.Contains("Enabled", page.Find("tbody tr").TextContent));

        Button(page, "Disable").Click();
        page.WaitForAssertion(() => Assert.Contains("Disabled", page.Find("tbody tr").TextContent));
        Button(page, "Enable").Click();
        page.WaitForAssertion(() => Assert.Contains("Enabled", page.Find("tbody tr").TextContent));

        Button(page, "Available tools").Click();
        page.WaitForAssertion(() => Assert.Contains("echo", page.FindAll(".list-group-item .font-monospace").Select(t => t.TextContent)), TimeSpan.FromSeconds(20));
        // Two modals are open, the tools list over the servers list, so the last one is closed
        // first.
        page.FindAll(".modal .btn-close").Last().Click();
        page.FindAll(".modal .btn-close").First().Click();

        // The answer comes through the server's echo tool.
        Send(page, "use echo to say hello", "Echo: hello");

        Button(page, "MCP Servers").Click();
        Button(page, "Disconnect").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("tbody tr")));
        // The disconnect confirmation is the only message of the test.
        Assert.Equal(["Are you sure you want to disconnect this MCP server?"], _messages);
    }

    [Fact]
    public async Task First_message_names_the_chat_trimmed_to_thirty_characters_on_one_line_and_new_chat_reuses_an_unnamed_one()
    {
        await CreateWorkspaceAsync();
        var page = RenderPage();
        Button(page, "New chat").Click();
        // New chat on a chat that has no name yet keeps a single row instead of adding one.
        Assert.Equal(["New chat"], ChatNames(page));

        Send(page, "  please tell\nme a story about a dragon  ", "please tell");

        // Whitespace is trimmed and the newline becomes a space, giving "please tell me a story
        // about a dragon"; its first 27 characters plus "..." make 30.
        Assert.Equal(["please tell me a story abou..."], ChatNames(page));
    }
}
