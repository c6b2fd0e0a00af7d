using Microsoft.AspNetCore.Authorization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

[Authorize("AIManagement.WorkspaceDataSources")]
public partial class WorkspaceDataSources
{
}
