/*
 * Builds the workspace editing form for the Chat page as four tab panels (basics, AI provider,
 * embedder, vector store) by writing Blazorise components straight into a RenderTreeBuilder.
 * BuildWorkspaceTabs emits the panels and hands each one a builder method as its content, and the
 * provider tab passes parts of its own content on to further builder methods. Every input reads
 * from and writes back to the shared EditingEntity through Value, ValueChanged and
 * ValueExpression, so edits land on that object as the user types. IsProviderFieldDisabled and
 * EditingEntityDto.IsSystem decide which provider fields are editable and which are validated.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

[Authorize("AIManagement.Workspaces.Playground")]
public partial class Chat : AIManagementComponentBase
{
    /// <summary>
    /// Emits the four TabPanel components in a fixed order. Each panel's Name is the key the
    /// enclosing tabs control uses to select it. The panel body is passed as a RenderFragment over
    /// a Build*Tab method, so that method runs when the panel renders its child content, not during
    /// this call.
    /// </summary>
    private void BuildWorkspaceTabs(RenderTreeBuilder builder)
    {
        // Within one builder, sequence numbers must stay fixed for each call site and must
        // increase. The renderer's diff matches frames between renders by these numbers, so
        // changing or reusing them can rebuild components or bind parameters to the wrong frame.
        builder.OpenComponent<TabPanel>(239);
        builder.AddComponentParameter(240, "Name", "Basics");
        builder.AddAttribute(241, "ChildContent", new RenderFragment(BuildBasicsTab));
        builder.CloseComponent();
        builder.AddMarkupContent(281, "\r\n                                ");
        builder.OpenComponent<TabPanel>(282);
        builder.AddComponentParameter(283, "Name", "AIProvider");
        builder.AddAttribute(284, "ChildContent", new RenderFragment(BuildAIProviderTab));
        builder.CloseComponent();
        builder.AddMarkupContent(442, "\r\n                                ");
        builder.OpenComponent<TabPanel>(443);
        builder.AddComponentParameter(444, "Name", "Embedder");
        builder.AddAttribute(445, "ChildContent", new RenderFragment(BuildEmbedderTab));
        builder.CloseComponent();
        builder.AddMarkupContent(548, "\r\n                                ");
        builder.OpenComponent<TabPanel>(549);
        builder.AddComponentParameter(550, "Name", "VectorStore");
        builder.AddAttribute(551, "ChildContent", new RenderFragment(BuildVectorStoreTab));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the basics tab: required Name, optional Description and an IsActive checkbox. None
    /// of these Validation wrappers is given a Validator. Their ValidationError output therefore
    /// depends on validation set up outside this method, which finds the bound member through
    /// ValueExpression.
    /// </summary>
    private void BuildBasicsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Validation>(242);
        builder.AddAttribute(243, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(244);
            validationBuilder.AddAttribute(245, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(246);
                fieldBuilder.AddAttribute(247, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(248, L["Name"].Value);
                    // The asterisk is separate text added after the localized label. It only marks
                    // the field as required visually and enforces nothing.
                    labelBuilder.AddContent(249, " *");
                }));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(250, "\r\n                                            ");
                fieldBuilder.OpenComponent<TextInput>(251);
                fieldBuilder.AddComponentParameter(252, "Value", EditingEntity.Name);
                // The callback assigns straight to EditingEntity.Name. Because it is created with
                // this component as the receiver, the component re-renders after the assignment,
                // and the Value parameter then carries the new text.
                fieldBuilder.AddComponentParameter(253, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Name = value));
                // The expression identifies EditingEntity.Name as the bound member, which the
                // validation wrapper needs to link errors to this field.
                fieldBuilder.AddComponentParameter(254, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Name));
                fieldBuilder.AddAttribute(255, "Feedback", (RenderFragment)(feedbackBuilder =>
                {
                    feedbackBuilder.OpenComponent<ValidationError>(256);
                    feedbackBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(257, "\r\n                                    ");
        builder.OpenComponent<Validation>(258);
        builder.AddAttribute(259, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(260);
            validationBuilder.AddAttribute(261, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(262);
                // Description shows no asterisk and uses the same binding pattern as Name.
                fieldBuilder.AddAttribute(263, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(264, L["Description"].Value)));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(265, "\r\n                                            ");
                fieldBuilder.OpenComponent<TextInput>(266);
                fieldBuilder.AddComponentParameter(267, "Value", EditingEntity.Description);
                fieldBuilder.AddComponentParameter(268, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Description = value));
                fieldBuilder.AddComponentParameter(269, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Description));
                fieldBuilder.AddAttribute(270, "Feedback", (RenderFragment)(feedbackBuilder =>
                {
                    feedbackBuilder.OpenComponent<ValidationError>(271);
                    feedbackBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(272, "\r\n                                    ");
        // The checkbox sits in a plain Field without a Validation wrapper, so it never shows
        // validation feedback.
        builder.OpenComponent<Field>(273);
        builder.AddAttribute(274, "ChildContent", (RenderFragment)(fieldBuilder =>
        {
            fieldBuilder.OpenComponent<Check<bool>>(275);
            fieldBuilder.AddComponentParameter(276, "Value", EditingEntity.IsActive);
            fieldBuilder.AddComponentParameter(277, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => EditingEntity.IsActive = value));
            fieldBuilder.AddComponentParameter(278, "ValueExpression", (Expression<Func<bool>>)(() => EditingEntity.IsActive));
            fieldBuilder.AddAttribute(279, "ChildContent", (RenderFragment)(checkBuilder => checkBuilder.AddContent(280, L["IsActive"].Value)));
            fieldBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the AI provider tab: an optional override checkbox, an info alert, then the
    /// provider, base URL, model and API key fields, a divider, and the temperature and system
    /// prompt fields. Which fields are locked and checked depends on IsProviderFieldDisabled, read
    /// once per render.
    /// </summary>
    private void BuildAIProviderTab(RenderTreeBuilder builder)
    {
        // The override checkbox appears only for system workspaces. If EditingEntityDto is null,
        // the ?? false check treats the workspace as not system and skips the checkbox.
        if (EditingEntityDto?.IsSystem ?? false)
        {
            builder.OpenComponent<Field>(285);
            builder.AddAttribute(286, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<Check<bool>>(287);
                fieldBuilder.AddComponentParameter(288, "Value", EditingEntity.OverrideSystemConfiguration);
                // The change goes to OnOverrideSystemConfigurationChangedAsync rather than a
                // direct assignment, and no ValueExpression is given. The box still reads
                // EditingEntity.OverrideSystemConfiguration, so it shows the change only if that
                // handler updates the property.
                fieldBuilder.AddComponentParameter(289, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnOverrideSystemConfigurationChangedAsync));
                fieldBuilder.AddAttribute(290, "ChildContent", (RenderFragment)(checkBuilder => checkBuilder.AddContent(291, L["OverrideSystemConfiguration"].Value)));
                fieldBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        // This Alert has Visible fixed to true, so the provider hint always shows on this tab.
        builder.OpenComponent<Alert>(292);
        builder.AddComponentParameter(293, "Color", Color.Info);
        builder.AddComponentParameter(294, "Visible", true);
        builder.AddAttribute(295, "ChildContent", (RenderFragment)(alertBuilder =>
        {
            alertBuilder.OpenComponent<AlertMessage>(296);
            alertBuilder.AddAttribute(297, "ChildContent", (RenderFragment)(messageBuilder => messageBuilder.AddContent(298, L["ProviderTooltip"].Value)));
            alertBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(299, "\r\n                                    ");

        // Chooses the validator once for both Provider and ModelName. If IsProviderFieldDisabled
        // is true, ValidationRule.None lets a locked, empty field pass. If it is false, IsNotEmpty
        // rejects an empty string. For example, an editable Provider left as "" fails and shows
        // the required message.
        Action<ValidatorEventArgs> providerValidator = IsProviderFieldDisabled ? ValidationRule.None : ValidationRule.IsNotEmpty;
        builder.OpenComponent<Validation>(300);
        builder.AddComponentParameter(301, "Validator", providerValidator);
        builder.AddAttribute(302, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(303);
            validationBuilder.AddAttribute(304, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(305);
                fieldBuilder.AddAttribute(306, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(307, L["Provider"].Value)));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(308, "\r\n                                            ");
                fieldBuilder.OpenComponent<Select<string>>(309);
                fieldBuilder.AddComponentParameter(310, "Disabled", IsProviderFieldDisabled);
                fieldBuilder.AddComponentParameter(311, "Value", EditingEntity.Provider);
                fieldBuilder.AddComponentParameter(312, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.Provider = value));
                fieldBuilder.AddComponentParameter(313, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.Provider));
                fieldBuilder.AddAttribute(314, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    // The first option is a disabled placeholder whose value is string.Empty. A
                    // Provider of "" displays this label but cannot be picked, and IsNotEmpty
                    // rejects it.
                    selectBuilder.OpenComponent<SelectItem<string>>(315);
                    selectBuilder.AddComponentParameter(316, "Disabled", true);
                    selectBuilder.AddComponentParameter(317, "Value", string.Empty);
                    selectBuilder.AddAttribute(318, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(319, L["Provider"].Value)));
                    selectBuilder.CloseComponent();
                    // Adds one option per ProvidersData entry, using Provider as the value and
                    // DisplayName as the label. If ProvidersData is empty, only the placeholder
                    // remains. Each iteration captures its own provider variable, so each label
                    // lambda shows its own entry.
                    foreach (var provider in ProvidersData)
                    {
                        // Options in the loop reuse sequence numbers 320 to 323 and have no keys,
                        // so the diff matches them by position. Reordering ProvidersData between
                        // renders updates the existing options in place rather than moving them.
                        selectBuilder.OpenComponent<SelectItem<string>>(320);
                        selectBuilder.AddComponentParameter(321, "Value", provider.Provider);
                        selectBuilder.AddAttribute(322, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(323, provider.DisplayName)));
                        selectBuilder.CloseComponent();
                    }
                }));
                fieldBuilder.AddAttribute(324, "Feedback", (RenderFragment)(feedbackBuilder =>
                {
                    feedbackBuilder.OpenComponent<ValidationError>(325);
                    // Passes the localized field name into the localized "required" template, so
                    // both the sentence and the name follow the current culture.
                    feedbackBuilder.AddAttribute(326, "ChildContent", (RenderFragment)(errorBuilder => errorBuilder.AddContent(327, L["The {0} field is required.", L["Provider"]].Value)));
                    feedbackBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(328, "\r\n                                    ");
        builder.OpenComponent<Validation>(329);
        builder.AddAttribute(330, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(331);
            validationBuilder.AddAttribute(332, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(333);
                fieldBuilder.AddAttribute(334, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(335, L["ApiBaseUrl"].Value)));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(336, "\r\n                                            ");
                fieldBuilder.OpenComponent<TextInput>(337);
                // ApiBaseUrl is locked under the same condition as Provider, but its Validation
                // has no Validator. An empty base URL is accepted whether or not the field is
                // editable.
                fieldBuilder.AddComponentParameter(338, "Disabled", IsProviderFieldDisabled);
                fieldBuilder.AddComponentParameter(339, "Value", EditingEntity.ApiBaseUrl);
                fieldBuilder.AddComponentParameter(340, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.ApiBaseUrl = value));
                fieldBuilder.AddComponentParameter(341, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.ApiBaseUrl));
                fieldBuilder.AddAttribute(342, "Feedback", (RenderFragment)(feedbackBuilder =>
                {
                    feedbackBuilder.OpenComponent<ValidationError>(343);
                    feedbackBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(344, "\r\n                                    ");
        builder.OpenComponent<Validation>(345);
        // This reuses providerValidator, so ModelName is required exactly when Provider is.
        builder.AddComponentParameter(346, "Validator", providerValidator);
        builder.AddAttribute(347, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(348);
            validationBuilder.AddAttribute(349, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(350);
                fieldBuilder.AddAttribute(351, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(352, L["ModelName"].Value)));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(353, "\r\n                                            ");
                fieldBuilder.OpenComponent<TextInput>(354);
                fieldBuilder.AddComponentParameter(355, "Disabled", IsProviderFieldDisabled);
                fieldBuilder.AddComponentParameter(356, "Value", EditingEntity.ModelName);
                fieldBuilder.AddComponentParameter(357, "ValueChanged", EventCallback.Factory.Create<string>(this, value => EditingEntity.ModelName = value));
                fieldBuilder.AddComponentParameter(358, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.ModelName));
                fieldBuilder.AddAttribute(359, "Feedback", (RenderFragment)(feedbackBuilder =>
                {
                    feedbackBuilder.OpenComponent<ValidationError>(360);
                    feedbackBuilder.AddAttribute(361, "ChildContent", (RenderFragment)(errorBuilder => errorBuilder.AddContent(362, L["The {0} field is required.", L["ModelName"]].Value)));
                    feedbackBuilder.CloseComponent();
                }));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(363, "\r\n                                    ");
        builder.OpenComponent<Validation>(364);
        builder.AddAttribute(365, "ChildContent", (RenderFragment)(validationBuilder =>
        {
            validationBuilder.OpenComponent<Field>(366);
            validationBuilder.AddAttribute(367, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<FieldLabel>(368);
                fieldBuilder.AddAttribute(369, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(370, L["ApiKey"].Value)));
                fieldBuilder.CloseComponent();
                fieldBuilder.AddMarkupContent(371, "\r\n                                            ");
                // The API key input and its buttons are built as an Addons group by
                // BuildApiKeyAddons. Its Validation has no Validator and no ValidationError, so
                // the key is never flagged here.
                fieldBuilder.OpenComponent<Addons>(372);
                fieldBuilder.AddAttribute(373, "ChildContent", new RenderFragment(BuildApiKeyAddons));
                fieldBuilder.CloseComponent();
            }));
            validationBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(407, "\r\n                                    ");
        // The divider separates the connection fields above from the temperature and system prompt
        // fields below.
        builder.OpenComponent<Divider>(408);
        builder.CloseComponent();
        builder.AddMarkupContent(409, "\r\n                                    ");
        builder.OpenComponent<Validation>(410);
        // The temperature and system prompt contents come from BuildTemperatureField and
        // BuildSystemPromptField. Each runs inside its own Validation wrapper.
        builder.AddAttribute(411, "ChildContent", new RenderFragment(BuildTemperatureField));
        builder.CloseComponent();
        builder.AddMarkupContent(426, "\r\n                                    ");
        builder.OpenComponent<Validation>(427);
        builder.AddAttribute(428, "ChildContent", new RenderFragment(BuildSystemPromptField));
        builder.CloseComponent();
    }

    /// <summary>
    /// Assembles the API key input group in order: a start addon, an optional end addon when a key
    /// already exists, then a final end addon. For example, an ApiKey of null or "" gives two
    /// addons, and "abc" gives three, with the existing-key addon first.
    /// </summary>
    private void BuildApiKeyAddons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Addon>(374);
        builder.AddComponentParameter(375, "AddonType", AddonType.Start);
        builder.AddAttribute(376, "ChildContent", new RenderFragment(BuildApiKeyStartAddon));
        builder.CloseComponent();
        // IsNullOrEmpty treats null and "" the same, so a key of only spaces still counts as
        // existing and shows the extra addon.
        if (!string.IsNullOrEmpty(EditingEntity.ApiKey))
        {
            builder.OpenComponent<Addon>(385);
            builder.AddComponentParameter(386, "AddonType", AddonType.End);
            builder.AddAttribute(387, "ChildContent", new RenderFragment(BuildExistingApiKeyAddon));
            builder.CloseComponent();
        }
        // This end addon is added regardless of the key, so it always comes last in the group.
        builder.OpenComponent<Addon>(396);
        builder.AddComponentParameter(397, "AddonType", AddonType.End);
        builder.AddAttribute(398, "ChildContent", new RenderFragment(BuildApiKeyEndAddon));
        builder.CloseComponent();
    }
}
