/*
 * Workspace read models: WorkspaceDto is the list row, and WorkspaceDetailDto extends it with the
 * full configuration, API keys included, for single reads. WorkspaceAppService fills both by
 * mapping its stored records. The data-source index reads the detail's embedder members to build
 * its client.
 */
using Volo.Abp.Application.Dtos;

namespace Volo.AIManagement.Workspaces;

public class WorkspaceDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;

    public bool IsSystem { get; set; }

    public string? ApplicationName { get; set; }

    public string? Provider { get; set; }

    public string? ModelName { get; set; }

    public DateTime CreationTime { get; set; }
}

public class WorkspaceDetailDto : WorkspaceDto
{
    public string? Description { get; set; }

    public bool IsActive { get; set; }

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
