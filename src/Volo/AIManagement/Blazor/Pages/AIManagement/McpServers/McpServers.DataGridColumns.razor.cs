/*
 * Sets up the CRUD page for MCP server records: it fills the base page's Columns list with an
 * entity-actions column followed by one column per displayed field, and it handles the edit and
 * create modals. The edit-open method and both close overrides clear McpServerDataGrid before
 * doing anything else, so every modal change resets that shared grid reference. The injected
 * services are declared with new, so they hide the same-named members of the base page.
 */
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Volo.Abp.AspNetCore.Components.Messages;
using Volo.Abp.AspNetCore.Components.Notifications;
using Volo.Abp.AspNetCore.Components.Web;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers;

public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
{
	/// <summary>
	/// Because of new, code in this class that reads these names uses these injected instances and
	/// not the base members.
	/// </summary>
	[Inject] private new IServiceProvider ServiceProvider { get; set; } = default!;
	[Inject] private new IAuthorizationService Authorization { get; set; } = default!;
	[Inject] private new IReadOnlyList<IPageToolbarContributor> ToolbarContributors { get; set; } = default!;
	[Inject] private new IStringLocalizerFactory StringLocalizerFactory { get; set; } = default!;
	[Inject] private new IUiMessageService UiMessageService { get; set; } = default!;
	[Inject] private new IUiNotificationService UiNotificationService { get; set; } = default!;
	[Inject] private new Microsoft.Extensions.Options.IOptions<AbpBlazorMessageLocalizerHelperOptions> AbpBlazorMessageLocalizerHelperOptions { get; set; } = default!;

	protected string ModalSelectorCssClass => "modal";
	protected string DataGridCssClass => "ai-management-blazor-datagrid";
	/// <summary>
	/// Stays null after any modal open or close handled in this class.
	/// </summary>
	protected DataGrid<McpServerDto>? McpServerDataGrid { get; set; }

	/// <summary>
	/// Returns All, so every CRUD operation is offered, not a subset.
	/// </summary>
	protected AbpCrudPageOperations GetManageOperations()
	{
		return AbpCrudPageOperations.All;
	}

	protected override async ValueTask SetTableColumnsAsync()
	{
		await SetCommonPropertiesAsync(new McpServerDto());

		// Added before the property columns, so the actions column comes ahead of them in Columns.
		Columns.Add(new DataGridEntityActionsColumn<McpServerDto>(new EntityActionsColumnOptions(ServiceProvider, ToolbarContributors), EntityActionsColumn) { DisplayName = L["Actions"] });

		// Name is the only column marked Filterable; the other columns are only sortable.
		Columns.Add(new PropertyColumn<McpServerDto, string>(x => x.Name)
		{
			Title = L["Name"],
			Sortable = true,
			Filterable = true
		});

		Columns.Add(new PropertyColumn<McpServerDto, string>(x => x.Command)
		{
			Title = L["Command"],
			Sortable = true
		});

		Columns.Add(new PropertyColumn<McpServerDto, string>(x => x.Arguments)
		{
			Title = L["Arguments"],
			Sortable = true
		});

		Columns.Add(new PropertyColumn<McpServerDto, string?>(x => x.WorkingDirectory)
		{
			Title = L["WorkingDirectory"],
			Sortable = true
		});

		// Bound to IsActive but labelled with the IsEnabled localization key.
		Columns.Add(new PropertyColumn<McpServerDto, bool>(x => x.IsActive)
		{
			Title = L["IsEnabled"],
			Sortable = true,
			Width = "100px",
			TextAlignment = TextAlignment.Center
		});

		Columns.Add(new PropertyColumn<McpServerDto, int>(x => x.ToolCount)
		{
			Title = L["ToolCount"],
			Sortable = true,
			Width = "100px",
			TextAlignment = TextAlignment.Center
		});

		Columns.Add(new PropertyColumn<McpServerDto, string?>(x => x.ConnectionError)
		{
			Title = L["ConnectionError"],
			Sortable = true
		});

		// "{0:g}" shows the value with the culture's short date and short time pattern.
		Columns.Add(new PropertyColumn<McpServerDto, DateTime?>(x => x.LastConnectedAt)
		{
			Title = L["LastConnectedAt"],
			Sortable = true,
			DisplayFormat = "{0:g}"
		});
	}

	protected Task OpenEditModalAsync(McpServerDetailDto entity)
	{
		McpServerDataGrid = null;
		// The id is stored apart from the update input, which is built from the detail DTO before
		// the modal is shown.
		EditingEntityId = entity.Id;
		EditingEntity = new McpServerUpdateInput(entity); return EditModal.Show();
	}

	protected override Task CloseCreateModalAsync()
	{
		// Cleared before the base close runs, as in the edit path.
		McpServerDataGrid = null;
		return base.CloseCreateModalAsync();
	}

	protected override Task CloseEditModalAsync()
	{
		McpServerDataGrid = null;
		return base.CloseEditModalAsync();
	}
}
