using System.ClientModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.AI;
using ModelContextProtocol.Client;
using OpenAI;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.WorkspaceDataSources;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Chats;

/// <summary>
/// Chats with the model of a workspace: its provider settings, temperature and system prompt, and
/// the tools of its enabled MCP server connections, which the model may call.
/// </summary>
public class WorkspaceChatService
{
    private readonly IWorkspaceAppService _workspaceAppService;
    private readonly IMcpServerAppService _mcpServerAppService;
    private readonly WorkspaceDataSourceIndex _dataSourceIndex;

    /// <summary>How many of the best-matching chunks of the workspace's data sources join the prompt.</summary>
    public const int RetrievedChunkCount = 3;

    public WorkspaceChatService(IWorkspaceAppService workspaceAppService, IMcpServerAppService mcpServerAppService,
        WorkspaceDataSourceIndex dataSourceIndex)
    {
        _workspaceAppService = workspaceAppService;
        _mcpServerAppService = mcpServerAppService;
        _dataSourceIndex = dataSourceIndex;
    }

    /// <summary>
    /// Answers the last message of the history: piece by piece while streaming, else in one piece.
    /// </summary>
    public async IAsyncEnumerable<string> ChatAsync(string workspaceName, IEnumerable<ChatMessage> history, bool streaming,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var workspace = await _workspaceAppService.GetByNameAsync(workspaceName);
        var mcpClients = new List<McpClient>();
        try
        {
            var tools = new List<AITool>();
            foreach (var connection in (await _workspaceAppService.GetMcpServerConnectionsAsync(workspace.Id)).Where(c => c.IsEnabled))
            {
                var mcpClient = await McpServerClientFactory.CreateAsync(
                    await _mcpServerAppService.GetAsync(connection.McpServerId), cancellationToken);
                mcpClients.Add(mcpClient);
                tools.AddRange(await mcpClient.ListToolsAsync(cancellationToken: cancellationToken));
            }

            using var chatClient = CreateChatClient(workspace);
            var messages = await BuildMessagesAsync(workspace, history.ToList());
            var options = new ChatOptions { Temperature = workspace.Temperature, Tools = tools.Count > 0 ? tools : null };
            if (streaming)
            {
                await foreach (var update in chatClient.GetStreamingResponseAsync(messages, options, cancellationToken))
                {
                    if (!string.IsNullOrEmpty(update.Text))
                    {
                        yield return update.Text;
                    }
                }
            }
            else
            {
                yield return (await chatClient.GetResponseAsync(messages, options, cancellationToken)).Text;
            }
        }
        finally
        {
            foreach (var mcpClient in mcpClients)
            {
                await mcpClient.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Every provider is reached over the OpenAI-compatible chat API at the workspace's base URL
    /// (the OpenAI service when none is set); tool calls are run and their results sent back.
    /// </summary>
    private static IChatClient CreateChatClient(WorkspaceDetailDto workspace)
    {
        var options = new OpenAIClientOptions();
        if (!string.IsNullOrEmpty(workspace.ApiBaseUrl))
        {
            options.Endpoint = new Uri(workspace.ApiBaseUrl);
        }

        // A local server may need no key, but the client wants one.
        var credential = new ApiKeyCredential(string.IsNullOrEmpty(workspace.ApiKey) ? "none" : workspace.ApiKey);
        return new OpenAIClient(credential, options).GetChatClient(workspace.ModelName).AsIChatClient()
            .AsBuilder()
            .UseFunctionInvocation()
            .Build();
    }

    private async Task<List<ChatMessage>> BuildMessagesAsync(WorkspaceDetailDto workspace, List<ChatMessage> history)
    {
        var messages = new List<ChatMessage>();
        if (!string.IsNullOrWhiteSpace(workspace.SystemPrompt))
        {
            messages.Add(new ChatMessage(ChatRole.System, workspace.SystemPrompt));
        }

        // The best-matching chunks of the workspace's data sources join the prompt as a system
        // message, before the conversation.
        var question = history.LastOrDefault(m => m.Role == ChatRole.User)?.Text;
        var chunks = string.IsNullOrWhiteSpace(question)
            ? new List<string>()
            : await _dataSourceIndex.SearchAsync(workspace, question, RetrievedChunkCount);
        if (chunks.Count > 0)
        {
            messages.Add(new ChatMessage(ChatRole.System, "Context from the workspace's data sources:\n\n" + string.Join("\n\n", chunks)));
        }

        messages.AddRange(history);
        return messages;
    }
}
