/*
 * CRUD for MCP servers by Guid id, plus a connection test that reports the server's tools.
 */
using Volo.Abp.Application.Services;

namespace Volo.AIManagement.McpServers;

public interface IMcpServerAppService
    : ICrudAppService<McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    Task<McpServerTestConnectionResultDto> TestConnectionAsync(Guid id);
}
