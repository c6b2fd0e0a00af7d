// Stand-in for the framework's encryption providers: the name under which a secret value records
// that it is kept AES-encrypted.
namespace Volo.Abp.Security.Encryption;

public static class AESEncryptionProvider
{
    public const string ProviderName = "AES";
}
