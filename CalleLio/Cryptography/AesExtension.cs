using System.Security.Cryptography;
using System.Text;

namespace CalleLio.Cryptography;

/// <summary>
/// Encrypts log and report payloads, so that only holders of the key can read them.
/// </summary>
public static class AesExtension
{
    /// <summary>
    /// AES-256-CBC with the SHA-256 of <paramref name="key"/> as the key; the random IV comes first
    /// in the Base64 result.
    /// </summary>
    public static string ToAesEncrypt(this string text, string key)
    {
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        aes.GenerateIV();
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }
}
