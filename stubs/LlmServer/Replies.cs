// Stand-in for an LLM service's chat model: composes each reply from the request. It states what
// the user said, repeats the facts of the system messages that share words with the question and
// answers questions about the user's earlier messages. When the last user message names an offered
// tool it calls that tool, with arguments filled from the message, and after the tool's result it
// states that result.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LlmServer;

public static class Replies
{
    private static readonly HashSet<string> StopWords =
    [
        "a", "an", "the", "is", "are", "was", "were", "be", "i", "me", "my", "you", "your", "we", "it", "its", "of", "to",
        "in", "on", "at", "for", "and", "or", "what", "who", "how", "did", "do", "does", "that", "this", "with", "please",
        "can", "tell", "about", "say", "said"
    ];

    private static readonly string[] EarlierWords = ["earlier", "before", "previously", "previous"];

    public record Reply(string? Text, string? ToolName = null, string? Arguments = null)
    {
        public string ToolCallId { get; } = "call_" + Guid.NewGuid().ToString("N")[..12];

        public string FinishReason => ToolName != null ? "tool_calls" : "stop";

        public int Tokens => Words(Text ?? Arguments ?? string.Empty).Count;
    }

    public static Reply Answer(JsonArray messages, JsonArray? tools)
    {
        var results = messages.AsEnumerable().Reverse().TakeWhile(m => Role(m) == "tool").Reverse().ToList();
        if (results.Count > 0)
        {
            return new Reply(string.Join(" ", results.Select(r => $"The {ToolNameOf(messages, r)} tool returned: {ResultText(TextOf(r))}")));
        }

        var users = messages.Where(m => Role(m) == "user").Select(TextOf).ToList();
        var question = users.LastOrDefault() ?? string.Empty;
        var words = Words(question);
        var tool = tools?.Select(t => t?["function"])
            .FirstOrDefault(f => words.Contains(((string?)f?["name"])?.ToLowerInvariant() ?? string.Empty));
        return tool != null
            ? new Reply(null, (string)tool["name"]!, Arguments(tool["parameters"], (string)tool["name"]!, question))
            : new Reply(Compose(messages, users, question));
    }

    public static List<string> Words(string text) =>
        Regex.Matches(text.ToLowerInvariant(), @"[\p{L}\p{N}_-]+").Select(m => m.Value).ToList();

    /// <summary>The text of a message: a plain string, or the text parts of a content array.</summary>
    public static string TextOf(JsonNode? message) => message?["content"] switch
    {
        JsonArray parts => string.Join("\n", parts.Select(p => (string?)p?["text"]).Where(t => t != null)),
        JsonValue value => (string?)value ?? string.Empty,
        _ => string.Empty
    };

    private static string Compose(JsonArray messages, List<string> users, string question)
    {
        var lines = new List<string> { $"You said: \"{question}\"." };
        var topic = Words(question).Where(w => !StopWords.Contains(w)).ToHashSet();
        var facts = messages.Where(m => Role(m) is "system" or "developer")
            .SelectMany(m => Regex.Split(TextOf(m), @"(?<=[.!?])\s+|\n+"))
            .Select(s => s.Trim())
            .Where(s => s.Length > 0 && Words(s).Any(topic.Contains))
            .ToList();
        if (facts.Count > 0)
        {
            lines.Add("From the context: " + string.Join(" ", facts));
        }

        var earlier = users.SkipLast(1).ToList();
        var recalled = topic.Contains("first") ? earlier.Take(1)
            : EarlierWords.Any(topic.Contains) ? earlier
            : earlier.Where(e => Words(e).Any(topic.Contains));
        var quoted = string.Join(", ", recalled.Select(e => $"\"{e}\""));
        if (quoted.Length > 0)
        {
            lines.Add(topic.Contains("first") ? $"The first thing you said was: {quoted}." : $"Before that you said: {quoted}.");
        }

        return string.Join(" ", lines);
    }

    /// <summary>
    /// Fills the tool's required parameters (or all, if none is required): a string takes the text
    /// after "say", else the text after the tool's name, else the whole message; a number takes the
    /// next number of the message.
    /// </summary>
    private static string Arguments(JsonNode? parameters, string toolName, string question)
    {
        var properties = parameters?["properties"] as JsonObject;
        var names = (parameters?["required"] as JsonArray)?.Select(n => (string)n!).ToList()
            ?? properties?.Select(p => p.Key).ToList()
            ?? [];
        var after = Regex.Match(question, @"\bsay\s+(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!after.Success)
        {
            after = Regex.Match(question, Regex.Escape(toolName) + @"\s+(.+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        var text = (after.Success ? after.Groups[1].Value : question).Trim().Trim('"', '\'', '.', '!', '?');
        var numbers = new Queue<double>(Regex.Matches(question, @"-?\d+(?:\.\d+)?")
            .Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)));
        var arguments = new JsonObject();
        foreach (var name in names)
        {
            var type = (properties?[name]?["type"] as JsonValue)?.ToString();
            if (type is "number" or "integer")
            {
                arguments[name] = numbers.Count > 0 ? numbers.Dequeue() : 0;
            }
            else if (type is null or "string")
            {
                arguments[name] = text;
            }
        }

        return arguments.ToJsonString();
    }

    private static string ToolNameOf(JsonArray messages, JsonNode? result) =>
        messages.Where(m => Role(m) == "assistant")
            .SelectMany(m => (m!["tool_calls"] as JsonArray) ?? [])
            .Where(c => (string?)c?["id"] == (string?)result?["tool_call_id"])
            .Select(c => (string?)c?["function"]?["name"])
            .LastOrDefault() ?? "tool";

    /// <summary>A tool result as text: the "text" values of a JSON result, else the content as it is.</summary>
    private static string ResultText(string content)
    {
        try
        {
            var node = JsonNode.Parse(content);
            if (node is JsonValue value && value.TryGetValue<string>(out var text))
            {
                return text;
            }

            var texts = new List<string>();
            CollectTexts(node, texts);
            return texts.Count > 0 ? string.Join(" ", texts) : content;
        }
        catch (JsonException)
        {
            return content;
        }
    }

    private static void CollectTexts(JsonNode? node, List<string> texts)
    {
        if (node is JsonObject obj)
        {
            foreach (var (key, child) in obj)
            {
                if (key == "text" && child is JsonValue value && value.TryGetValue<string>(out var text))
                {
                    texts.Add(text);
                }
                else
                {
                    CollectTexts(child, texts);
                }
            }
        }
        else if (node is JsonArray array)
        {
            foreach (var child in array)
            {
                CollectTexts(child, texts);
            }
        }
    }

    private static string? Role(JsonNode? message) => (string?)message?["role"];
}
