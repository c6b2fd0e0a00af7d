using System.Collections.Generic;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.BlazoriseUI.Components;
using Volo.Abp.ObjectMapping;
using Volo.Abp.UI.Navigation;
using Volo.Abp.Users;
using Volo.AIManagement.Blazor.Localization;
using Volo.AIManagement.Permissions;
using Volo.AIManagement.Workspaces;

namespace Volo.AIManagement.Blazor.Pages.AIManagement.Workspaces;

[Authorize(AIManagementPermissions.Workspaces.Default)]
public partial class Workspaces
{
    /// <summary>
    /// Bound to the create modal's vector store select, which iterates it directly, so it must hold
    /// a list before that modal renders; an empty list leaves only the "Select" option.
    /// </summary>
    protected List<VectorStoreProviderDto> VectorStoreProvidersData { get; set; }

    /// <summary>
    /// Starts false, so the create-form API key renders masked until toggled.
    /// </summary>
    protected bool ShowCreateEmbedderApiKeyPassword { get; set; }

    async Task CopyCreateEmbedderApiKeyToClipboardAsync()
    {
        // Reachable only when the key is non-empty, since the copy button is rendered only then.
        await SetClipboardTextAsync(NewEntity.EmbedderApiKey);
    }

    void ToggleCreateEmbedderApiKeyPasswordVisibility()
    {
        ShowCreateEmbedderApiKeyPassword = !ShowCreateEmbedderApiKeyPassword;
    }
}
