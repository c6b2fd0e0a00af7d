/*
 * Builds three parts of the chat page's render tree by hand with RenderTreeBuilder: the sidebar
 * list of chats with inline rename and delete, the chat pane for the selected workspace, and the
 * workspace edit modal. Each method writes frames into the builder it is given and nests child
 * content as RenderFragment lambdas. The methods share the component's state: _isChatsLoading
 * switches both the list and the pane to a spinner, _currentChatId marks the highlighted row and
 * is the conversation handed to ChatClientChat, and RenamingChatId with _editingChatName drives
 * the inline rename box. User actions call back into the component's handlers, and the captured
 * references (_editingChatNameInput, _chatClientChat, EditValidations) are set only once those
 * components have been rendered.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Blazorise;
using Blazorise.DataGrid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.BlazoriseUI.Components;
using Volo.AIManagement.Client.Blazor;
using Volo.AIManagement.Client.Blazor.Components;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Chat;

public partial class Chat : AIManagementComponentBase
{
    /// <summary>
    /// Emits either one loading row or one ListGroupItem per chat, plus a placeholder row when
    /// _chats is empty. The integer given to each builder call is a sequence number that Blazor's
    /// diff uses to match frames between renders, so every number is a fixed literal rising in
    /// source order. A new frame must get its own number rather than reuse one from elsewhere in
    /// the method.
    /// </summary>
    private void RenderChatList(RenderTreeBuilder __builder)
    {
        if (_isChatsLoading)
        {
            // While loading, this spinner row is the only output, so neither the chat rows nor the
            // no-chats placeholder can appear until loading ends.
            __builder.OpenComponent<ListGroupItem>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Div>(2);
                item.AddComponentParameter(3, "Display", Display.Flex);
                item.AddComponentParameter(4, "Flex", Flex.AlignItems.Center.JustifyContent.Center);
                item.AddComponentParameter(5, "Class", "py-4 gap-2 text-muted");
                item.AddAttribute(6, "ChildContent", (RenderFragment)(loading =>
                {
                    loading.OpenComponent<Spinner>(7);
                    loading.AddComponentParameter(8, "Size", Size.Small);
                    loading.CloseComponent();
                    loading.OpenComponent<Span>(9);
                    loading.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, L["Loading"])));
                    loading.CloseComponent();
                }));
                item.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else
        {
            // Each iteration has its own chat variable, so every lambda below captures that row's
            // chat. For example, clicking the third row activates the third chat's Id, not the
            // last one's.
            foreach (var chat in GetChatListNewestFirst())
            {
                // The row is highlighted only when its Id equals _currentChatId, so at most the
                // chats sharing that Id are marked active.
                var isActive = chat.Id == _currentChatId;
                __builder.OpenComponent<ListGroupItem>(12);
                __builder.AddComponentParameter(13, "Active", isActive);
                __builder.AddComponentParameter(14, "Style", "cursor:pointer;");
                // The active state is set both through the Active parameter and as an explicit
                // "active" CSS class. An inactive row gets an empty class string.
                __builder.AddComponentParameter(15, "Class", isActive ? "active" : "");
                // Clicking anywhere on the row switches to this chat. The rename input and the
                // action buttons stop click propagation, so using them does not also trigger this
                // handler.
                __builder.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActivateChatAsync(chat.Id)));
                __builder.AddAttribute(17, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Div>(18);
                    item.AddComponentParameter(19, "Display", Display.Flex);
                    item.AddComponentParameter(20, "Flex", Flex.JustifyContent.Between.AlignItems.Center);
                    item.AddAttribute(21, "ChildContent", (RenderFragment)(row =>
                    {
                        // Only one row is in edit mode at a time. A null or empty RenamingChatId
                        // means no row is being renamed, so every chat shows its plain name.
                        if (!string.IsNullOrEmpty(RenamingChatId) && RenamingChatId == chat.Id)
                        {
                            // Rename mode swaps the name label for a small text input that is
                            // bound to _editingChatName.
                            row.OpenComponent<TextInput>(22);
                            row.AddComponentParameter(23, "Size", Size.Small);
                            // Losing focus commits the rename.
                            row.AddComponentParameter(24, "Blur", EventCallback.Factory.Create<FocusEventArgs>(this, CommitRenameChatAsync));
                            // Enter is handled through KeyPress and Escape through KeyDown,
                            // because browsers raise keypress only for keys that produce
                            // characters, and Escape does not.
                            row.AddComponentParameter(25, "KeyPress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEnterKeyAsync));
                            row.AddComponentParameter(26, "KeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEscapeKeyAsync));
                            // Without this, a click that puts the caret in the input would bubble
                            // up to the row and run ActivateChatAsync.
                            row.AddEventStopPropagationAttribute(27, "onclick", true);
                            row.AddComponentParameter(28, "Value", _editingChatName);
                            // Each change to the input writes straight into _editingChatName, so
                            // the field always holds the text typed so far.
                            row.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, (string c) => { _editingChatName = c; }));
                            // ValueExpression is needed alongside Value and ValueChanged so the
                            // input can bind to _editingChatName and report validation against
                            // it.
                            row.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => _editingChatName));
                            // Keying the input by chat Id makes Blazor build a fresh input when
                            // the rename target moves to another chat, instead of reusing the
                            // previous chat's instance and its state.
                            row.SetKey(chat.Id);
                            // Only the row in edit mode renders this input, so _editingChatNameInput
                            // points at the input of the chat being renamed.
                            row.AddComponentReferenceCapture(31, component => _editingChatNameInput = (TextInput)component);
                            row.CloseComponent();
                        }
                        else
                        {
                            row.OpenComponent<Span>(32);
                            // Growing the name span to fill the row keeps the action buttons
                            // pushed to the right edge by the justify-between layout.
                            row.AddComponentParameter(33, "Flex", Flex.Grow.Is1);
                            // Turning off text selection stops a double-click from highlighting
                            // the name while it starts a rename.
                            row.AddComponentParameter(34, "Style", "user-select:none;");
                            row.AddComponentParameter(35, "Title", "Double-click to rename");
                            // Double-clicking the name and clicking the pencil button give
                            // StartRenameAsync the same chat Id and current name, so both ways
                            // into rename behave the same.
                            row.AddComponentParameter(36, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRenameAsync(chat.Id, chat.Name)));
                            row.AddAttribute(37, "ChildContent", (RenderFragment)(name => name.AddContent(38, chat.Name)));
                            row.CloseComponent();
                        }

                        // The rename and delete buttons render in both display and edit mode, so
                        // they stay visible while a row is being renamed.
                        row.OpenComponent<Div>(39);
                        row.AddComponentParameter(40, "Display", Display.Flex);
                        row.AddComponentParameter(41, "Gap", Gap.Is1);
                        row.AddAttribute(42, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<Button>(43);
                            actions.AddComponentParameter(44, "Color", Color.Light);
                            actions.AddComponentParameter(45, "Size", Size.Small);
                            actions.AddComponentParameter(46, "Outline", true);
                            actions.AddComponentParameter(47, "Border", Border.Is0);
                            actions.AddComponentParameter(48, "Padding", Padding.Is1);
                            actions.AddComponentParameter(49, "TextColor", TextColor.Primary);
                            actions.AddComponentParameter(50, "Title", "Rename");
                            actions.AddComponentParameter(51, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRenameAsync(chat.Id, chat.Name)));
                            // Stopping propagation keeps the row's click handler from also
                            // activating the chat when only a rename was asked for.
                            actions.AddEventStopPropagationAttribute(52, "onclick", true);
                            actions.AddAttribute(53, "ChildContent", (RenderFragment)(icon =>
                            {
                                icon.OpenComponent<Icon>(54);
                                icon.AddComponentParameter(55, "Name", IconName.Pencil);
                                icon.CloseComponent();
                            }));
                            actions.CloseComponent();

                            actions.OpenComponent<Button>(56);
                            actions.AddComponentParameter(57, "Color", Color.Light);
                            actions.AddComponentParameter(58, "Size", Size.Small);
                            actions.AddComponentParameter(59, "Outline", true);
                            actions.AddComponentParameter(60, "Border", Border.Is0);
                            actions.AddComponentParameter(61, "Padding", Padding.Is1);
                            actions.AddComponentParameter(62, "TextColor", TextColor.Danger);
                            actions.AddComponentParameter(63, "Title", "Delete");
                            // Delete gets only the chat Id. The stopped propagation on the next
                            // line keeps the row click from activating a chat that is being
                            // deleted.
                            actions.AddComponentParameter(64, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDeleteChatAsync(chat.Id)));
                            actions.AddEventStopPropagationAttribute(65, "onclick", true);
                            actions.AddAttribute(66, "ChildContent", (RenderFragment)(icon =>
                            {
                                icon.OpenComponent<Icon>(67);
                                icon.AddComponentParameter(68, "Name", IconName.Delete);
                                icon.CloseComponent();
                            }));
                            actions.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                // Keying each row by chat Id lets the diff keep row components matched to their
                // chats when the list order changes. Blazor throws if two sibling rows have the
                // same key, so chat Ids must be unique in the list.
                __builder.SetKey(chat.Id);
                __builder.CloseComponent();
            }

            // The placeholder checks _chats rather than the sequence the loop went over, and it
            // appears only in the non-loading branch.
            if (!_chats.Any())
            {
                __builder.OpenComponent<ListGroupItem>(69);
                __builder.AddComponentParameter(70, "TextColor", TextColor.Muted);
                __builder.AddAttribute(71, "ChildContent", (RenderFragment)(item => item.AddContent(72, L["AIChat:NoChats"])));
                __builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// Renders one of three states. When Workspace is null it emits nothing. While chats load it
    /// shows a card with a spinner. Otherwise it shows the chat client for the current workspace
    /// and conversation.
    /// </summary>
    private void RenderWorkspaceChat(RenderTreeBuilder __builder)
    {
        // The loading card and the chat client are exclusive, so ChatClientChat is never created
        // while _isChatsLoading is true.
        if (Workspace != null && _isChatsLoading)
        {
            __builder.OpenComponent<Card>(0);
            __builder.AddComponentParameter(1, "Class", "ai-management-chat-pane");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardBody>(3);
                card.AddAttribute(4, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<Div>(5);
                    body.AddComponentParameter(6, "Display", Display.Flex);
                    body.AddComponentParameter(7, "Flex", Flex.AlignItems.Center.JustifyContent.Center);
                    body.AddComponentParameter(8, "Class", "py-5 gap-2 text-muted");
                    body.AddAttribute(9, "ChildContent", (RenderFragment)(loading =>
                    {
                        loading.OpenComponent<Spinner>(10);
                        loading.AddComponentParameter(11, "Color", Color.Primary);
                        loading.AddComponentParameter(12, "Size", Size.Small);
                        loading.CloseComponent();
                        loading.OpenComponent<Span>(13);
                        loading.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, L["Loading"])));
                        loading.CloseComponent();
                    }));
                    body.CloseComponent();
                }));
                card.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        else if (Workspace != null)
        {
            // The plain div carries the same pane class as the loading card, so both states get
            // the pane's layout.
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "ai-management-chat-pane");
            __builder.OpenComponent<ChatClientChat>(18);
            __builder.AddComponentParameter(19, "WorkspaceName", WorkspaceName);
            // Passing _currentChatId as a parameter means that activating another chat re-renders
            // ChatClientChat with the new conversation.
            __builder.AddComponentParameter(20, "ConversationId", _currentChatId);
            __builder.AddComponentParameter(21, "ShowStreamCheckbox", true);
            __builder.AddComponentParameter(22, "UseStreaming", true);
            // For example, a workspace named Docs gives the localized "AIChat" text, then " - ",
            // then Docs.
            __builder.AddComponentParameter(23, "Title", L["AIChat"] + " - " + WorkspaceName);
            // ChatClientChat raises this callback with FirstMessageEventArgs, and the callback
            // runs OnFirstMessageAsync on this component.
            __builder.AddComponentParameter(24, "OnFirstMessage", EventCallback.Factory.Create<ChatClientChat.FirstMessageEventArgs>(this, OnFirstMessageAsync));
            // _chatClientChat is assigned only after the chat client has been rendered. Before the
            // first non-loading render with a workspace it stays unset.
            __builder.AddComponentReferenceCapture(25, component => _chatClientChat = (ChatClientChat)component);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds the body of the workspace settings modal: a header with a title and close button, a
    /// validated form arranged in four tabs, and a footer with Cancel and submit.
    /// </summary>
    private void RenderEditModal(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ModalContent>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<Form>(2);
            modal.AddAttribute(3, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<ModalHeader>(4);
                form.AddAttribute(5, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<ModalTitle>(6);
                    header.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, L["EditWorkspace"])));
                    header.CloseComponent();
                    header.OpenComponent<CloseButton>(9);
                    // The header close button hides the modal directly, while Cancel goes through
                    // CloseEditWorkspaceModalAsync.
                    header.AddComponentParameter(10, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => WorkspaceSettingsModal.Hide()));
                    header.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<ModalBody>(11);
                form.AddAttribute(12, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<Validations>(13);
                    // The Validations component checks its validators against EditingEntity, the
                    // object the tab contents edit.
                    body.AddComponentParameter(14, "Model", EditingEntity);
                    // With ValidateOnLoad off, no error messages appear until the user edits
                    // fields or validation is run explicitly.
                    body.AddComponentParameter(15, "ValidateOnLoad", false);
                    body.AddAttribute(16, "ChildContent", (RenderFragment)(validations =>
                    {
                        validations.OpenComponent<Tabs>(17);
                        // SelectedTab and SelectedTabChanged together bind the active tab two ways
                        // to EditModalSelectedTab, so a tab chosen by the user is kept when the
                        // modal re-renders.
                        validations.AddComponentParameter(18, "SelectedTab", EditModalSelectedTab);
                        validations.AddComponentParameter(19, "SelectedTabChanged", EventCallback.Factory.Create<string>(this, (string tab) => { EditModalSelectedTab = tab; }));
                        validations.AddAttribute(20, "Items", (RenderFragment)(items =>
                        {
                            items.OpenComponent<Tab>(21);
                            // These tab names are the values EditModalSelectedTab holds. They must
                            // match the panel names that BuildWorkspaceTabs uses, or the
                            // tab will show no content.
                            items.AddComponentParameter(22, "Name", "Basics");
                            items.AddAttribute(23, "ChildContent", (RenderFragment)(tab => tab.AddContent(24, L["Basics"])));
                            items.CloseComponent();

                            items.OpenComponent<Tab>(25);
                            items.AddComponentParameter(26, "Name", "AIProvider");
                            items.AddAttribute(27, "ChildContent", (RenderFragment)(tab => tab.AddContent(28, L["AIProvider"])));
                            items.CloseComponent();

                            items.OpenComponent<Tab>(29);
                            items.AddComponentParameter(30, "Name", "Embedder");
                            items.AddAttribute(31, "ChildContent", (RenderFragment)(tab => tab.AddContent(32, L["Embedder"])));
                            items.CloseComponent();

                            items.OpenComponent<Tab>(33);
                            items.AddComponentParameter(34, "Name", "VectorStore");
                            items.AddAttribute(35, "ChildContent", (RenderFragment)(tab => tab.AddContent(36, L["VectorStore"])));
                            items.CloseComponent();
                        }));
                        // Casting the method group to RenderFragment requires BuildWorkspaceTabs
                        // to take a single RenderTreeBuilder and return void. That method supplies
                        // the panel content for every tab.
                        validations.AddAttribute(37, "Content", (RenderFragment)BuildWorkspaceTabs);
                        validations.CloseComponent();
                    }));
                    // EditValidations is set once the Validations component renders, which makes
                    // it available to code that runs validation on submit.
                    body.AddComponentReferenceCapture(38, component => EditValidations = (Validations)component);
                    body.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<ModalFooter>(39);
                form.AddAttribute(40, "ChildContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<Button>(41);
                    footer.AddComponentParameter(42, "Color", Color.Secondary);
                    // Cancel goes through CloseEditWorkspaceModalAsync rather than hiding the
                    // modal in place.
                    footer.AddComponentParameter(43, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditWorkspaceModalAsync));
                    footer.AddAttribute(44, "ChildContent", (RenderFragment)(cancel => cancel.AddContent(45, L["Cancel"])));
                    footer.CloseComponent();
                    footer.OpenComponent<SubmitButton>(46);
                    // The non-generic Create overload means UpdateOrNavigateToWorkspaceAsync
                    // receives no event arguments. SubmitButton calls it from its Clicked
                    // parameter.
                    footer.AddComponentParameter(47, "Clicked", EventCallback.Factory.Create(this, UpdateOrNavigateToWorkspaceAsync));
                    footer.CloseComponent();
                }));
                form.CloseComponent();
            }));
            modal.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
