/*
 * Carries one MCP server to the client as a read model: its identity, transport, approval flags,
 * launch or endpoint settings, the last connection outcome and its secret values. Its only
 * behaviour is the defaults it sets: an empty name, an empty secret list and IsEditable set to
 * true.
 */
using Volo.Abp.Application.Dtos;

namespace Volo.AIManagement.McpServers;

public class McpServerDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public McpServerTransportType TransportType { get; set; }

    public bool IsActive { get; set; }

    public bool AutoApprove { get; set; }

    public bool AllToolsAllowed { get; set; }

    /// <summary>Whether the user may edit and delete the server; every server the user adds is.</summary>
    public bool IsEditable { get; set; } = true;

    public string? Command { get; set; }

    public string? Arguments { get; set; }

    public string? WorkingDirectory { get; set; }

    public string? EnvironmentVariables { get; set; }

    public string? Endpoint { get; set; }

    /// <summary>
    /// ToolCount, ConnectionError and LastConnectedAt are plain settable values, and nothing in
    /// this type keeps them consistent with one another.
    /// </summary>
    public int ToolCount { get; set; }

    public string? ConnectionError { get; set; }

    public DateTime? LastConnectedAt { get; set; }

    public List<AIManagementSecretValueDto> SecretValues { get; set; } = new();

    public DateTime CreationTime { get; set; }
}
