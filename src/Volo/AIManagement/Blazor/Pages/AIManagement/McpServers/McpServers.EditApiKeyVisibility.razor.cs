/*
 * Adds one settable boolean flag to the partial CRUD page for MCP servers, kept as component
 * state.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.McpServers;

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
    /// Starts false until set; being protected, the page's markup and derived classes can read and
    /// toggle it.
    /// </summary>
    protected bool ShowEditApiKeyPassword { get; set; }
}
