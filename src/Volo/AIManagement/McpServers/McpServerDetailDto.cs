/*
 * The full configuration of an MCP server as returned by the service. McpServerRecord adds the
 * stored connection-test outcome on top of it.
 */
using Volo.Abp.Application.Dtos;

namespace Volo.AIManagement.McpServers;

/// <summary>
/// The base class supplies the Guid Id that the store is keyed by.
/// </summary>
public class McpServerDetailDto : ExtensibleEntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public McpServerTransportType TransportType { get; set; }

    public string? Command { get; set; }

    public string? Arguments { get; set; }

    public string? WorkingDirectory { get; set; }

    public string? EnvironmentVariables { get; set; }

    public string? Endpoint { get; set; }

    public string? Headers { get; set; }

    public McpServerAuthType AuthType { get; set; }

    /// <summary>
    /// Sent as X-API-Key, or after "Bearer " in Authorization, according to AuthType.
    /// </summary>
    public string? ApiKey { get; set; }

    public string? CustomAuthHeaderName { get; set; }

    public string? CustomAuthHeaderValue { get; set; }

    public int TimeoutSeconds { get; set; }

    public int MaxRetryAttempts { get; set; }

    public int RetryDelayMilliseconds { get; set; }

    public string? InputSchema { get; set; }

    public string? ToolsConfiguration { get; set; }

    public bool AutoApprove { get; set; }

    public bool AllToolsAllowed { get; set; }

    public bool AllToolsApprovalRequired { get; set; }

    public List<string> Warnings { get; set; } = new();

    /// <summary>
    /// Set at creation from the local clock, and it is the default sort key, newest first.
    /// </summary>
    public DateTime CreationTime { get; set; }
}
