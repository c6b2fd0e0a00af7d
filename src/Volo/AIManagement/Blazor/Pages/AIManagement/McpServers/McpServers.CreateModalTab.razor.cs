/*
 * Keeps the selected tab of the create modal on the McpServers page as a string, and sets it back
 * to "BasicInformation" each time an entity has been created, before the base creation handling
 * runs.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.Extensions.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Blazor;
using Volo.AIManagement.Permissions;
using Volo.Abp.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers : AbpCrudPageBase<
    IMcpServerAppService,
    McpServerDetailDto,
    McpServerDto,
    Guid,
    McpServerGetListInput,
    McpServerCreateInput,
    McpServerUpdateInput>
{
    /// <summary>
    /// Starts on "BasicInformation", the same value written after each creation, so the two strings
    /// must stay identical.
    /// </summary>
    protected string CreateModalSelectedTab { get; set; } = "BasicInformation";

    protected override Task OnCreatedEntityAsync()
    {
        // Set before calling the base method, so the tab is already reset even if that call fails.
        CreateModalSelectedTab = "BasicInformation";
        return base.OnCreatedEntityAsync();
    }
}
