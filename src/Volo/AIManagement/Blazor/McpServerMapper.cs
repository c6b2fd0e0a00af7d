/*
 * Generates, at compile time, the copy from an MCP server detail DTO into an update input, both as
 * a new object and into an existing one.
 */
using Riok.Mapperly.Abstractions;
using Volo.Abp.Mapperly;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor;

[Mapper]
public partial class McpServerMapper : MapperBase<McpServerDetailDto, McpServerUpdateInput>
{
    /// <summary>
    /// ExtraProperties are not copied, and ConcurrencyStamp keeps its default or prior value.
    /// </summary>
    [MapperIgnoreSource(nameof(McpServerDetailDto.ExtraProperties))]
    [MapperIgnoreTarget(nameof(McpServerUpdateInput.ConcurrencyStamp))]
    public override partial McpServerUpdateInput Map(McpServerDetailDto source);

    [MapperIgnoreSource(nameof(McpServerDetailDto.ExtraProperties))]
    [MapperIgnoreTarget(nameof(McpServerUpdateInput.ConcurrencyStamp))]
    public override partial void Map(McpServerDetailDto source, McpServerUpdateInput destination);
}
