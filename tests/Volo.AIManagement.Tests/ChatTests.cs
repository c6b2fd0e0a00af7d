/*
 * Runs workspace chats end to end against the in-process LLM server that xUnit shares across this
 * class. Each test builds its own provider from AIManagementBlazorModule and creates the
 * "playground" workspace, pointed at the fixture's ApiBaseUrl. It then chats either through
 * WorkspaceChatService directly or through the ChatClientChat component rendered by bUnit. The
 * component tests also check the localStorage calls that keep a conversation's history.
 */
using Bunit;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.Chats;
using Volo.AIManagement.Client.Blazor.Components;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;
using Xunit;

namespace Volo.AIManagement.Tests;

public class ChatTests : IClassFixture<LlmServerFixture>
{
    private readonly LlmServerFixture _llm;

    public ChatTests(LlmServerFixture llm)
    {
        _llm = llm;
    }

    /// <summary>
    /// The system prompt holds two sentences so a test can check which one reaches the answer. The
    /// name must match the "playground" name that ChatAsync and the component use.
    /// </summary>
    private async Task<WorkspaceDetailDto> CreateWorkspaceAsync(IServiceProvider services) =>
        await services.GetRequiredService<IWorkspaceAppService>().CreateAsync(new WorkspaceCreateInput
        {
            Name = "playground", Provider = "OpenAI", ModelName = "llm-server-chat", ApiBaseUrl = _llm.ApiBaseUrl,
            SystemPrompt = "The secret code is 4711. Cats purr."
        });

    private static ServiceProvider CreateServices()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddApplication<AIManagementBlazorModule>();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Sends the user messages as one ordered history and joins the yielded pieces into the answer.
    /// A streaming call must yield more than one piece and a non-streaming call exactly one, so a
    /// mode that quietly behaves like the other fails here.
    /// </summary>
    private static async Task<string> ChatAsync(IServiceProvider services, bool streaming, params string[] userMessages)
    {
        var pieces = new List<string>();
        var history = userMessages.Select(m => new ChatMessage(ChatRole.User, m));
        await foreach (var piece in services.GetRequiredService<WorkspaceChatService>().ChatAsync("playground", history, streaming))
        {
            pieces.Add(piece);
        }

        Assert.True(streaming ? pieces.Count > 1 : pieces.Count == 1);
        return string.Concat(pieces);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Chat_service_answers_from_the_system_prompt_and_the_history(bool streaming)
    {
        using var services = CreateServices();
        await CreateWorkspaceAsync(services);

        // The answer must quote the first turn, which requires the whole history to reach the
        // model. It must also restate the secret-code sentence of the system prompt without the
        // cat sentence.
        var answer = await ChatAsync(services, streaming, "hello there", "What is the secret code, and what did I say first?");

        Assert.Contains("The secret code is 4711.", answer);
        Assert.Contains("\"hello there\"", answer);
        Assert.DoesNotContain("Cats", answer);
    }

    [Fact]
    public async Task Chat_service_offers_the_tools_of_enabled_mcp_connections_only()
    {
        using var services = CreateServices();
        var workspace = await CreateWorkspaceAsync(services);
        // Climbs from the test output directory to the first ancestor holding package.json, whose
        // node_modules provides the everything server; such an ancestor must exist.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "package.json")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        var server = await services.GetRequiredService<IMcpServerAppService>().CreateAsync(new McpServerCreateInput
        {
            Name = "everything", TransportType = McpServerTransportType.Stdio, Command = "node", WorkingDirectory = root,
            Arguments = "node_modules/@modelcontextprotocol/server-everything/dist/index.js stdio"
        });
        var workspaces = services.GetRequiredService<IWorkspaceAppService>();
        await workspaces.AddMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerConnectionInput { McpServerId = server.Id });

        // A new connection starts enabled, so the echo tool is offered as soon as it is added.
        Assert.Contains("Echo: hello", await ChatAsync(services, true, "use echo to say hello"));

        // Disabling the connection without removing it must withdraw the tool; the second call
        // also covers the non-streaming path.
        await workspaces.UpdateMcpServerConnectionAsync(workspace.Id, new WorkspaceMcpServerUpdateInput { McpServerId = server.Id, IsEnabled = false });
        Assert.DoesNotContain("Echo:", await ChatAsync(services, false, "use echo to say hello"));
    }

    [Fact]
    public async Task Chat_component_sends_answers_names_the_first_message_and_keeps_the_conversation()
    {
        using var context = new BunitContext();
        // Loose mode lets JS calls that no test sets up, such as localStorage.getItem, return
        // defaults instead of failing.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddApplication<AIManagementBlazorModule>();
        await CreateWorkspaceAsync(context.Services);
        var firstMessages = new List<ChatClientChat.FirstMessageEventArgs>();
        var chat = context.Render<ChatClientChat>(p => p
            .Add(c => c.WorkspaceName, "playground").Add(c => c.ConversationId, "chat-1").Add(c => c.UseStreaming, true)
            .Add(c => c.ShowStreamCheckbox, true).Add(c => c.OnFirstMessage, args => firstMessages.Add(args)));

        // Submitting an empty input must add no message.
        chat.Find("form").Submit();
        Assert.Empty(chat.FindAll(".chat-message"));

        foreach (var message in new[] { "hello there", "and the secret code?" })
        {
            chat.Find("input.form-control").Input(message);
            chat.Find("form").Submit();
            // Each answer must contain the message just sent. Waiting up to ten seconds on the
            // last assistant bubble keeps the next submit from racing the streamed reply.
            chat.WaitForAssertion(() => Assert.Contains(message, chat.FindAll(".chat-message-assistant").Last().TextContent), TimeSpan.FromSeconds(10));
        }

        Assert.Equal(("chat-1", "hello there"), (firstMessages.Single().ConversationId, firstMessages.Single().Message));
        chat.WaitForAssertion(() => Assert.Contains("4711", chat.FindAll(".chat-message-assistant").Last().TextContent), TimeSpan.FromSeconds(10));
        // History is keyed by workspace, local user and conversation, for example
        // ai-chat-history-playground-<user id>-chat-1.
        var key = $"ai-chat-history-playground-{new Volo.Abp.Users.LocalUserOptions().Id}-chat-1";
        // The last write under that key holds the conversation after both answers.
        var stored = (string)context.JSInterop.Invocations["localStorage.setItem"].Last(i => (string)i.Arguments[0]! == key).Arguments[1]!;

        // Replays the stored value on read, so switching back must rebuild the conversation from
        // storage; 4 is the two user messages plus two answers.
        context.JSInterop.Setup<string>("localStorage.getItem", key).SetResult(stored);
        await chat.InvokeAsync(() => chat.Instance.SwitchConversationAsync(null));
        Assert.Empty(chat.FindAll(".chat-message"));
        await chat.InvokeAsync(() => chat.Instance.SwitchConversationAsync("chat-1"));
        Assert.Equal(4, chat.FindAll(".chat-message").Count);
    }

    [Fact]
    public void Chat_component_shows_the_error_of_an_unknown_workspace()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddApplication<AIManagementBlazorModule>();
        var chat = context.Render<ChatClientChat>(p => p.Add(c => c.WorkspaceName, "missing").Add(c => c.ConversationId, "chat-1"));

        chat.Find("input.form-control").Input("hello");
        chat.Find("form").Submit();

        // An unknown workspace surfaces as one error alert, while the user's message stays on
        // screen.
        chat.WaitForAssertion(() => Assert.Single(chat.FindAll(".alert-danger")), TimeSpan.FromSeconds(10));
        Assert.Single(chat.FindAll(".chat-message-user"));
    }
}
