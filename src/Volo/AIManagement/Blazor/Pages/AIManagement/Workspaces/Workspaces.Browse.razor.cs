/*
 * Builds in C#, rather than markup, the body of a card for one workspace MCP server connection.
 * The card shows a round transport icon, the display name with an Active or Disabled badge, the
 * server name with a transport badge, and an Actions dropdown. The caller passes in the icon name,
 * display name and badge color. The method itself reads only the connection's IsEnabled flag and
 * its McpServer data. Each dropdown item passes that same connection object to the page's enable,
 * disable or remove handler.
 */
using System;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Volo.Abp.BlazoriseUI;
using Volo.AIManagement.McpServers;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

public partial class Workspaces : AbpCrudPageBase<IWorkspaceAppService, WorkspaceDetailDto, WorkspaceDto, Guid, WorkspaceGetListInput, WorkspaceCreateInput, WorkspaceUpdateInput>
{
    /// <summary>
    /// Returns a fragment instead of rendering at once, so IsEnabled and the server fields are read
    /// each time Blazor invokes the fragment.
    /// </summary>
    protected virtual RenderFragment RenderMcpServerConnectionCardBody(WorkspaceMcpServerDto mcpServer, string transportIcon, string displayName, Color transportBadgeColor)
    {
        return builder =>
        {
            // The literal sequence numbers 0 to 66 are unique in this method and must stay
            // constant, because Blazor's diffing matches frames by them; give any new frame a
            // fresh number rather than renumbering.
            builder.OpenComponent<CardBody>(0);
            // Fluent padding of 3 on the top and bottom and 4 on the left and right.
            builder.AddAttribute(1, "Padding", Padding.Is3.OnY.Is4.OnX);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(3, "div");
                body.AddAttribute(4, "class", "d-flex align-items-center");

                // A fixed 48px circle that does not shrink when the name beside it is long.
                body.OpenElement(5, "div");
                body.AddAttribute(6, "class", "bg-primary rounded-circle d-flex align-items-center justify-content-center flex-shrink-0 me-3");
                body.AddAttribute(7, "style", "width: 48px; height: 48px;");
                body.OpenComponent<Icon>(8);
                body.AddAttribute(9, "Name", transportIcon);
                body.AddAttribute(10, "IconStyle", IconStyle.Solid);
                body.AddAttribute(11, "TextColor", TextColor.White);
                body.AddAttribute(12, "IconSize", IconSize.Large);
                body.CloseComponent();
                body.CloseElement();

                body.OpenElement(13, "div");
                // overflow-hidden on the growing middle column lets the heading's text-truncate
                // clip long names instead of pushing the dropdown out of the row.
                body.AddAttribute(14, "class", "flex-grow-1 overflow-hidden me-3");

                body.OpenElement(15, "div");
                body.AddAttribute(16, "class", "d-flex align-items-center flex-wrap gap-2 mb-1");
                body.OpenComponent<Heading>(17);
                body.AddAttribute(18, "Size", HeadingSize.Is6);
                body.AddAttribute(19, "Margin", Margin.Is0);
                body.AddAttribute(20, "Class", "text-truncate");
                body.AddAttribute(21, "ChildContent", (RenderFragment)(heading => heading.AddContent(22, displayName)));
                body.CloseComponent();
                // The two badges use distinct sequence numbers, 23 to 26 and 27 to 30, so
                // switching state swaps the badge frame rather than patching it.
                if (mcpServer.IsEnabled)
                {
                    body.OpenComponent<Badge>(23);
                    body.AddAttribute(24, "Color", Color.Success);
                    body.AddAttribute(25, "ChildContent", (RenderFragment)(badge => badge.AddContent(26, L["Active"])));
                    body.CloseComponent();
                }
                else
                {
                    body.OpenComponent<Badge>(27);
                    body.AddAttribute(28, "Color", Color.Secondary);
                    body.AddAttribute(29, "ChildContent", (RenderFragment)(badge => badge.AddContent(30, L["Disabled"])));
                    body.CloseComponent();
                }
                body.CloseElement();

                body.OpenElement(31, "div");
                body.AddAttribute(32, "class", "d-flex align-items-center flex-wrap gap-2");
                body.OpenElement(33, "small");
                body.AddAttribute(34, "class", "text-muted font-monospace");
                // Dereferences McpServer, so the connection must carry a non-null McpServer here
                // and for the transport label below.
                body.AddContent(35, mcpServer.McpServer.Name);
                body.CloseElement();
                body.OpenComponent<Badge>(36);
                body.AddAttribute(37, "Color", transportBadgeColor);
                body.AddAttribute(38, "ChildContent", (RenderFragment)(badge =>
                {
                    // The badge repeats the transport icon, with a small end margin separating it
                    // from the transport name text.
                    badge.OpenComponent<Icon>(39);
                    badge.AddAttribute(40, "Name", transportIcon);
                    badge.AddAttribute(41, "IconStyle", IconStyle.Solid);
                    badge.AddAttribute(42, "Margin", Margin.Is1.FromEnd);
                    badge.CloseComponent();
                    badge.AddContent(43, GetTransportTypeDisplayName(mcpServer.McpServer.TransportType));
                }));
                body.CloseComponent();
                body.CloseElement();

                body.CloseElement();

                body.OpenComponent<Dropdown>(44);
                body.AddAttribute(45, "Class", "flex-shrink-0");
                body.AddAttribute(46, "ChildContent", (RenderFragment)(dropdown =>
                {
                    dropdown.OpenComponent<DropdownToggle>(47);
                    dropdown.AddAttribute(48, "Color", Color.Primary);
                    dropdown.AddAttribute(49, "Size", Size.Small);
                    dropdown.AddAttribute(50, "ChildContent", (RenderFragment)(toggle => toggle.AddContent(51, L["Actions"])));
                    dropdown.CloseComponent();

                    dropdown.OpenComponent<DropdownMenu>(52);
                    dropdown.AddAttribute(53, "ChildContent", (RenderFragment)(menu =>
                    {
                        // Only the action opposite to the current state is offered, while Remove
                        // is added regardless of state.
                        if (mcpServer.IsEnabled)
                        {
                            menu.OpenComponent<DropdownItem>(54);
                            // Creating the callback with this as receiver makes the page re-render
                            // after the handler's task completes. The lambda captures mcpServer,
                            // so the handler receives the instance this card was built from.
                            menu.AddAttribute(55, "Clicked", EventCallback.Factory.Create<object>(this, () => DisableMcpServerConnectionAsync(mcpServer)));
                            menu.AddAttribute(56, "ChildContent", (RenderFragment)(item => item.AddContent(57, L["Disable"])));
                            menu.CloseComponent();
                        }
                        else
                        {
                            menu.OpenComponent<DropdownItem>(58);
                            menu.AddAttribute(59, "Clicked", EventCallback.Factory.Create<object>(this, () => EnableMcpServerConnectionAsync(mcpServer)));
                            menu.AddAttribute(60, "ChildContent", (RenderFragment)(item => item.AddContent(61, L["Enable"])));
                            menu.CloseComponent();
                        }
                        menu.OpenComponent<DropdownItem>(62);
                        menu.AddAttribute(63, "Clicked", EventCallback.Factory.Create<object>(this, () => RemoveMcpServerConnectionAsync(mcpServer)));
                        // Red text marks Remove as destructive, and no confirmation step is added
                        // in this fragment.
                        menu.AddAttribute(64, "Class", "text-danger");
                        menu.AddAttribute(65, "ChildContent", (RenderFragment)(item => item.AddContent(66, L["Remove"])));
                        menu.CloseComponent();
                    }));
                    dropdown.CloseComponent();
                }));
                body.CloseComponent();

                // Closes the outer flex row, so every OpenElement and OpenComponent above has a
                // matching close; an unbalanced pair corrupts the render tree.
                body.CloseElement();
            }));
            builder.CloseComponent();
        };
    }
}
