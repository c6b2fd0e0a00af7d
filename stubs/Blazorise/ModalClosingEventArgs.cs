// Stand-in for Blazorise's modal closing arguments: why the dialog is closing, and Cancel to keep it open.
namespace Blazorise;

public class ModalClosingEventArgs : EventArgs
{
    public ModalClosingEventArgs(CloseReason closeReason)
    {
        CloseReason = closeReason;
    }

    public CloseReason CloseReason { get; }

    public bool Cancel { get; set; }
}
