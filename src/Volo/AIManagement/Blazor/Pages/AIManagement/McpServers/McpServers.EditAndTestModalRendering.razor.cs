/*
 * Builds, through direct RenderTreeBuilder calls, part of a server edit modal (a custom auth
 * header name field and a header value field with copy and show/hide buttons) and the header of a
 * test-connection modal. Each method writes one fragment and hands other methods in as
 * RenderFragment child content, so a parent opens a Blazorise component and a named child method
 * fills it. Text inputs bind to EditingEntity through a ValueChanged callback that sets the
 * property and a ValueExpression lambda naming that same property. The ShowEditApiKeyPassword flag
 * is read both for the input's Role and for the eye icon, so the two stay in step on every render.
 * The Setâ€¦Ref methods cast an incoming object to store the edit modal and its Validations.
 */
#pragma warning disable IL2026 // Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.McpServers;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.McpServers
{
    public partial class McpServers : AbpCrudPageBase<IMcpServerAppService, McpServerDetailDto, McpServerDto, Guid, McpServerGetListInput, McpServerCreateInput, McpServerUpdateInput>
    {
        /// <summary>
        /// Uses the same ToggleEditApiKeyPasswordVisibility handler as
        /// RenderEditApiKeyVisibilityToggleButton, so both buttons act on the one shared flag.
        /// ButtonType.Button renders a plain button rather than a submit button, so clicking it
        /// does not submit an enclosing form.
        /// </summary>
        private void RenderApiKeyVisibilityToggleButton(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals that rise in source order; Blazor's diff
            // uses them to match frames between renders, so each one must stay constant for its
            // call site.
            builder.OpenComponent<Button>(760);
            builder.AddComponentParameter(761, "Color", Color.Secondary);
            builder.AddComponentParameter(762, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditApiKeyPasswordVisibility));
            builder.AddComponentParameter(763, "Type", ButtonType.Button);
            builder.AddAttribute(764, "ChildContent", (RenderFragment)RenderApiKeyVisibilityToggleIcon);
            builder.CloseComponent();
        }

        private void RenderApiKeyVisibilityToggleIcon(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Icon>(765);
            // The icon shows the current state: Eye when the value is visible (flag true) and
            // EyeSlash when it is masked (flag false).
            builder.AddComponentParameter(766, "Name", ShowEditApiKeyPassword ? IconName.Eye : IconName.EyeSlash);
            builder.CloseComponent();
        }

        private void RenderEditCustomAuthHeaderNameField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FieldLabel>(769);
            builder.AddAttribute(770, "ChildContent", (RenderFragment)RenderEditCustomAuthHeaderNameLabel);
            builder.CloseComponent();
            builder.AddMarkupContent(772, "\r\n                                            ");
            builder.OpenComponent<TextInput>(773);
            builder.AddComponentParameter(774, "Value", EditingEntity.CustomAuthHeaderName);
            builder.AddComponentParameter(775, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEditingCustomAuthHeaderName));
            // The ValueExpression points at the same property the value comes from, so validation
            // can link messages to this field.
            builder.AddComponentParameter(776, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.CustomAuthHeaderName));
            builder.CloseComponent();
        }

        private void RenderEditCustomAuthHeaderNameLabel(RenderTreeBuilder builder)
        {
            builder.AddContent(771, L["CustomAuthHeaderName"]);
        }

        /// <summary>
        /// Runs on every change raised by the input and writes the raw string straight into
        /// EditingEntity, with no trimming or checks, so null or empty values are stored as given.
        /// </summary>
        private void SetEditingCustomAuthHeaderName(string value)
        {
            EditingEntity.CustomAuthHeaderName = value;
        }

        private void RenderEditCustomAuthHeaderValueField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FieldLabel>(780);
            builder.AddAttribute(781, "ChildContent", (RenderFragment)RenderEditCustomAuthHeaderValueLabel);
            builder.CloseComponent();
            builder.AddMarkupContent(783, "\r\n                                            ");
            builder.OpenComponent<Addons>(784);
            builder.AddAttribute(785, "ChildContent", (RenderFragment)RenderEditCustomAuthHeaderValueAddons);
            builder.CloseComponent();
        }

        private void RenderEditCustomAuthHeaderValueLabel(RenderTreeBuilder builder)
        {
            builder.AddContent(782, L["CustomAuthHeaderValue"]);
        }

        private void RenderEditCustomAuthHeaderValueAddons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Addon>(786);
            builder.AddComponentParameter(787, "AddonType", AddonType.Body);
            builder.AddAttribute(788, "ChildContent", (RenderFragment)RenderEditCustomAuthHeaderValueInput);
            builder.CloseComponent();
            // The copy addon appears only when the value is non-empty. For "" or null, the group
            // holds just the input and the toggle. Because this block has its own sequence range
            // (794–803), the toggle addon keeps 804 whether or not the block renders, and the diff
            // still matches it.
            if (!string.IsNullOrEmpty(EditingEntity.CustomAuthHeaderValue))
            {
                builder.OpenComponent<Addon>(794);
                builder.AddComponentParameter(795, "AddonType", AddonType.End);
                builder.AddAttribute(796, "ChildContent", (RenderFragment)RenderEditCustomAuthHeaderValueCopyButton);
                builder.CloseComponent();
            }
            builder.OpenComponent<Addon>(804);
            builder.AddComponentParameter(805, "AddonType", AddonType.End);
            builder.AddAttribute(806, "ChildContent", (RenderFragment)RenderEditApiKeyVisibilityToggleButton);
            builder.CloseComponent();
        }

        private void RenderEditCustomAuthHeaderValueInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TextInput>(789);
            // Uses the same flag as the toggle icon. When the flag is false, the role is Password,
            // the text is masked and the icon is EyeSlash; when it is true, the text is plain and
            // the icon is Eye.
            builder.AddComponentParameter(790, "Role", ShowEditApiKeyPassword ? TextRole.Text : TextRole.Password);
            builder.AddComponentParameter(791, "Value", EditingEntity.CustomAuthHeaderValue);
            builder.AddComponentParameter(792, "ValueChanged", EventCallback.Factory.Create<string>(this, SetEditingCustomAuthHeaderValue));
            builder.AddComponentParameter(793, "ValueExpression", (Expression<Func<string>>)(() => EditingEntity.CustomAuthHeaderValue));
            builder.CloseComponent();
        }

        private void SetEditingCustomAuthHeaderValue(string value)
        {
            EditingEntity.CustomAuthHeaderValue = value;
        }

        private void RenderEditCustomAuthHeaderValueCopyButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Button>(797);
            builder.AddComponentParameter(798, "Color", Color.Primary);
            builder.AddComponentParameter(799, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CopyEditingCustomAuthHeaderValueAsync));
            builder.AddComponentParameter(800, "Type", ButtonType.Button);
            // The icon is built inline because it never changes; it does not depend on any state.
            builder.AddAttribute(801, "ChildContent", (RenderFragment)(iconBuilder =>
            {
                iconBuilder.OpenComponent<Icon>(802);
                iconBuilder.AddComponentParameter(803, "Name", IconName.Copy);
                iconBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads the value when clicked, not when rendered, so any edits made after the last render
        /// are copied too.
        /// </summary>
        private Task CopyEditingCustomAuthHeaderValueAsync()
        {
            return CopyToClipboardAsync(EditingEntity.CustomAuthHeaderValue);
        }

        /// <summary>
        /// This is the toggle placed inside the header value's addon group. It calls the same
        /// handler as RenderApiKeyVisibilityToggleButton, so either button changes the masking
        /// wherever ShowEditApiKeyPassword is read.
        /// </summary>
        private void RenderEditApiKeyVisibilityToggleButton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Button>(807);
            builder.AddComponentParameter(808, "Color", Color.Secondary);
            builder.AddComponentParameter(809, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEditApiKeyPasswordVisibility));
            builder.AddComponentParameter(810, "Type", ButtonType.Button);
            builder.AddAttribute(811, "ChildContent", (RenderFragment)RenderEditApiKeyVisibilityToggleIcon);
            builder.CloseComponent();
        }

        private void RenderEditApiKeyVisibilityToggleIcon(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Icon>(812);
            builder.AddComponentParameter(813, "Name", ShowEditApiKeyPassword ? IconName.Eye : IconName.EyeSlash);
            builder.CloseComponent();
        }

        private void SetEditValidationsRef(object value)
        {
            // Casts the reference it receives. A null reference stays null, and an object of any
            // type other than Validations throws InvalidCastException.
            EditValidationsRef = (Validations)value;
        }

        private void RenderEditCancelText(RenderTreeBuilder builder)
        {
            builder.AddContent(822, L["Cancel"]);
        }

        private void RenderEditSaveText(RenderTreeBuilder builder)
        {
            builder.AddContent(830, L["Save"]);
        }

        private void SetEditModalRef(object value)
        {
            // Stores the edit modal instance under the same casting rule: a Modal or null is
            // accepted, and anything else throws.
            EditModal = (Modal)value;
        }

        private void RenderTestConnectionModalContent(RenderTreeBuilder builder)
        {
            // The test-connection modal nests ModalContent, then a header, a body and a footer, in
            // that order; each part is filled by its own method.
            builder.OpenComponent<ModalContent>(838);
            builder.AddAttribute(839, "ChildContent", (RenderFragment)RenderTestConnectionModalSections);
            builder.CloseComponent();
        }

        private void RenderTestConnectionModalSections(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalHeader>(840);
            builder.AddAttribute(841, "ChildContent", (RenderFragment)RenderTestConnectionModalHeader);
            builder.CloseComponent();
            builder.AddMarkupContent(848, "\r\n        ");
            builder.OpenComponent<ModalBody>(849);
            builder.AddAttribute(850, "ChildContent", (RenderFragment)RenderTestConnectionModalBody);
            builder.CloseComponent();
            // The jump from 850 to 970 leaves the sequence numbers in between unused at this
            // level, and the footer continues upward from 971.
            builder.AddMarkupContent(970, "\r\n        ");
            builder.OpenComponent<ModalFooter>(971);
            builder.AddAttribute(972, "ChildContent", (RenderFragment)RenderTestConnectionModalFooter);
            builder.CloseComponent();
        }

        private void RenderTestConnectionModalHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalTitle>(842);
            builder.AddAttribute(843, "ChildContent", (RenderFragment)RenderTestConnectionModalTitle);
            builder.CloseComponent();
            builder.AddMarkupContent(845, "\r\n            ");
            builder.OpenComponent<CloseButton>(846);
            // The close button in the header calls CloseTestConnectionModalAsync and does not
            // touch the edit modal's state.
            builder.AddComponentParameter(847, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTestConnectionModalAsync));
            builder.CloseComponent();
        }

        private void RenderTestConnectionModalTitle(RenderTreeBuilder builder)
        {
            // The title text comes from the localizer key AvailableTools.
            builder.AddContent(844, L["AvailableTools"]);
        }
    }
}
