/*
 * Paging and sorting request for MCP server lists, with three optional filters that stay unset
 * while null.
 */
using Volo.Abp.Application.Dtos;

namespace Volo.AIManagement.McpServers;

public class McpServerGetListInput : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }

    public bool? IsActive { get; set; }

    public McpServerTransportType? TransportType { get; set; }
}
