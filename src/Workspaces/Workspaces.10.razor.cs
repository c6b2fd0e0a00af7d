using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using Blazorise;
using Blazorise.DataGrid;
using Volo.AIManagement.Localization;
using Volo.AIManagement.ModelProviders;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.AspNetCore.Components.Web.Theming.Layout;
using Volo.AIManagement.Options;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Starts false, so the edit modal's API key field opens masked; the edit markup maps true to
    /// plain text, the reverse of the create modal's flag.
    /// </summary>
    protected bool ShowEditApiKeyPassword { get; set; } = false;

    /// <summary>
    /// True when an existing workspace has a non-blank ApiBaseUrl, when the provider is fixed, or
    /// when the selected provider is allowed; in the edit modal it also locks the model name, API
    /// key, copy and reveal buttons.
    /// </summary>
    protected bool IsProviderFieldDisabled => (EditingId.HasValue && Entity != null && !Entity.ApiBaseUrl.IsNullOrWhiteSpace())
                                     || DefaultModelProviderProperties.IsFixedProvider() 
                                     || DefaultModelProviderProperties.IsAllowedProvider(ViewModel.ModelProvider);
}
