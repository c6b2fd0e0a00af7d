// Stand-in for an LLM service's embedding model: a hashed bag of words, normalized to length 1, so
// texts that share words lie near each other.
namespace LlmServer;

public static class Embeddings
{
    public const int DefaultDimensions = 256;

    public static float[] Of(string text, int dimensions)
    {
        var vector = new float[dimensions];
        foreach (var word in Replies.Words(text))
        {
            // FNV-1a: the same word lands in the same slot in every process.
            var hash = 2166136261;
            foreach (var c in word)
            {
                hash = (hash ^ c) * 16777619;
            }

            vector[hash % (uint)dimensions] += 1;
        }

        var length = MathF.Sqrt(vector.Sum(v => v * v));
        return length == 0 ? vector : vector.Select(v => v / length).ToArray();
    }
}
