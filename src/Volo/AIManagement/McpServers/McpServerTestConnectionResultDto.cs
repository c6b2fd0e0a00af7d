/*
 * Result of testing an MCP server connection: a success flag, an error message, the server's names
 * and its tools, each with a name, description and parameter schema.
 */
namespace Volo.AIManagement.McpServers;

public class McpServerTestConnectionResultDto
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }

    public string? ServerName { get; set; }

    public string? DisplayName { get; set; }

    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<McpServerToolDto> Tools { get; set; } = new();
}

public class McpServerToolDto
{
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>The tool's parameters as JSON schema text.</summary>
    public string? ParametersSchema { get; set; }
}
