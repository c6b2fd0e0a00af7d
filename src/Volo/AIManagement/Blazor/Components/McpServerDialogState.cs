namespace Volo.AIManagement.Blazor.Components;

/// <summary>Whether a page's <see cref="McpServerDialog"/> is shown.</summary>
public class McpServerDialogState
{
    public bool IsVisible { get; set; }

    public void Hide() => IsVisible = false;
}
