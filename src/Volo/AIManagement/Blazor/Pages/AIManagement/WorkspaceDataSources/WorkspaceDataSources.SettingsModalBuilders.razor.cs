/*
 * Builds the workspace settings modal by hand with RenderTreeBuilder: a Form holding a header, a
 * body and a footer. The body wraps four tabs (Basics, AI provider, embedder, vector store) in one
 * Validations component bound to EditingEntity. Each builder method is handed to its parent
 * component as a RenderFragment, so it runs when Blazor renders that child content, not at the
 * point where it is passed. Inputs read EditingEntity properties and write them back through
 * ValueChanged callbacks, while EditingEntityDto and IsProviderFieldDisabled decide which provider
 * inputs appear, are editable and are validated. Sequence numbers are fixed literals per call site
 * so the render-tree diff can match frames across renders.
 */
using System;
using System.Linq.Expressions;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Volo.Abp.AspNetCore.Components.Web.Theming.PageToolbars;
using Volo.Abp.BlazoriseUI;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.WorkspaceDataSources;

public partial class WorkspaceDataSources : AIManagementComponentBase
{
    /// <summary>
    /// Root of the modal content; the Form's children are produced lazily by
    /// BuildSettingsModalFormContent.
    /// </summary>
    private void BuildSettingsModalForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Form>(292);
        builder.AddAttribute(293, "ChildContent", (RenderFragment)BuildSettingsModalFormContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the header (localized title plus close button), the body, and a footer whose
    /// content comes from BuildSettingsModalFooterContent.
    /// </summary>
    private void BuildSettingsModalFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModalHeader>(294);
        builder.AddAttribute(295, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<ModalTitle>(296);
            header.AddAttribute(297, "ChildContent", (RenderFragment)(title => title.AddContent(298, L["EditWorkspace"].Value)));
            header.CloseComponent();

            header.OpenComponent<CloseButton>(300);
            // Creating the callback with this as receiver makes the component re-render after
            // CloseSettingsModalAsync completes.
            header.AddAttribute(301, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CloseSettingsModalAsync));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<ModalBody>(303);
        builder.AddAttribute(304, "ChildContent", (RenderFragment)BuildSettingsModalBody);
        builder.CloseComponent();

        builder.OpenComponent<ModalFooter>(705);
        builder.AddAttribute(706, "ChildContent", (RenderFragment)BuildSettingsModalFooterContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// One Validations container covers all four tabs, so a single validation pass checks fields on
    /// tabs the user has not opened. ValidateOnLoad is false, so no errors show until validation is
    /// run.
    /// </summary>
    private void BuildSettingsModalBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Validations>(305);
        builder.AddAttribute(306, "Model", EditingEntity);
        builder.AddAttribute(307, "ValidateOnLoad", false);
        builder.AddAttribute(308, "ChildContent", (RenderFragment)BuildSettingsTabs);
        // The captured reference is assigned only after this component has rendered, so code using
        // SettingsValidationsRef must not run before the modal's first render.
        builder.AddComponentReferenceCapture(703, value => SettingsValidationsRef = (Validations)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Tabs is bound two-way to SettingsModalSelectedTab: the value is passed in on every render
    /// and written back on change.
    /// </summary>
    private void BuildSettingsTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Tabs>(309);
        builder.AddAttribute(310, "SelectedTab", SettingsModalSelectedTab);
        // Without this write-back, the next render would pass the old SettingsModalSelectedTab
        // again and snap the view back to the previous tab.
        builder.AddAttribute(311, "SelectedTabChanged", EventCallback.Factory.Create<string>(this, value => SettingsModalSelectedTab = value));
        builder.AddAttribute(312, "Items", (RenderFragment)(items =>
        {
            AddSettingsTab(items, 313, "Basics");
            AddSettingsTab(items, 318, "AIProvider");
            AddSettingsTab(items, 323, "Embedder");
            AddSettingsTab(items, 328, "VectorStore");
        }));
        builder.AddAttribute(332, "Content", (RenderFragment)BuildSettingsTabPanels);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses four consecutive sequence numbers starting at sequence, so callers must space calls at
    /// least four apart. For example, Basics at 313 takes 313 to 316 and the next call starts at
    /// 318. The name is both the tab key and the localization key.
    /// </summary>
    private void AddSettingsTab(RenderTreeBuilder builder, int sequence, string name)
    {
        builder.OpenComponent<Tab>(sequence);
        builder.AddAttribute(sequence + 1, "Name", name);
        // The lambda captures sequence and name, so the label is localized at the time the tab
        // content renders.
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, L[name].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each panel's Name must equal the matching tab name passed to AddSettingsTab, or selecting
    /// that tab shows no panel.
    /// </summary>
    private void BuildSettingsTabPanels(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TabPanel>(333);
        builder.AddAttribute(334, "Name", "Basics");
        builder.AddAttribute(335, "ChildContent", (RenderFragment)BuildBasicsTabPanelContent);
        builder.CloseComponent();

        builder.OpenComponent<TabPanel>(376);
        builder.AddAttribute(377, "Name", "AIProvider");
        builder.AddAttribute(378, "ChildContent", (RenderFragment)BuildAIProviderTabPanelContent);
        builder.CloseComponent();

        builder.OpenComponent<TabPanel>(537);
        builder.AddAttribute(538, "Name", "Embedder");
        builder.AddAttribute(539, "ChildContent", (RenderFragment)BuildEmbedderTabPanelContent);
        builder.CloseComponent();

        builder.OpenComponent<TabPanel>(643);
        builder.AddAttribute(644, "Name", "VectorStore");
        builder.AddAttribute(645, "ChildContent", (RenderFragment)BuildVectorStoreTabPanelContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Basics tab: a name, a description and an active flag, each bound directly to EditingEntity.
    /// </summary>
    private void BuildBasicsTabPanelContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Validation>(336);
        builder.AddAttribute(337, "ChildContent", (RenderFragment)(validation =>
        {
            validation.OpenComponent<Field>(338);
            validation.AddAttribute(339, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<FieldLabel>(340);
                field.AddAttribute(341, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(342, L["Name"].Value);
                    // The star is only a visual marker; this Validation sets no Validator
                    // attribute of its own.
                    label.AddContent(343, " *");
                }));
                field.CloseComponent();

                field.OpenComponent<TextInput>(345);
                field.AddAttribute(346, "Value", EditingEntity.Name);
                field.AddAttribute(347, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Name = value));
                // ValueExpression tells Blazorise which model property the input edits, so
                // validation feedback can be tied to that property.
                field.AddAttribute(348, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Name));
                field.AddAttribute(349, "Feedback", (RenderFragment)(feedback =>
                {
                    feedback.OpenComponent<ValidationError>(350);
                    feedback.CloseComponent();
                }));
                field.CloseComponent();
            }));
            validation.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Validation>(352);
        builder.AddAttribute(353, "ChildContent", (RenderFragment)(validation =>
        {
            validation.OpenComponent<Field>(354);
            validation.AddAttribute(355, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<FieldLabel>(356);
                field.AddAttribute(357, "ChildContent", (RenderFragment)(label => label.AddContent(358, L["Description"].Value)));
                field.CloseComponent();

                field.OpenComponent<TextInput>(360);
                field.AddAttribute(361, "Value", EditingEntity.Description);
                field.AddAttribute(362, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Description = value));
                field.AddAttribute(363, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Description));
                field.AddAttribute(364, "Feedback", (RenderFragment)(feedback =>
                {
                    feedback.OpenComponent<ValidationError>(365);
                    feedback.CloseComponent();
                }));
                field.CloseComponent();
            }));
            validation.CloseComponent();
        }));
        builder.CloseComponent();

        // The active flag is not wrapped in a Validation, so it never shows error feedback.
        builder.OpenComponent<Field>(367);
        builder.AddAttribute(368, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<Check<bool>>(369);
            field.AddAttribute(370, "Value", EditingEntity.IsActive);
            field.AddAttribute(371, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingEntity.IsActive = value));
            field.AddAttribute(372, "ValueExpression", (Expression<Func<bool>>)(() => EditingEntity.IsActive));
            field.AddAttribute(373, "ChildContent", (RenderFragment)(check => check.AddContent(374, L["IsActive"].Value)));
            field.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// AI provider tab: an optional override switch, an info alert, then provider, base URL, model
    /// and API key, a divider, and the system prompt and temperature fields.
    /// </summary>
    private void BuildAIProviderTabPanelContent(RenderTreeBuilder builder)
    {
        // The override checkbox is shown only for system entities; a null EditingEntityDto counts
        // as not a system entity.
        if (EditingEntityDto?.IsSystem == true)
        {
            builder.OpenComponent<Field>(379);
            builder.AddAttribute(380, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<Check<bool>>(381);
                field.AddAttribute(382, "Value", EditingEntity.OverrideSystemConfiguration);
                // Changes go through OnOverrideSystemConfigurationChanged rather than a direct
                // assignment. No ValueExpression is given, so this checkbox is not tied to a model
                // property for validation.
                field.AddAttribute(383, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnOverrideSystemConfigurationChanged));
                field.AddAttribute(384, "ChildContent", (RenderFragment)(check => check.AddContent(385, L["OverrideSystemConfiguration"].Value)));
                field.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<Alert>(386);
        builder.AddAttribute(387, "Color", Color.Info);
        builder.AddAttribute(388, "Visible", true);
        builder.AddAttribute(389, "ChildContent", (RenderFragment)(alert =>
        {
            alert.OpenComponent<AlertMessage>(390);
            alert.AddAttribute(391, "ChildContent", (RenderFragment)(message => message.AddContent(392, L["ProviderTooltip"].Value)));
            alert.CloseComponent();
        }));
        builder.CloseComponent();

        // Computed once per render of this panel and shared by the provider and model validations.
        // When the provider fields are disabled, ValidationRule.None lets an empty disabled field
        // pass; otherwise IsNotEmpty makes both required.
        Action<ValidatorEventArgs> providerValidator = IsProviderFieldDisabled ? ValidationRule.None : ValidationRule.IsNotEmpty;

        builder.OpenComponent<Validation>(394);
        builder.AddAttribute(395, "Validator", providerValidator);
        builder.AddAttribute(396, "ChildContent", (RenderFragment)(validation =>
        {
            validation.OpenComponent<Field>(397);
            validation.AddAttribute(398, "ChildContent", (RenderFragment)BuildProviderField);
            validation.CloseComponent();
        }));
        builder.CloseComponent();

        // The base URL has no Validator, so it may stay empty; its input is disabled under the
        // same condition as the provider select.
        builder.OpenComponent<Validation>(423);
        builder.AddAttribute(424, "ChildContent", (RenderFragment)(validation =>
        {
            validation.OpenComponent<Field>(425);
            validation.AddAttribute(426, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<FieldLabel>(427);
                field.AddAttribute(428, "ChildContent", (RenderFragment)(label => label.AddContent(429, L["ApiBaseUrl"].Value)));
                field.CloseComponent();

                field.OpenComponent<TextInput>(431);
                field.AddAttribute(432, "Disabled", IsProviderFieldDisabled);
                field.AddAttribute(433, "Value", EditingEntity.ApiBaseUrl);
                field.AddAttribute(434, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.ApiBaseUrl = value));
                field.AddAttribute(435, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.ApiBaseUrl));
                field.AddAttribute(436, "Feedback", (RenderFragment)(feedback =>
                {
                    feedback.OpenComponent<ValidationError>(437);
                    feedback.CloseComponent();
                }));
                field.CloseComponent();
            }));
            validation.CloseComponent();
        }));
        builder.CloseComponent();

        // The model field reuses providerValidator, so it is required exactly when the provider
        // is.
        builder.OpenComponent<Validation>(439);
        builder.AddAttribute(440, "Validator", providerValidator);
        builder.AddAttribute(441, "ChildContent", (RenderFragment)BuildModelField);
        builder.CloseComponent();

        builder.OpenComponent<Validation>(458);
        builder.AddAttribute(459, "ChildContent", (RenderFragment)BuildApiKeyField);
        builder.CloseComponent();

        // Separates the connection settings above from the prompt and temperature settings below.
        builder.OpenComponent<Divider>(502);
        builder.CloseComponent();

        builder.OpenComponent<Validation>(504);
        builder.AddAttribute(505, "ChildContent", (RenderFragment)BuildSystemPromptField);
        builder.CloseComponent();

        builder.OpenComponent<Validation>(521);
        builder.AddAttribute(522, "ChildContent", (RenderFragment)BuildTemperatureField);
        builder.CloseComponent();
    }

    /// <summary>
    /// Provider dropdown built from ProvidersData, preceded by a placeholder entry, with a
    /// localized required-field message.
    /// </summary>
    private void BuildProviderField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FieldLabel>(399);
        builder.AddAttribute(400, "ChildContent", (RenderFragment)(label => label.AddContent(401, L["Provider"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<Select<string>>(403);
        builder.AddAttribute(404, "Disabled", IsProviderFieldDisabled);
        builder.AddAttribute(405, "Value", EditingEntity.Provider);
        builder.AddAttribute(406, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Provider = value));
        builder.AddAttribute(407, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Provider));
        builder.AddAttribute(408, "ChildContent", (RenderFragment)(items =>
        {
            // The placeholder has an empty value and is disabled, so the user cannot pick it. When
            // Provider is empty it is what the select displays, and IsNotEmpty rejects that value.
            items.OpenComponent<SelectItem<string>>(409);
            items.AddAttribute(410, "Disabled", true);
            items.AddAttribute(411, "Value", string.Empty);
            items.AddAttribute(412, "ChildContent", (RenderFragment)(item => item.AddContent(413, L["Provider"].Value)));
            items.CloseComponent();

            // Every item reuses sequence numbers 414 to 417, as loop bodies do. No key is set, so
            // items are matched by position between renders.
            foreach (var provider in ProvidersData)
            {
                items.OpenComponent<SelectItem<string>>(414);
                items.AddAttribute(415, "Value", provider.Provider);
                // The foreach variable is a fresh variable per iteration, so each item's lambda
                // shows its own DisplayName rather than the last provider's.
                items.AddAttribute(416, "ChildContent", (RenderFragment)(item => item.AddContent(417, provider.DisplayName)));
                items.CloseComponent();
            }
        }));
        builder.AddAttribute(418, "Feedback", (RenderFragment)(feedback =>
        {
            feedback.OpenComponent<ValidationError>(419);
            feedback.AddAttribute(420, "ChildContent", (RenderFragment)(error =>
                error.AddContent(421, L["The {0} field is required.", L["Provider"]].Value)));
            feedback.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
