using Riok.Mapperly.Abstractions;
using Volo.Abp.Mapperly;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor;

[Mapper]
public partial class WorkspaceMapper : MapperBase<WorkspaceDetailDto, WorkspaceUpdateInput>
{
    public override partial WorkspaceUpdateInput Map(WorkspaceDetailDto source);

    public override partial void Map(WorkspaceDetailDto source, WorkspaceUpdateInput destination);
}

/// <summary>
/// Fills the duplicate form from a list row: Name, Provider and ModelName; the other members stay
/// null (the source's values are kept) and McpServers empty.
/// </summary>
[Mapper(RequiredMappingStrategy = RequiredMappingStrategy.None)]
public partial class WorkspaceDuplicateMapper : MapperBase<WorkspaceDto, WorkspaceDuplicateInput>
{
    public override partial WorkspaceDuplicateInput Map(WorkspaceDto source);

    public override partial void Map(WorkspaceDto source, WorkspaceDuplicateInput destination);
}
