/*
 * Extends the MCP server CRUD page, built on the ABP Blazorise CRUD base class, with one settable
 * boolean flag of page state.
 */
using System;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Localization;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.Localization;
using Volo.Abp.ObjectMapping;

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
    /// Starts false; the page's markup or derived code can set it.
    /// </summary>
    protected bool ShowCreateApiKeyPassword { get; set; }
}
