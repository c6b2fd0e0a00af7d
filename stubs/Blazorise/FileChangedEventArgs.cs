// Stand-in for Blazorise's FileChangedEventArgs: the files chosen in a FileEdit.
using Microsoft.AspNetCore.Components.Forms;

namespace Blazorise;

public class FileChangedEventArgs : EventArgs
{
    public FileChangedEventArgs(IReadOnlyList<IBrowserFile> files)
    {
        Files = files;
    }

    public IReadOnlyList<IBrowserFile> Files { get; }
}
