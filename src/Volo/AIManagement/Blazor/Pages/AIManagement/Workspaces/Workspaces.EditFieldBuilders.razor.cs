/*
 * Builds the edit form's fields for the workspace CRUD page by hand-writing render-tree frames
 * instead of using Razor markup. These fields are temperature, system prompt, and an embedder
 * section with a provider drop-down, an embedder model name and a model name. Each field follows
 * one path: a Field or Validation wrapper opens a content builder, which emits a label fragment
 * and an input. The input's Value is read from EditingEntity, and its ValueChanged callback writes
 * the edited value back to the same property. All builders share EditingEntity and read its
 * properties while rendering, so it must be set before the form renders. The fixed sequence
 * numbers let the renderer match frames between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Localization;
using Volo.Abp.PermissionManagement.Blazor.Components;
using Volo.AIManagement.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Emits the temperature label and numeric input. The caller supplies the surrounding Field or
    /// Validation.
    /// </summary>
    private void BuildEditTemperatureFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(795);
        builder.AddAttribute(796, "ChildContent", new RenderFragment(BuildEditTemperatureLabel));
        builder.CloseComponent();
        // Whitespace markup only mirrors the layout of the form's markup. It has its own sequence
        // number so the later frames keep stable positions.
        builder.AddMarkupContent(798, "\r\n                                        ");
        builder.OpenComponent<NumericInput<float?>>(799);
        // Decimals limits the shown value to two fractional digits. With Step 0.1, pressing the up
        // arrow from 0.7 gives 0.8.
        builder.AddComponentParameter(800, "Decimals", 2);
        builder.AddComponentParameter(801, "Step", 0.1M);
        builder.AddComponentParameter(802, "Value", EditingEntity.Temperature);
        // The callback is created with this as the receiver, so after SetEditTemperature runs the page
        // re-renders and Value picks up the new number. Clearing the input passes null, which is
        // stored as is.
        builder.AddComponentParameter(803, "ValueChanged", EventCallback.Factory.Create<float?>(this, SetEditTemperature));
        // The surrounding Validation and the Feedback content use ValueExpression to find which
        // property they validate. It must name the same member that Value reads and SetEditTemperature
        // writes, or validation messages attach to the wrong field.
        builder.AddComponentParameter(804, "ValueExpression", (Expression<Func<float?>>)(() => EditingEntity.Temperature));
        // The Feedback slot is where the ValidationError from BuildTemperatureFeedback appears
        // under the input.
        builder.AddAttribute(805, "Feedback", new RenderFragment(BuildTemperatureFeedback));
        builder.CloseComponent();
    }

    private void BuildEditTemperatureLabel(RenderTreeBuilder builder)
    {
        // The label text comes from L with the key "Temperature". The sequence number 797 belongs
        // to this child fragment, not to the parent component.
        builder.AddContent(797, L["Temperature"]);
    }

    /// <summary>
    /// Called through the ValueChanged callback, not directly. Because the callback's receiver is
    /// the page, the page re-renders after this runs.
    /// </summary>
    private void SetEditTemperature(float? value)
    {
        EditingEntity.Temperature = value;
    }

    /// <summary>
    /// Wraps the system prompt in a Field so the label and memo input are grouped. It has no
    /// Validation of its own in this method.
    /// </summary>
    private void BuildEditSystemPromptField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(811);
        builder.AddAttribute(812, "ChildContent", new RenderFragment(BuildEditSystemPromptFieldContent));
        builder.CloseComponent();
    }

    private void BuildEditSystemPromptFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(813);
        builder.AddAttribute(814, "ChildContent", new RenderFragment(BuildEditSystemPromptLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(816, "\r\n                                        ");
        builder.OpenComponent<MemoInput>(817);
        // Rows sets the visible height of the text area to five lines. Text longer than that still
        // fits, since nothing here limits its length.
        builder.AddComponentParameter(818, "Rows", 5);
        builder.AddComponentParameter(819, "Value", EditingEntity.SystemPrompt);
        builder.AddComponentParameter(820, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEditSystemPrompt));
        builder.AddComponentParameter(821, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.SystemPrompt));
        builder.AddAttribute(822, "Feedback", new RenderFragment(BuildSystemPromptFeedback));
        builder.CloseComponent();
    }

    private void BuildEditSystemPromptLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(815, L["SystemPrompt"]);
    }

    private void SetEditSystemPrompt(string value)
    {
        // Whatever the memo input passes in, including an empty string, is stored without trimming
        // or checks.
        EditingEntity.SystemPrompt = value;
    }

    /// <summary>
    /// Renders the embedder section. An info alert comes first, followed by four Validation blocks
    /// in this order: provider, embedder model name, model name, and an empty one.
    /// </summary>
    private void BuildEditEmbedderSection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Alert>(828);
        builder.AddComponentParameter(829, "Color", Color.Info);
        // Visible is fixed to true, so the alert shows whenever this section is rendered.
        builder.AddComponentParameter(830, "Visible", true);
        builder.AddAttribute(831, "ChildContent", new RenderFragment(BuildEmbedderAlertContent));
        builder.CloseComponent();
        builder.AddMarkupContent(835, "\r\n                                ");
        builder.OpenComponent<Validation>(836);
        // Each embedder field gets its own Validation, so one field's error doesn't mark the
        // others invalid. The delegate passes the message and its arguments to
        // LH.Localize.
        builder.AddComponentParameter(837, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(838, "ChildContent", new RenderFragment(BuildEmbedderProviderValidation));
        builder.CloseComponent();
        builder.AddMarkupContent(860, "\r\n                                ");
        builder.OpenComponent<Validation>(861);
        builder.AddComponentParameter(862, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(863, "ChildContent", new RenderFragment(BuildEmbedderModelNameValidation));
        builder.CloseComponent();
        builder.AddMarkupContent(876, "\r\n                                ");
        builder.OpenComponent<Validation>(877);
        builder.AddComponentParameter(878, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(879, "ChildContent", new RenderFragment(BuildModelNameValidation));
        builder.CloseComponent();
        builder.AddMarkupContent(892, "\r\n                                ");
        builder.OpenComponent<Validation>(893);
        builder.AddComponentParameter(894, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(895, "ChildContent", new RenderFragment(BuildEditAdditionalValidationContent));
        builder.CloseComponent();
    }

    private void BuildEmbedderAlertContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AlertMessage>(832);
        builder.AddAttribute(833, "ChildContent", new RenderFragment(BuildEmbedderAlertMessage));
        builder.CloseComponent();
    }

    private void BuildEmbedderAlertMessage(RenderTreeBuilder builder)
    {
        builder.AddContent(834, L["EmbedderTooltip"]);
    }

    private void BuildEmbedderProviderValidation(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(839);
        builder.AddAttribute(840, "ChildContent", new RenderFragment(BuildEditEmbedderProviderFieldContent));
        builder.CloseComponent();
    }

    private void BuildEditEmbedderProviderFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(841);
        builder.AddAttribute(842, "ChildContent", new RenderFragment(BuildEditEmbedderProviderLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(844, "\r\n                                        ");
        builder.OpenComponent<Select<string>>(845);
        // The select shows the option whose value equals EditingEntity.EmbedderProvider. Choosing
        // one calls SetEditEmbedderProvider with that option's Provider string.
        builder.AddComponentParameter(846, "Value", EditingEntity.EmbedderProvider);
        builder.AddComponentParameter(847, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEditEmbedderProvider));
        builder.AddComponentParameter(848, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.EmbedderProvider));
        builder.AddAttribute(849, "ChildContent", new RenderFragment(BuildEditEmbedderProviderOptions));
        builder.CloseComponent();
    }

    private void BuildEditEmbedderProviderLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(843, L["EmbedderProvider"]);
    }

    private void SetEditEmbedderProvider(string value)
    {
        EditingEntity.EmbedderProvider = value;
    }

    /// <summary>
    /// Builds the option list with a placeholder first, followed by one option per entry in
    /// EmbedderProvidersData, in that collection's order.
    /// </summary>
    private void BuildEditEmbedderProviderOptions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectItem<string>>(850);
        // The placeholder's value is string.Empty. Picking it after choosing a provider sets
        // EmbedderProvider to "", not null.
        builder.AddComponentParameter(851, "Value", string.Empty);
        builder.AddAttribute(852, "ChildContent", new RenderFragment(BuildEditSelectPlaceholder));
        builder.CloseComponent();
        // Each iteration reuses sequence numbers 856 to 859. The renderer allows repeated sequence
        // numbers inside a loop and diffs the items by their order.
        foreach (var provider in EmbedderProvidersData)
        {
            builder.OpenComponent<SelectItem<string>>(856);
            builder.AddComponentParameter(857, "Value", provider.Provider);
            // The foreach variable is new in each iteration, so each option's lambda shows its own
            // provider's DisplayName rather than the last one's.
            builder.AddAttribute(858, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(859, provider.DisplayName)));
            builder.CloseComponent();
        }
    }

    private void BuildEditSelectPlaceholder(RenderTreeBuilder builder)
    {
        // The three AddContent calls join into one text, "-- " plus the localized Select text plus
        // " --".
        builder.AddContent(853, "-- ");
        builder.AddContent(854, L["Select"]);
        builder.AddContent(855, " --");
    }

    private void BuildEmbedderModelNameValidation(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(864);
        builder.AddAttribute(865, "ChildContent", new RenderFragment(BuildEditEmbedderModelNameFieldContent));
        builder.CloseComponent();
    }

    private void BuildEditEmbedderModelNameFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(866);
        builder.AddAttribute(867, "ChildContent", new RenderFragment(BuildEditEmbedderModelNameLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(869, "\r\n                                        ");
        builder.OpenComponent<TextInput>(870);
        builder.AddComponentParameter(871, "Value", EditingEntity.EmbedderModelName);
        builder.AddComponentParameter(872, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEditEmbedderModelName));
        builder.AddComponentParameter(873, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.EmbedderModelName));
        builder.AddAttribute(874, "Feedback", new RenderFragment(BuildEmbedderModelNameFeedback));
        builder.CloseComponent();
    }

    private void BuildEditEmbedderModelNameLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(868, L["EmbedderModelName"]);
    }

    private void SetEditEmbedderModelName(string value)
    {
        EditingEntity.EmbedderModelName = value;
    }

    /// <summary>
    /// Wraps the model name input in a Field inside its Validation block, the same way as the other
    /// embedder fields.
    /// </summary>
    private void BuildModelNameValidation(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(880);
        builder.AddAttribute(881, "ChildContent", new RenderFragment(BuildEditModelNameFieldContent));
        builder.CloseComponent();
    }

    private void BuildEditModelNameFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(882);
        // The label content is an inline lambda rather than a separate method. Its sequence number
        // 884 is counted within that lambda's own fragment.
        builder.AddAttribute(883, "ChildContent", (RenderFragment)(label => label.AddContent(884, L["ModelName"])));
        builder.CloseComponent();
        builder.OpenComponent<TextInput>(885);
        builder.AddComponentParameter(886, "Value", EditingEntity.ModelName);
        // The setter is an inline lambda. Like the named setters, it writes the typed value
        // straight to EditingEntity.ModelName and re-renders the page.
        builder.AddComponentParameter(887, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.ModelName = value));
        builder.AddComponentParameter(888, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.ModelName));
        builder.CloseComponent();
    }

    // The embedder block has no checks beyond its fields.
    private void BuildEditAdditionalValidationContent(RenderTreeBuilder builder)
    {
    }

    private void BuildTemperatureFeedback(RenderTreeBuilder builder)
    {
        // Sequence 0 is enough because this fragment has its own frame list. The ValidationError
        // shows the message from the nearest enclosing Validation.
        builder.OpenComponent<ValidationError>(0);
        builder.CloseComponent();
    }

    private void BuildSystemPromptFeedback(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ValidationError>(0);
        builder.CloseComponent();
    }

    private void BuildEmbedderModelNameFeedback(RenderTreeBuilder builder)
    {
        // Shows the embedder model name's error inside its TextInput's Feedback slot. The message
        // comes from the Validation opened in BuildEditEmbedderSection.
        builder.OpenComponent<ValidationError>(0);
        builder.CloseComponent();
    }
}
