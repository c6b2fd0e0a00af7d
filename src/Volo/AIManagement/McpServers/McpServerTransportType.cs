/*
 * Enumerates the MCP transport kinds and the authentication kinds a server takes.
 */
namespace Volo.AIManagement.McpServers;

public enum McpServerTransportType
{
    Stdio,
    Sse,
    StreamableHttp
}

public enum McpServerAuthType
{
    None,
    ApiKey,
    Bearer,
    Custom
}
