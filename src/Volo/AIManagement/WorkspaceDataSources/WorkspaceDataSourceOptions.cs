/*
 * Holds the upload limits and formats them: extensions joined for display and for an accept
 * attribute, and the size in KB or MB.
 */
namespace Volo.AIManagement.WorkspaceDataSources;

public class WorkspaceDataSourceOptions
{
    /// <summary>Lower-case extensions with the dot.</summary>
    public List<string> AllowedFileExtensions { get; set; } = new();

    /// <summary>In bytes.</summary>
    public long MaxFileSize { get; set; }

    public string GetAllowedExtensionsDisplay() => string.Join(", ", AllowedFileExtensions);

    /// <summary>
    /// From 1 MiB upward the size shows in MB, so 1572864 bytes gives "1.5 MB"; below that, 1536
    /// bytes gives "1.5 KB".
    /// </summary>
    public string GetMaxFileSizeDisplay() => MaxFileSize >= 1024 * 1024
        ? $"{MaxFileSize / (1024 * 1024.0):0.##} MB"
        : $"{MaxFileSize / 1024.0:0.##} KB";

    public string GetAcceptAttribute() => string.Join(",", AllowedFileExtensions);
}
