/*
 * Blazor page for listing, creating, editing and connection-testing MCP server records, built on
 * the ABP CRUD page base, which supplies the list, the create and edit modals and the app service
 * calls. The create and edit modals reset their validation messages, selected tab and API-key
 * visibility each time they open; edit first loads the detail DTO and maps it to an update input.
 * The command and endpoint validators read the transport type currently held in NewEntity or
 * EditingEntity, so Stdio needs a command and any other transport needs an endpoint. A separate
 * modal runs a connection test and lists the returned tools, whose parameter schemas can be
 * expanded per tool name and shown as indented JSON.
 */
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Permissions;
namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;
[Authorize(AIManagementPermissions.McpServers.Default)]
public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
    /// <summary>
    /// Bound from the query string, so a link that sets it opens the create modal after the first
    /// render.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public bool OpenCreateModal { get; set; }

    [Inject]
    protected IJSRuntime JsRuntime { get; set; } = null!;
    protected PageToolbar Toolbar { get; } = new PageToolbar();
    /// <summary>
    /// Tab key the edit modal shows; set back to "BasicInformation" on every open.
    /// </summary>
    protected string EditModalSelectedTab { get; set; } = "BasicInformation";
    protected bool IsCreateInProgress { get; set; }
    /// <summary>
    /// Assigned through the component reference in the markup, so it is null until the page has
    /// rendered.
    /// </summary>
    protected Modal TestConnectionModal { get; set; } = null!;
    protected bool IsTestingConnection { get; set; }
    protected McpServerTestConnectionResultDto? TestConnectionResult { get; set; }
    protected Guid TestingMcpServerId { get; set; }
    /// <summary>
    /// Keyed by tool name, so two tools with the same name expand and collapse together.
    /// </summary>
    protected HashSet<string> ExpandedToolParameters { get; set; } = [];

    [Inject]
    private AbpBlazorMessageLocalizerHelper<AIManagementResource> LH { get; set; } = null!;
    /// <summary>
    /// The base runs first; the auto-open happens only on the first render and only with create
    /// permission, so the query flag alone cannot show the modal to a user without it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Auto-open create modal if query parameter is set
        if (firstRender && OpenCreateModal && HasCreatePermission)
        {
            await OpenCreateModalAsync();
        }
    }

    /// <summary>
    /// The two menu crumbs are added before delegating to the base implementation.
    /// </summary>
    protected override ValueTask SetBreadcrumbItemsAsync()
    {
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:AIManagement"]));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:McpServers"]));
        return base.SetBreadcrumbItemsAsync();
    }

    /// <summary>
    /// Builds a new input that defaults to active, Stdio transport and no authentication. Any
    /// exception goes to HandleErrorAsync instead of propagating to the caller.
    /// </summary>
    protected virtual async Task OpenFreshCreateModalAsync()
    {
        try
        {
            // Clearing stops messages from an earlier attempt from showing on the new form; the
            // reference exists only once the modal markup has rendered.
            if (CreateValidationsRef is not null)
            {
                await CreateValidationsRef.ClearAll();
            }

            NewEntity = new McpServerCreateInput
            {
                IsActive = true,
                TransportType = McpServerTransportType.Stdio,
                AuthType = McpServerAuthType.None
            };

            CreateModalSelectedTab = "BasicInformation";
            ShowCreateApiKeyPassword = false;
            IsCreateInProgress = false;

            // InvokeAsync runs Show on the renderer's synchronization context.
            await InvokeAsync(CreateModal.Show);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    /// <summary>
    /// Loads the detail DTO by id instead of using the list row, then maps it to the update input
    /// with ObjectMapper. Failures go to HandleErrorAsync and the modal stays closed.
    /// </summary>
    protected override async Task OpenEditModalAsync(McpServerDto entity)
    {
        try
        {
            if (EditValidationsRef is not null)
            {
                await EditValidationsRef.ClearAll();
            }

            // Set before the fetch so the later update targets the same row that was loaded.
            EditingEntityId = entity.Id;
            var detailDto = await AppService.GetAsync(EditingEntityId);
            EditingEntity = ObjectMapper.Map<McpServerDetailDto, McpServerUpdateInput>(detailDto);

            EditModalSelectedTab = "BasicInformation";
            ShowEditApiKeyPassword = false;

            await InvokeAsync(EditModal.Show);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    protected virtual string GetTransportTypeDisplayName(McpServerTransportType transportType)
    {
        // Enum values without a case fall back to the enum member name.
        return transportType switch
        {
            McpServerTransportType.Stdio => L["TransportType:Stdio"],
            McpServerTransportType.Sse => L["TransportType:Sse"],
            McpServerTransportType.StreamableHttp => L["TransportType:StreamableHttp"],
            _ => transportType.ToString()
        };
    }

    protected static string FormatDateTime(DateTime dateTime)
    {
        // Uses the time zone of the process running the component, and the "g" pattern gives a
        // short date followed by a short time in the current culture.
        return dateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
    }

    protected virtual void ToggleCreateApiKeyPasswordVisibility()
    {
        ShowCreateApiKeyPassword = !ShowCreateApiKeyPassword;
    }

    protected virtual void ToggleEditApiKeyPasswordVisibility()
    {
        ShowEditApiKeyPassword = !ShowEditApiKeyPassword;
    }
    /// <summary>
    /// The transport type is stored first because the validators read it from NewEntity when they
    /// re-run; clearing removes command or endpoint errors left from the previous transport.
    /// </summary>
    protected virtual async Task OnCreateTransportTypeChanged(McpServerTransportType newTransportType)
    {
        NewEntity.TransportType = newTransportType;

        if (CreateValidationsRef is not null)
        {
            if (newTransportType == McpServerTransportType.Stdio)
            {
                await CreateValidationsRef.ClearAll();
            }
            else
            {
                await CreateValidationsRef.ClearAll();
            }
        }
    }

    /// <summary>
    /// Same as the create handler, but for EditingEntity and the edit form's validations.
    /// </summary>
    protected virtual async Task OnEditTransportTypeChanged(McpServerTransportType newTransportType)
    {
        EditingEntity.TransportType = newTransportType;

        if (EditValidationsRef is not null)
        {
            if (newTransportType == McpServerTransportType.Stdio)
            {
                await EditValidationsRef.ClearAll();
            }
            else
            {
                await EditValidationsRef.ClearAll();
            }
        }
    }

    protected virtual void OnCreateSelectedTabChanged(string tabName)
    {
        CreateModalSelectedTab = tabName;
    }

    protected virtual void OnEditSelectedTabChanged(string tabName)
    {
        EditModalSelectedTab = tabName;
    }

    /// <summary>
    /// A null value removes the transport filter; the list is then searched again with the updated
    /// input.
    /// </summary>
    protected virtual async Task OnTransportFilterChanged(McpServerTransportType? transportType)
    {
        GetListInput.TransportType = transportType;
        await SearchEntitiesAsync();
    }

    /// <summary>
    /// These four wrappers pick the entity whose transport type decides whether the field is
    /// required.
    /// </summary>
    protected virtual void ValidateCreateCommand(ValidatorEventArgs args)
    {
        ValidateCommandInput(args, NewEntity.TransportType);
    }

    protected virtual void ValidateCreateEndpoint(ValidatorEventArgs args)
    {
        ValidateEndpointInput(args, NewEntity.TransportType);
    }

    protected virtual void ValidateEditCommand(ValidatorEventArgs args)
    {
        ValidateCommandInput(args, EditingEntity.TransportType);
    }

    protected virtual void ValidateEditEndpoint(ValidatorEventArgs args)
    {
        ValidateEndpointInput(args, EditingEntity.TransportType);
    }

    /// <summary>
    /// Passes when the transport is not Stdio or the value is non-blank. For example, Stdio with "
    /// " fails, while Sse with an empty value passes.
    /// </summary>
    protected virtual void ValidateCommandInput(ValidatorEventArgs args, McpServerTransportType transportType)
    {
        var isStdioTransport = transportType == McpServerTransportType.Stdio;
        var hasCommand = !string.IsNullOrWhiteSpace(args.Value?.ToString());

        if (!isStdioTransport || hasCommand)
        {
            args.Status = ValidationStatus.Success;
            return;
        }

        args.Status = ValidationStatus.Error;
        args.ErrorText = L["AIManagement:McpServerCommandRequired"];
    }

    protected virtual void ValidateEndpointInput(ValidatorEventArgs args, McpServerTransportType transportType)
    {
        // Mirror of the command rule: the endpoint is required only for non-Stdio transports such
        // as Sse or StreamableHttp.
        var isRemoteTransport = transportType != McpServerTransportType.Stdio;
        var hasEndpoint = !string.IsNullOrWhiteSpace(args.Value?.ToString());

        if (!isRemoteTransport || hasEndpoint)
        {
            args.Status = ValidationStatus.Success;
            return;
        }

        args.Status = ValidationStatus.Error;
        args.ErrorText = L["AIManagement:McpServerEndpointRequired"];
    }

    /// <summary>
    /// The modal is shown in its testing state before the service call, so the user sees progress
    /// while waiting. Any exception becomes a failed result carrying the exception message, so the
    /// error appears inside the modal and not through HandleErrorAsync.
    /// </summary>
    protected virtual async Task OpenTestConnectionModalAsync(McpServerDto entity)
    {
        try
        {
            TestingMcpServerId = entity.Id;
            TestConnectionResult = null;
            IsTestingConnection = true;

            await InvokeAsync(TestConnectionModal.Show);

            TestConnectionResult = await AppService.TestConnectionAsync(TestingMcpServerId);
            IsTestingConnection = false;
            // An explicit re-render is needed because the result arrives after the render
            // triggered by Show.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            IsTestingConnection = false;
            TestConnectionResult = new McpServerTestConnectionResultDto
            {
                Success = false,
                ErrorMessage = ex.Message
            };
            await InvokeAsync(StateHasChanged);
        }
    }

    protected virtual Task ClosingTestConnectionModal(ModalClosingEventArgs eventArgs)
    {
        // Only Escape is blocked; every other close reason closes the modal.
        eventArgs.Cancel = eventArgs.CloseReason == CloseReason.EscapeClosing;

        return Task.CompletedTask;
    }

    protected virtual async Task CopyToClipboardAsync(string text)
    {
        // Null or empty text returns without any notification.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        try
        {
            // Calls the browser Clipboard API through JS interop; any exception, such as a denied
            // permission, shows the failure toast instead.
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
            await Notify.Success(L["Copied"]);
        }
        catch
        {
            await Notify.Error(L["CopyFailed"]);
        }
    }

    /// <summary>
    /// Adds the name if absent and removes it if present, so repeated clicks alternate.
    /// </summary>
    protected virtual void ToggleToolParameters(string toolName)
    {
        if (ExpandedToolParameters.Contains(toolName))
        {
            ExpandedToolParameters.Remove(toolName);
        }
        else
        {
            ExpandedToolParameters.Add(toolName);
        }
    }

    protected virtual bool IsToolParametersExpanded(string toolName)
    {
        return ExpandedToolParameters.Contains(toolName);
    }

    protected virtual string FormatJsonSchema(string? jsonString)
    {
        // The literal string "null" is treated like a missing schema.
        if (string.IsNullOrEmpty(jsonString) || jsonString == "null")
        {
            return string.Empty;
        }

        try
        {
            // Parsing and re-serializing with WriteIndented turns compact JSON such as {"a":1}
            // into multi-line output; text that fails to parse is returned unchanged by the catch.
            using var jsonDocument = JsonDocument.Parse(jsonString);
            return JsonSerializer.Serialize(jsonDocument, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }
        catch
        {
            return jsonString;
        }
    }

    protected virtual bool HasParametersSchema(McpServerToolDto tool)
    {
        // Uses the same empty and "null" rule as FormatJsonSchema, so a tool gets a parameters
        // panel only when there is something to format.
        return !string.IsNullOrEmpty(tool.ParametersSchema) && tool.ParametersSchema != "null";
    }
}
