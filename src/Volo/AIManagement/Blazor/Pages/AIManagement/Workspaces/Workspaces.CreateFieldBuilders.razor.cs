/*
 * Builds part of the workspace create form by calling RenderTreeBuilder directly: a temperature
 * input, a system prompt box and an embedder section with its provider and model fields. Each
 * field nests the same way: a Field holds a FieldLabel and an input, and the input's content comes
 * from another small builder method passed as a RenderFragment. Inputs read their value from
 * NewEntity and write edits back through setter methods wired as ValueChanged callbacks. The
 * integer passed to each builder call is the frame sequence number that Blazor's diff uses to
 * match frames between renders, so each call site keeps its own fixed number.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.AspNetCore.Components.Web.Theming.Routing;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.Localization;
using Volo.Abp.Mapperly;
using Volo.Abp.ObjectMapping;
using Volo.AIManagement.Workspaces;
using Volo.AIManagement.Localization;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Renders the label, then a nullable float input. With Decimals 2 and Step 0.1, a shown value
    /// of 0.70 steps to 0.80. A null Temperature shows an empty box rather than zero.
    /// </summary>
    private void BuildTemperatureFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(345);
        builder.AddAttribute(346, "ChildContent", new RenderFragment(BuildTemperatureLabel));
        builder.CloseComponent();
        // Whitespace-only markup between the label and the input keeps the spacing the rendered
        // HTML would otherwise have.
        builder.AddMarkupContent(348, "\r\n                                        ");
        builder.OpenComponent<NumericInput<float?>>(349);
        builder.AddComponentParameter(350, "Decimals", 2);
        builder.AddComponentParameter(351, "Step", 0.1m);
        builder.AddComponentParameter(352, "Value", NewEntity.Temperature);
        builder.AddComponentParameter(353, "ValueChanged", EventCallback.Factory.Create<float?>(this, SetTemperature));
        // ValueExpression names NewEntity.Temperature so the surrounding validation can tell which
        // property this input edits. It must point at the same property the setter writes.
        builder.AddComponentParameter(354, "ValueExpression", (Expression<Func<float?>>)(() => NewEntity.Temperature));
        // Feedback is passed as a RenderFragment so validation messages render inside the input's
        // own markup.
        builder.AddAttribute(355, "Feedback", TemperatureFeedback);
        builder.CloseComponent();
    }

    private void BuildTemperatureLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(347, L["Temperature"]);
    }

    /// <summary>
    /// Called through an EventCallback created with this component as receiver, so each edit writes
    /// straight into NewEntity and the page re-renders.
    /// </summary>
    private void SetTemperature(float? value)
    {
        NewEntity.Temperature = value;
    }

    /// <summary>
    /// Wraps the system prompt content in a Field so label, memo and feedback are grouped together.
    /// </summary>
    private void BuildSystemPromptField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(361);
        builder.AddAttribute(362, "ChildContent", new RenderFragment(BuildSystemPromptFieldContent));
        builder.CloseComponent();
    }

    private void BuildSystemPromptFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(363);
        builder.AddAttribute(364, "ChildContent", new RenderFragment(BuildSystemPromptLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(366, "\r\n                                        ");
        // A multi-line memo, five rows tall, bound two-way to NewEntity.SystemPrompt in the same
        // way as the temperature input.
        builder.OpenComponent<MemoInput>(367);
        builder.AddComponentParameter(368, "Rows", 5);
        builder.AddComponentParameter(369, "Value", NewEntity.SystemPrompt);
        builder.AddComponentParameter(370, "ValueChanged", EventCallback.Factory.Create<string>(this, SetSystemPrompt));
        builder.AddComponentParameter(371, "ValueExpression", (Expression<Func<string>>)(() => NewEntity.SystemPrompt));
        builder.AddAttribute(372, "Feedback", SystemPromptFeedback);
        builder.CloseComponent();
    }

    private void BuildSystemPromptLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(365, L["SystemPrompt"]);
    }

    private void SetSystemPrompt(string value)
    {
        NewEntity.SystemPrompt = value;
    }

    /// <summary>
    /// Lays out the embedder block in a fixed order: an always-visible info alert, then one
    /// Validation wrapper each for provider, embedder model name and model name, and a last wrapper
    /// whose content method renders nothing. Each wrapper receives LH.Localize as its
    /// MessageLocalizer.
    /// </summary>
    private void BuildEmbedderSection(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Alert>(378);
        builder.AddComponentParameter(379, "Color", Color.Info);
        builder.AddComponentParameter(380, "Visible", true);
        builder.AddAttribute(381, "ChildContent", new RenderFragment(BuildEmbedderTooltipAlert));
        builder.CloseComponent();
        // The sequence numbers jump between wrappers because the numbers used inside each child
        // fragment sit in the gaps.
        builder.AddMarkupContent(385, "\r\n                                ");
        builder.OpenComponent<Validation>(386);
        builder.AddComponentParameter(387, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(388, "ChildContent", new RenderFragment(BuildEmbedderProviderField));
        builder.CloseComponent();
        builder.AddMarkupContent(410, "\r\n                                ");
        builder.OpenComponent<Validation>(411);
        builder.AddComponentParameter(412, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(413, "ChildContent", new RenderFragment(BuildEmbedderModelNameField));
        builder.CloseComponent();
        builder.AddMarkupContent(426, "\r\n                                ");
        builder.OpenComponent<Validation>(427);
        builder.AddComponentParameter(428, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(429, "ChildContent", new RenderFragment(BuildModelNameField));
        builder.CloseComponent();
        builder.AddMarkupContent(442, "\r\n                                ");
        builder.OpenComponent<Validation>(443);
        builder.AddComponentParameter(444, "MessageLocalizer", new Func<string, IEnumerable<string>, string>(LH.Localize));
        builder.AddAttribute(445, "ChildContent", new RenderFragment(BuildAdditionalValidationContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// The alert body is built in two levels, AlertMessage then the text, each as its own fragment.
    /// </summary>
    private void BuildEmbedderTooltipAlert(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AlertMessage>(382);
        builder.AddAttribute(383, "ChildContent", new RenderFragment(BuildEmbedderTooltipText));
        builder.CloseComponent();
    }

    private void BuildEmbedderTooltipText(RenderTreeBuilder builder)
    {
        builder.AddContent(384, L["EmbedderTooltip"]);
    }

    private void BuildEmbedderProviderField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(389);
        builder.AddAttribute(390, "ChildContent", new RenderFragment(BuildEmbedderProviderFieldContent));
        builder.CloseComponent();
    }

    private void BuildEmbedderProviderFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(391);
        builder.AddAttribute(392, "ChildContent", new RenderFragment(BuildEmbedderProviderLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(394, "\r\n                                        ");
        // A string-valued Select. Its options come from BuildEmbedderProviderOptions rather than
        // from a parameter list.
        builder.OpenComponent<Select<string>>(395);
        builder.AddComponentParameter(396, "Value", NewEntity.EmbedderProvider);
        builder.AddComponentParameter(397, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEmbedderProvider));
        builder.AddComponentParameter(398, "ValueExpression", (Expression<Func<string>>)(() => NewEntity.EmbedderProvider));
        builder.AddAttribute(399, "ChildContent", new RenderFragment(BuildEmbedderProviderOptions));
        builder.CloseComponent();
    }

    private void BuildEmbedderProviderLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(393, L["EmbedderProvider"]);
    }

    private void SetEmbedderProvider(string value)
    {
        NewEntity.EmbedderProvider = value;
    }

    /// <summary>
    /// Always emits the placeholder first, then one item per entry in EmbedderProvidersData, in
    /// that collection's order. If the collection is empty, only the placeholder appears.
    /// </summary>
    private void BuildEmbedderProviderOptions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectItem<string>>(400);
        // The placeholder's value is an empty string, so picking it writes an empty string into
        // NewEntity.EmbedderProvider, not null.
        builder.AddComponentParameter(401, "Value", string.Empty);
        builder.AddAttribute(402, "ChildContent", new RenderFragment(BuildSelectPlaceholder));
        builder.CloseComponent();
        // Every loop pass reuses sequence numbers 406 to 409. Blazor then matches these items by
        // position, so inserting a provider shifts how the items after it are diffed.
        foreach (var provider in EmbedderProvidersData)
        {
            builder.OpenComponent<SelectItem<string>>(406);
            builder.AddComponentParameter(407, "Value", provider.Provider);
            // The lambda captures the foreach variable, which C# scopes to each pass, so each item
            // shows its own DisplayName.
            builder.AddAttribute(408, "ChildContent", new RenderFragment(itemBuilder => itemBuilder.AddContent(409, provider.DisplayName)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The placeholder is built from three content frames around a localized word. For example, a
    /// lookup that yields "Select" renders as "-- Select --".
    /// </summary>
    private void BuildSelectPlaceholder(RenderTreeBuilder builder)
    {
        builder.AddContent(403, "-- ");
        builder.AddContent(404, L["Select"]);
        builder.AddContent(405, " --");
    }

    private void BuildEmbedderModelNameField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(414);
        builder.AddAttribute(415, "ChildContent", new RenderFragment(BuildEmbedderModelNameFieldContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// Follows the same label, input and feedback pattern as the system prompt field, but with a
    /// single-line TextInput bound to EmbedderModelName.
    /// </summary>
    private void BuildEmbedderModelNameFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(416);
        builder.AddAttribute(417, "ChildContent", new RenderFragment(BuildEmbedderModelNameLabel));
        builder.CloseComponent();
        builder.AddMarkupContent(419, "\r\n                                        ");
        builder.OpenComponent<TextInput>(420);
        builder.AddComponentParameter(421, "Value", NewEntity.EmbedderModelName);
        builder.AddComponentParameter(422, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEmbedderModelName));
        builder.AddComponentParameter(423, "ValueExpression", (Expression<Func<string>>)(() => NewEntity.EmbedderModelName));
        builder.AddAttribute(424, "Feedback", EmbedderModelNameFeedback);
        builder.CloseComponent();
    }

    private void BuildEmbedderModelNameLabel(RenderTreeBuilder builder)
    {
        builder.AddContent(418, L["EmbedderModelName"]);
    }

    private void SetEmbedderModelName(string value)
    {
        NewEntity.EmbedderModelName = value;
    }

    private void BuildModelNameField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Field>(430);
        builder.AddAttribute(431, "ChildContent", new RenderFragment(BuildModelNameFieldContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds label and input inline with lambdas instead of named helper methods. The binding
    /// still targets NewEntity.ModelName through both ValueChanged and ValueExpression.
    /// </summary>
    private void BuildModelNameFieldContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(432);
        builder.AddAttribute(433, "ChildContent", (RenderFragment)(label => label.AddContent(434, L["ModelName"])));
        builder.CloseComponent();
        builder.OpenComponent<TextInput>(435);
        builder.AddComponentParameter(436, "Value", NewEntity.ModelName);
        // The lambda assigns the incoming value straight to NewEntity.ModelName, doing the work a
        // separate setter method does for the other fields.
        builder.AddComponentParameter(437, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewEntity.ModelName = value));
        builder.AddComponentParameter(438, "ValueExpression", (Expression<Func<string>>)(() => NewEntity.ModelName));
        builder.CloseComponent();
    }

    // The embedder block has no checks beyond its fields.
    private void BuildAdditionalValidationContent(RenderTreeBuilder builder)
    {
    }

    /// <summary>
    /// Turns BuildTemperatureFeedback into a RenderFragment that is handed to the temperature
    /// input's Feedback parameter.
    /// </summary>
    private RenderFragment TemperatureFeedback => BuildTemperatureFeedback;

    /// <summary>
    /// Supplies BuildSystemPromptFeedback as a fragment for the system prompt memo's Feedback
    /// parameter.
    /// </summary>
    private RenderFragment SystemPromptFeedback => BuildSystemPromptFeedback;

    /// <summary>
    /// Supplies BuildEmbedderModelNameFeedback as a fragment for the embedder model name input's
    /// Feedback parameter.
    /// </summary>
    private RenderFragment EmbedderModelNameFeedback => BuildEmbedderModelNameFeedback;
}
