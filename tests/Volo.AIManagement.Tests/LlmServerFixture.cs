/*
 * Hosts the endpoints of MapLlmEndpoints in a web application that xUnit starts before a class's
 * tests and disposes after them.
 */
using LlmServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Xunit;

namespace Volo.AIManagement.Tests;

/// <summary>The LLM stand-in, started in-process on a free loopback port.</summary>
public sealed class LlmServerFixture : IAsyncLifetime
{
    private WebApplication _app = default!;

    public string ApiBaseUrl { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the OS choose a free port; the real address is known only after StartAsync,
        // so ApiBaseUrl is read from Urls afterwards.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _app = builder.Build();
        _app.MapLlmEndpoints();
        await _app.StartAsync();
        ApiBaseUrl = _app.Urls.Single() + "/v1";
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}
