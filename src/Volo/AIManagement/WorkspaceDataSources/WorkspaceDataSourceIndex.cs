/*
 * Turns a file into text (PDF pages through PdfPig, anything else as UTF-8) and splits it into
 * chunks of at most MaxChunkLength characters. It embeds those chunks with an OpenAI client built
 * from the workspace's embedder settings. Chunks sit in one list guarded by _lock, each tagged
 * with its workspace and data-source ids. A file's chunks are replaced only after all embeddings
 * arrive, so a failed embedding call leaves the old ones in place. Search embeds the query the
 * same way and ranks that workspace's chunks by cosine similarity.
 */
using System.ClientModel;
using System.Text;
using Microsoft.Extensions.AI;
using OpenAI;
using UglyToad.PdfPig;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.WorkspaceDataSources;

/// <summary>
/// The in-memory vector store of the workspaces' data sources: the text of a file in chunks, each
/// with the embedding that the workspace's embedder gives it.
/// </summary>
public class WorkspaceDataSourceIndex
{
    /// <summary>
    /// Upper bound in characters for a chunk, and also the length at which CutAtSpaces cuts a
    /// paragraph.
    /// </summary>
    public const int MaxChunkLength = 1000;

    private readonly object _lock = new();
    /// <summary>
    /// All chunks of all workspaces; each search scans them linearly.
    /// </summary>
    private readonly List<Chunk> _chunks = new();

    public record Chunk(Guid WorkspaceId, Guid DataSourceId, string Text, float[] Vector);

    public async Task IndexAsync(WorkspaceDetailDto workspace, Guid dataSourceId, string fileName, byte[] content)
    {
        // Text extraction and the embedding call run outside the lock; only the swap of chunks is
        // locked.
        var texts = SplitIntoChunks(ExtractText(fileName, content));
        // One batch call for all chunks; each result is paired with its text by index.
        var embeddings = await CreateEmbeddingGenerator(workspace).GenerateAsync(texts);
        lock (_lock)
        {
            // Removal and insertion happen in the same locked step, so a search never sees a file
            // half replaced.
            _chunks.RemoveAll(c => c.DataSourceId == dataSourceId);
            _chunks.AddRange(texts.Select((text, i) => new Chunk(workspace.Id, dataSourceId, text, embeddings[i].Vector.ToArray())));
        }
    }

    public void Remove(Guid dataSourceId)
    {
        lock (_lock)
        {
            _chunks.RemoveAll(c => c.DataSourceId == dataSourceId);
        }
    }

    public int Count(Guid dataSourceId)
    {
        lock (_lock)
        {
            return _chunks.Count(c => c.DataSourceId == dataSourceId);
        }
    }

    /// <summary>The chunks of the workspace's data sources nearest to the query, best first.</summary>
    public async Task<List<string>> SearchAsync(WorkspaceDetailDto workspace, string query, int count)
    {
        List<Chunk> candidates;
        lock (_lock)
        {
            // Copies this workspace's chunks so that ranking runs without holding the lock.
            candidates = _chunks.Where(c => c.WorkspaceId == workspace.Id).ToList();
        }

        // Returning early skips the embedder, so a workspace without embedder settings can still
        // search an empty index without an exception.
        if (candidates.Count == 0)
        {
            return new List<string>();
        }

        // Take returns every candidate when count exceeds their number, and none when count is
        // zero or negative.
        var vector = (await CreateEmbeddingGenerator(workspace).GenerateAsync([query]))[0].Vector.ToArray();
        return candidates
            .OrderByDescending(c => CosineSimilarity(vector, c.Vector))
            .Take(count)
            .Select(c => c.Text)
            .ToList();
    }

    public static string ExtractText(string fileName, byte[] content)
    {
        // Only a .pdf extension, in any letter case, selects the PDF reader: report.PDF is parsed
        // as PDF, and report.txt or a name with no extension is decoded as UTF-8.
        if (Path.GetExtension(fileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            using var document = PdfDocument.Open(content);
            // Pages are joined with a blank line so that SplitIntoChunks treats each page boundary
            // as a paragraph break.
            return string.Join("\n\n", document.GetPages().Select(p => p.Text));
        }

        return Encoding.UTF8.GetString(content);
    }

    /// <summary>Paragraphs joined up to MaxChunkLength characters; a longer paragraph is cut at spaces.</summary>
    public static List<string> SplitIntoChunks(string text)
    {
        var chunks = new List<string>();
        var current = new StringBuilder();
        // CRLF is normalised first so that Windows paragraph breaks also split; paragraphs that
        // are empty after trimming are dropped.
        foreach (var paragraph in text.Replace("\r\n", "\n").Split("\n\n").Select(p => p.Trim()).Where(p => p.Length > 0))
        {
            foreach (var piece in CutAtSpaces(paragraph))
            {
                // The +2 counts the "\n\n" separator: with 600 characters buffered, a
                // 398-character piece still fits (600 + 398 + 2 = 1000), while a 399-character
                // piece starts a new chunk.
                if (current.Length > 0 && current.Length + piece.Length + 2 > MaxChunkLength)
                {
                    chunks.Add(current.ToString());
                    current.Clear();
                }

                // A separator goes only between pieces, never before the first.
                current.Append(current.Length > 0 ? "\n\n" : "").Append(piece);
            }
        }

        // Text with no non-blank paragraph yields an empty list.
        if (current.Length > 0)
        {
            chunks.Add(current.ToString());
        }

        return chunks;
    }

    private static IEnumerable<string> CutAtSpaces(string paragraph)
    {
        while (paragraph.Length > MaxChunkLength)
        {
            // LastIndexOf searches backward from index 1000, so a space at index 1000 itself
            // counts and each piece is at most 1000 characters.
            var cut = paragraph.LastIndexOf(' ', MaxChunkLength);
            // With no space found, the cut is a hard split; a 2500-character word gives pieces of
            // 1000, 1000 and 500.
            cut = cut <= 0 ? MaxChunkLength : cut;
            yield return paragraph[..cut].Trim();
            // Trimming drops the space at the cut, so it appears in neither piece.
            paragraph = paragraph[cut..].Trim();
        }

        yield return paragraph;
    }

    private static IEmbeddingGenerator<string, Embedding<float>> CreateEmbeddingGenerator(WorkspaceDetailDto workspace)
    {
        // The provider is only checked for being non-blank; any non-blank value leads to an OpenAI
        // client. The message thrown here becomes a data source's LastError.
        if (string.IsNullOrWhiteSpace(workspace.EmbedderProvider) || string.IsNullOrWhiteSpace(workspace.EmbedderModelName))
        {
            throw new InvalidOperationException($"The workspace '{workspace.Name}' has no embedder.");
        }

        var options = new OpenAIClientOptions();
        // Without a base URL, the client keeps the library's default endpoint.
        if (!string.IsNullOrWhiteSpace(workspace.EmbedderApiBaseUrl))
        {
            options.Endpoint = new Uri(workspace.EmbedderApiBaseUrl);
        }

        // A null or empty key is sent as the literal "none"; a whitespace key is passed through as
        // it is.
        return new OpenAIClient(new ApiKeyCredential(string.IsNullOrEmpty(workspace.EmbedderApiKey) ? "none" : workspace.EmbedderApiKey), options)
            .GetEmbeddingClient(workspace.EmbedderModelName)
            .AsIEmbeddingGenerator();
    }

    private static float CosineSimilarity(float[] a, float[] b)
    {
        float dot = 0, na = 0, nb = 0;
        // When the lengths differ, only the shared prefix of the two vectors is compared.
        for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
        {
            dot += a[i] * b[i];
            na += a[i] * a[i];
            nb += b[i] * b[i];
        }

        // A zero vector scores 0 instead of dividing by zero; for example, a = (1, 0) and b = (1,
        // 1) give 1 / √2 ≈ 0.707.
        return na == 0 || nb == 0 ? 0 : dot / MathF.Sqrt(na * nb);
    }
}
