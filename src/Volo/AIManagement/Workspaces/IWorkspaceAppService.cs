/*
 * Declares the workspace service. It offers the CRUD operations of ICrudAppService, with a detail
 * DTO for single reads and a shorter DTO for lists. It adds lookup by name, duplication, provider
 * listings, a provider template, and management of a workspace's MCP server connections by server
 * id.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Workspaces;

public interface IWorkspaceAppService
    : ICrudAppService<WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    Task<WorkspaceDetailDto> GetByNameAsync(string name);

    Task DuplicateAsync(Guid id, WorkspaceDuplicateInput input);

    Task<ListResultDto<WorkspaceProviderDto>> GetProvidersAsync(WorkspaceGetProvidersInput input);

    Task<ListResultDto<EmbedderProviderDto>> GetEmbedderProvidersAsync();

    Task<ListResultDto<VectorStoreProviderDto>> GetVectorStoreProvidersAsync();

    Task<ProviderInformationDto> GetProviderTemplateAsync(string? provider = null);

    Task<ListResultDto<McpServerDto>> GetMcpServersAsync(GetWorkspaceMcpServerLookupInput input);

    /// <summary>
    /// Returns each connection together with its server's DTO.
    /// </summary>
    Task<List<WorkspaceMcpServerDto>> GetMcpServerConnectionsAsync(Guid workspaceId);

    Task AddMcpServerConnectionAsync(Guid workspaceId, WorkspaceMcpServerConnectionInput input);

    Task UpdateMcpServerConnectionAsync(Guid workspaceId, WorkspaceMcpServerUpdateInput input);

    Task RemoveMcpServerConnectionAsync(Guid workspaceId, Guid mcpServerId);
}
