// Stand-in for an LLM service: starts the OpenAI-compatible API of LlmEndpoints.
// dotnet run --project stubs/LlmServer --urls http://127.0.0.1:5100
// A workspace with Provider OpenAI and ApiBaseUrl http://127.0.0.1:5100/v1 talks to it.
using LlmServer;

var app = WebApplication.CreateBuilder(args).Build();
app.MapLlmEndpoints();
app.Run();
