using System;
using System.Text.Json;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Volo.AIManagement.Client.Blazor.Localization;
using Volo.AIManagement.Models;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Security.Encryption;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces
    : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// When true, the create form disables the API key and base URL inputs and drops the base URL's
    /// not-empty check. Nothing shown here sets it, so it stays false.
    /// </summary>
    protected bool IsProviderFieldDisabled { get; }

}
