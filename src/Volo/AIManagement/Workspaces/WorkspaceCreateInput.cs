/*
 * Input models for creating, updating and duplicating a workspace. Create and update share the
 * chat, embedder and vector store settings. Only create carries MCP server ids, and only update
 * carries OverrideSystemConfiguration. The duplicate input carries only the new name plus the
 * members that WorkspaceAppService.DuplicateAsync lets a caller override.
 */
using System.ComponentModel.DataAnnotations;

namespace Volo.AIManagement.Workspaces;

public class WorkspaceCreateInput
{
    /// <summary>
    /// Required fails on the empty default; WorkspaceAppService also rejects blank and duplicate
    /// names itself.
    /// </summary>
    [Required]
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    /// <summary>
    /// Defaults to true, whereas WorkspaceUpdateInput.IsActive defaults to false, so an update
    /// input built without setting it deactivates the workspace when it is mapped.
    /// </summary>
    public bool IsActive { get; set; } = true;

    public string? Provider { get; set; }

    public string? ModelName { get; set; }

    public string? ApiKey { get; set; }

    public string? ApiBaseUrl { get; set; }

    public string? SystemPrompt { get; set; }

    public float? Temperature { get; set; }

    public string? EmbedderProvider { get; set; }

    public string? EmbedderModelName { get; set; }

    public string? EmbedderApiKey { get; set; }

    public string? EmbedderApiBaseUrl { get; set; }

    public string? EmbedderApiVersion { get; set; }

    public string? VectorStoreProvider { get; set; }

    public string? VectorStoreSettings { get; set; }

    /// <summary>
    /// Server ids to connect; WorkspaceAppService deduplicates them and enables each connection.
    /// </summary>
    public List<WorkspaceMcpServerCreateInput> McpServers { get; set; } = new();
}

public class WorkspaceUpdateInput
{
    [Required]
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public string? Provider { get; set; }

    public string? ModelName { get; set; }

    public string? ApiKey { get; set; }

    public string? ApiBaseUrl { get; set; }

    public string? SystemPrompt { get; set; }

    public float? Temperature { get; set; }

    public string? EmbedderProvider { get; set; }

    public string? EmbedderModelName { get; set; }

    public string? EmbedderApiKey { get; set; }

    public string? EmbedderApiBaseUrl { get; set; }

    public string? EmbedderApiVersion { get; set; }

    public string? VectorStoreProvider { get; set; }

    public string? VectorStoreSettings { get; set; }

    public bool OverrideSystemConfiguration { get; set; }
}

/// <summary>A copy of a workspace under a new name; a null member keeps the source's value.</summary>
public class WorkspaceDuplicateInput
{
    [Required]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Null keeps the source's value, but an empty string is not null and replaces it.
    /// </summary>
    public string? Provider { get; set; }

    public string? ModelName { get; set; }

    public string? ApiKey { get; set; }

    public string? ApiBaseUrl { get; set; }

    public string? SystemPrompt { get; set; }

    public string? EmbedderProvider { get; set; }

    public string? VectorStoreProvider { get; set; }

    public string? VectorStoreSettings { get; set; }

    /// <summary>
    /// An empty list keeps the source's connections; any entries replace them.
    /// </summary>
    public List<WorkspaceMcpServerCreateInput> McpServers { get; set; } = new();
}
