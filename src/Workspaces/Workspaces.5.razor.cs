using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize("AIManagement.Workspaces")]
[Route("/ai-management/workspaces")]
public partial class Workspaces : AbpCrudPageBase<
    IWorkspaceAppService,
    WorkspaceDetailDto,
    WorkspaceDto,
    System.Guid,
    WorkspaceGetListInput,
    WorkspaceCreateInput,
    WorkspaceUpdateInput>
{
    /// <summary>
    /// Fills the provider Select options in both modals; starts empty so the foreach renders only
    /// the disabled placeholder until entries are added.
    /// </summary>
    protected List<WorkspaceProviderDto> ProvidersData { get; set; } = [];
    /// <summary>
    /// Switches the create modal's key input between Password and Text role.
    /// </summary>
    protected bool ShowCreateApiKeyPassword { get; set; }
}
