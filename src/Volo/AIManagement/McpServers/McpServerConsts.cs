/*
 * Length limits for MCP server text fields, and a holder for a keyed secret value with an optional
 * encryption provider name.
 */
namespace Volo.AIManagement.McpServers;

public static class McpServerConsts
{
    public const int MaxNameLength = 128;
    public const int MaxDisplayNameLength = 256;
    public const int MaxDescriptionLength = 1024;
    public const int MaxAuthTokenLength = 2048;
}

public class AIManagementSecretValueDto
{
    public AIManagementSecretValueDto(string key)
    {
        Key = key;
    }

    public string Key { get; set; }

    public string? Value { get; set; }

    public string? EncryptionProvider { get; set; }
}
