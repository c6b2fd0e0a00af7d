/*
 * Opens the workspace page's MCP modals and builds each grid row's actions menu in code.
 * RenderEntityActions emits an EntityActions component whose child content holds seven
 * EntityAction entries. Each entry comes from AddEntityAction with a label, a visibility flag
 * taken from permissions and row state, and a click handler bound to that row's item.
 */
using System;
using System.Threading.Tasks;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    protected virtual async Task ShowMcpServerConnectionModalAsync()
    {
        // Requests a re-render before showing; if the modal reference is null the call only
        // re-renders and shows nothing.
        StateHasChanged();
        if (McpServerConnectionModal is not null)
        {
            await McpServerConnectionModal.Show();
        }
    }

    protected virtual async Task ShowSelectMcpServerModalAsync()
    {
        StateHasChanged();
        if (SelectMcpServerModal is not null)
        {
            await SelectMcpServerModal.Show();
        }
    }

    protected virtual RenderFragment RenderEntityActions(CellDisplayContext<WorkspaceDto> context) => builder =>
    {
        builder.OpenComponent<EntityActions<WorkspaceDto>>(0);
        builder.AddComponentParameter(1, "EntityActionsColumn", EntityActionsColumn);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(actionsBuilder =>
        {
            AddEntityAction(actionsBuilder, 0, L["Edit"], HasUpdatePermission,
                () => OpenEditModalAsync(context.Item));
            AddEntityAction(actionsBuilder, 1, L["McpServers"], HasUpdatePermission,
                () => OpenMcpServerConnectionModalAsync(context.Item));
            // System workspaces never offer Duplicate, even with create permission.
            AddEntityAction(actionsBuilder, 2, L["Duplicate"], HasCreatePermission && !context.Item.IsSystem,
                () => OpenDuplicateModalAsync(context.Item));
            // Visible when permitted and the workspace is either not a system one or belongs to
            // this ApplicationName; a system workspace of another application hides it.
            AddEntityAction(actionsBuilder, 3, L["GoToChatPlayground"],
                HasPlaygroundPermission && (context.Item.ApplicationName == ApplicationName || !context.Item.IsSystem),
                () => GoToChatPlaygroundAsync(context.Item));
            AddEntityAction(actionsBuilder, 4, L["ManageDataSources"], HasDataSourcesPermission,
                () => ManageDataSourcesAsync(context.Item));
            AddEntityAction(actionsBuilder, 5, L["ManagePermissions"], HasManagePermissionsPermission,
                () => OpenManagePermissionsModalAsync(context.Item));
            // Only Delete passes a message factory, so the text is built from the item when the
            // action needs it.
            AddEntityAction(actionsBuilder, 6, L["Delete"], HasDeletePermission,
                () => DeleteEntityAsync(context.Item),
                () => GetDeleteConfirmationMessage(context.Item));
        }));
        builder.CloseComponent();
    };

    private void AddEntityAction(RenderTreeBuilder builder, int sequence, string text, bool visible, Func<Task> clicked, Func<string>? confirmationMessage = null)
    {
        // A region per action gives each its own sequence space, so the inner numbers 0–4 repeat
        // safely across calls while the outer 0–6 keeps diffing stable.
        builder.OpenRegion(sequence);
        builder.OpenComponent<EntityAction<WorkspaceDto>>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Visible", visible);
        builder.AddComponentParameter(3, "Clicked", EventCallback.Factory.Create(this, clicked));
        // Without a factory the parameter is not set, leaving the component's default.
        if (confirmationMessage is not null)
        {
            builder.AddComponentParameter(4, "ConfirmationMessage", confirmationMessage);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
