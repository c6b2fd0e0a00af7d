// Stand-in for an LLM service: the OpenAI wire format (POST /v1/chat/completions, streamed as
// server-sent events or not, POST /v1/embeddings, GET /v1/models). What it answers is computed
// from each request by Replies and Embeddings.
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;

namespace LlmServer;

public static class LlmEndpoints
{
    public static IEndpointRouteBuilder MapLlmEndpoints(this IEndpointRouteBuilder app)
    {
        app.MapPost("/v1/chat/completions", ChatCompletionsAsync);
        app.MapPost("/v1/embeddings", EmbeddingsAsync);
        // The server answers to any model name; these are the names it suggests.
        app.MapGet("/v1/models", () => Results.Json(new JsonObject
        {
            ["object"] = "list",
            ["data"] = new JsonArray(Model("llm-server-chat"), Model("llm-server-embedding"))
        }));
        return app;
    }

    /// <summary>
    /// No API key is checked here, unlike the OpenAI API, which refuses a request that has no valid
    /// key.
    /// </summary>
    private static async Task ChatCompletionsAsync(HttpContext http)
    {
        var request = (await JsonNode.ParseAsync(http.Request.Body))!.AsObject();
        var messages = request["messages"]!.AsArray();
        var answer = Replies.Answer(messages, request["tools"] as JsonArray);
        var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
        var model = (string?)request["model"] ?? "llm-server-chat";
        // Tokens are counted as words here, while OpenAI counts them with its tokenizer. So the
        // usage figures differ from OpenAI's for the same text.
        var promptTokens = messages.Sum(m => Replies.Words(Replies.TextOf(m)).Count);
        var usage = new JsonObject
        {
            ["prompt_tokens"] = promptTokens,
            ["completion_tokens"] = answer.Tokens,
            ["total_tokens"] = promptTokens + answer.Tokens
        };

        if ((bool?)request["stream"] != true)
        {
            var message = new JsonObject { ["role"] = "assistant", ["content"] = answer.Text };
            if (answer.ToolName != null)
            {
                message["tool_calls"] = new JsonArray(ToolCall(answer, null));
            }

            await http.Response.WriteAsJsonAsync(Completion(id, "chat.completion", model, new JsonArray(new JsonObject
            {
                ["index"] = 0,
                ["message"] = message,
                ["logprobs"] = null,
                ["finish_reason"] = answer.FinishReason
            }), usage));
            return;
        }

        http.Response.ContentType = "text/event-stream";
        // A tool call goes out whole in one chunk, while OpenAI spreads a call's arguments over
        // several chunks.
        var deltas = answer.ToolName != null
            ? [new JsonObject { ["tool_calls"] = new JsonArray(ToolCall(answer, 0)) }]
            : System.Text.RegularExpressions.Regex.Split(answer.Text!, @"(?<=\s)")
                .Where(piece => piece.Length > 0)
                .Select(piece => new JsonObject { ["content"] = piece })
                .ToList();
        deltas[0]["role"] = "assistant";
        foreach (var delta in deltas)
        {
            await SendAsync(http, Completion(id, "chat.completion.chunk", model, Choice(delta, null), null));
        }

        await SendAsync(http, Completion(id, "chat.completion.chunk", model, Choice(new JsonObject(), answer.FinishReason), null));
        if ((bool?)request["stream_options"]?["include_usage"] == true)
        {
            await SendAsync(http, Completion(id, "chat.completion.chunk", model, new JsonArray(), usage));
        }

        await http.Response.WriteAsync("data: [DONE]\n\n");
    }

    private static async Task EmbeddingsAsync(HttpContext http)
    {
        var request = (await JsonNode.ParseAsync(http.Request.Body))!.AsObject();
        // Only text inputs are read here. OpenAI also takes arrays of token ids, and those fail
        // the string cast here.
        var inputs = request["input"] is JsonArray array ? array.Select(i => (string)i!).ToList() : [(string)request["input"]!];
        var dimensions = (int?)request["dimensions"] ?? Embeddings.DefaultDimensions;
        // The OpenAI .NET client asks for base64: the little-endian bytes of the float vector.
        var base64 = (string?)request["encoding_format"] == "base64";
        var data = new JsonArray();
        for (var i = 0; i < inputs.Count; i++)
        {
            var vector = Embeddings.Of(inputs[i], dimensions);
            data.Add(new JsonObject
            {
                ["object"] = "embedding",
                ["index"] = i,
                ["embedding"] = base64
                    ? Convert.ToBase64String(MemoryMarshal.AsBytes(vector.AsSpan()))
                    : new JsonArray(vector.Select(v => (JsonNode)v).ToArray())
            });
        }

        var tokens = inputs.Sum(text => Replies.Words(text).Count);
        await http.Response.WriteAsJsonAsync(new JsonObject
        {
            ["object"] = "list",
            ["data"] = data,
            ["model"] = (string?)request["model"] ?? "llm-server-embedding",
            ["usage"] = new JsonObject { ["prompt_tokens"] = tokens, ["total_tokens"] = tokens }
        });
    }

    private static JsonObject Completion(string id, string type, string model, JsonArray choices, JsonObject? usage)
    {
        var completion = new JsonObject
        {
            ["id"] = id,
            ["object"] = type,
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = model,
            ["choices"] = choices
        };
        if (usage != null)
        {
            completion["usage"] = usage;
        }

        return completion;
    }

    private static JsonArray Choice(JsonObject delta, string? finishReason) =>
        new(new JsonObject { ["index"] = 0, ["delta"] = delta, ["logprobs"] = null, ["finish_reason"] = finishReason });

    private static JsonObject ToolCall(Replies.Reply answer, int? index)
    {
        var call = new JsonObject
        {
            ["id"] = answer.ToolCallId,
            ["type"] = "function",
            ["function"] = new JsonObject { ["name"] = answer.ToolName, ["arguments"] = answer.Arguments }
        };
        if (index != null)
        {
            call["index"] = index;
        }

        return call;
    }

    /// <summary>
    /// Each model lists created as 0, unlike OpenAI, which gives each model's creation time.
    /// </summary>
    private static JsonObject Model(string id) => new()
    {
        ["id"] = id,
        ["object"] = "model",
        ["created"] = 0,
        ["owned_by"] = "llm-server"
    };

    private static async Task SendAsync(HttpContext http, JsonObject chunk)
    {
        await http.Response.WriteAsync("data: " + chunk.ToJsonString() + "\n\n");
        await http.Response.Body.FlushAsync();
    }
}
