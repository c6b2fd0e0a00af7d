/*
 * Exercises the data-source application service, its index and the chat service against the shared
 * LLM server fixture, with each test building its own service provider from the Blazor module.
 * CreateAsync registers a workspace whose chat model and embedder point at the fixture, or at a
 * given embedder URL. UploadAsync pushes text through the service as a plain-text stream. The
 * tests then read the outcome back through the list, the download, the index's chunk count and
 * search, and the chat stream. The last test checks the static chunk splitter alone, with no
 * services.
 */
using System.Text;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Content;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.Chats;
using Volo.AIManagement.WorkspaceDataSources;
using Volo.AIManagement.Workspaces;
using Xunit;

namespace Volo.AIManagement.Tests;

/// <summary>
/// xUnit creates one LlmServerFixture and shares it across every test in this class.
/// </summary>
public class WorkspaceDataSourceAppServiceTests : IClassFixture<LlmServerFixture>
{
    /// <summary>
    /// There are three paragraphs separated by blank lines; the middle one holds the fact the chat
    /// test asks about and the later search looks for.
    /// </summary>
    private const string Notes = "Team notes.\n\nThe staging database password rotates every Tuesday at noon.\n\nLunch is at one.";
    /// <summary>
    /// The rollback sentence here shares the words "rollbacks" and "approvals" with the ranking
    /// test's question.
    /// </summary>
    private const string Guide = "# Guide\n\nDeploy with the blue button. Rollbacks need two approvals.";

    private readonly LlmServerFixture _llm;

    public WorkspaceDataSourceAppServiceTests(LlmServerFixture llm)
    {
        _llm = llm;
    }

    /// <summary>
    /// A null embedderUrl falls back to the fixture. The caller owns the returned provider and
    /// disposes it. The workspace is named "support" because the chat test addresses it by that
    /// name.
    /// </summary>
    private async Task<(ServiceProvider Services, WorkspaceDetailDto Workspace)> CreateAsync(string? embedderUrl = null)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddApplication<AIManagementBlazorModule>();
        var provider = services.BuildServiceProvider();
        var workspace = await provider.GetRequiredService<IWorkspaceAppService>().CreateAsync(new WorkspaceCreateInput
        {
            Name = "support", Provider = "OpenAI", ModelName = "llm-server-chat", ApiBaseUrl = _llm.ApiBaseUrl,
            EmbedderProvider = "OpenAI", EmbedderModelName = "llm-server-embed", EmbedderApiBaseUrl = embedderUrl ?? _llm.ApiBaseUrl
        });
        return (provider, workspace);
    }

    /// <summary>
    /// The text is encoded as UTF-8, so the stored size equals the string's Length only for ASCII
    /// text like Notes and Guide.
    /// </summary>
    private static Task<WorkspaceDataSourceDto> UploadAsync(IServiceProvider services, Guid workspaceId, string fileName, string text) =>
        services.GetRequiredService<IWorkspaceDataSourceAppService>().CreateAsync(workspaceId, new WorkspaceDataSourceCreateInput
        {
            File = new RemoteStreamContent(new MemoryStream(Encoding.UTF8.GetBytes(text)), fileName, "text/plain")
        });

    [Fact]
    public async Task Uploaded_files_are_indexed_listed_downloaded_and_drawn_on_by_the_chat()
    {
        var (services, workspace) = await CreateAsync();
        using var _ = services;
        var dataSources = services.GetRequiredService<IWorkspaceDataSourceAppService>();
        var notes = await UploadAsync(services, workspace.Id, "notes.txt", Notes);
        await UploadAsync(services, workspace.Id, "guide.md", Guide);

        // The filter is upper case while the file name is lower case, so only notes.txt of the two
        // uploads should come back.
        var list = await dataSources.GetListByWorkspaceIdAsync(workspace.Id, new WorkspaceDataSourceGetListInput { Filter = "NOTES", MaxResultCount = 10 });
        // Comparing one tuple reports all three fields together when any of them differs; FileSize
        // is cast so it compares with Length.
        Assert.Equal(("notes.txt", Notes.Length, true), (list.Items.Single().FileName, (int)list.Items.Single().FileSize, list.Items.Single().IsProcessed));
        using var download = await dataSources.DownloadAsync(notes.Id);
        Assert.Equal(Notes, new StreamReader(download.GetStream()).ReadToEnd());

        var answer = new StringBuilder();
        // The pieces are streamed and concatenated before the check, because a sentence may arrive
        // split across pieces.
        await foreach (var piece in services.GetRequiredService<WorkspaceChatService>()
                           .ChatAsync("support", [new ChatMessage(ChatRole.User, "When does the staging password rotate?")], false))
        {
            answer.Append(piece);
        }

        // This phrase is not in the question, so it has to come from the uploaded notes.
        Assert.Contains("rotates every Tuesday at noon", answer.ToString());
    }

    [Fact]
    public async Task Re_index_delete_and_an_unreachable_embedder_keep_the_index_and_the_outcome_right()
    {
        // This embedder address is expected to fail. The upload below still returns, and the
        // failure is recorded on the entry.
        var (services, workspace) = await CreateAsync(embedderUrl: "http://127.0.0.1:9/v1");
        using var _ = services;
        var dataSources = services.GetRequiredService<IWorkspaceDataSourceAppService>();
        var index = services.GetRequiredService<WorkspaceDataSourceIndex>();

        var notes = await UploadAsync(services, workspace.Id, "notes.txt", Notes);
        var failed = (await dataSources.GetListByWorkspaceIdAsync(workspace.Id, new WorkspaceDataSourceGetListInput())).Items.Single();
        Assert.False(failed.IsProcessed);
        Assert.NotNull(failed.LastError);
        Assert.NotNull(failed.LastErrorTime);

        var workspaces = services.GetRequiredService<IWorkspaceAppService>();
        // Mapping the current detail back to an update input keeps every other setting, so only
        // the embedder URL changes.
        var update = services.GetRequiredService<Volo.Abp.ObjectMapping.IObjectMapper<AIManagementBlazorModule>>()
            .Map<WorkspaceDetailDto, WorkspaceUpdateInput>(await workspaces.GetAsync(workspace.Id));
        update.EmbedderApiBaseUrl = _llm.ApiBaseUrl;
        await workspaces.UpdateAsync(workspace.Id, update);
        // Re-indexing runs after the embedder URL is repaired; re-indexing before the update would
        // fail again.
        await dataSources.ReIndexAllAsync(workspace.Id);

        var processed = (await dataSources.GetListByWorkspaceIdAsync(workspace.Id, new WorkspaceDataSourceGetListInput())).Items.Single();
        Assert.True(processed.IsProcessed);
        Assert.Null(processed.LastError);
        // Notes is short enough that the whole text forms one chunk.
        Assert.Equal(1, index.Count(notes.Id));

        await dataSources.DeleteAsync(notes.Id);
        Assert.Equal(0, index.Count(notes.Id));
        // After the delete, searching for words from the deleted notes returns nothing.
        Assert.Empty(await index.SearchAsync(workspace, "staging password", 3));
    }

    [Fact]
    public async Task Search_ranks_the_chunk_that_shares_the_question_s_words_first()
    {
        var (services, workspace) = await CreateAsync();
        using var _ = services;
        await UploadAsync(services, workspace.Id, "guide.md", Guide);
        await UploadAsync(services, workspace.Id, "notes.txt", Notes);

        // The question shares "rollbacks" and "approvals" with the guide, and the top two chunks
        // are requested.
        var chunks = await services.GetRequiredService<WorkspaceDataSourceIndex>().SearchAsync(workspace, "how many approvals for rollbacks", 2);

        Assert.Contains("Rollbacks need two approvals", chunks[0]);
    }

    [Fact]
    public void Chunks_join_paragraphs_up_to_the_limit_and_cut_long_ones_at_spaces()
    {
        // Three hundred four-letter words joined by single spaces make 300×4 + 299 = 1499
        // characters.
        var paragraph = string.Join(" ", Enumerable.Repeat("word", 300));

        // Two short LF-separated paragraphs are followed by a CRLF blank line and then the long
        // paragraph.
        var chunks = WorkspaceDataSourceIndex.SplitIntoChunks("a\n\nb\r\n\r\n" + paragraph);

        // The short paragraphs are joined with their separator kept, and the long paragraph is not
        // added to that chunk.
        Assert.Equal("a\n\nb", chunks[0]);
        Assert.All(chunks, c => Assert.True(c.Length <= WorkspaceDataSourceIndex.MaxChunkLength));
        // Splitting a word mid-way would raise this count above 300, and dropping text would lower
        // it, so 300 shows the cuts fell only at spaces.
        Assert.Equal(300, chunks.Skip(1).Sum(c => c.Split(' ').Length));
    }
}
