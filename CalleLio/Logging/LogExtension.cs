/*
 * Turns arbitrary data into AES-encrypted text for logs. Strings are encrypted directly, while
 * other objects are serialized to JSON first, falling back to ToString when serialization throws.
 * StitchLocalLog appends the ciphertext to a message between ***@ and @*** markers. StitchEsParams
 * returns only the ciphertext.
 */
using System.Text.Json;
using CalleLio.Cryptography;
using CalleLio.Utils;

namespace CalleLio.Logging;

public static class LogExtension
{
    private const string AesKey = "<AES_KEY>";
    
    public static string StitchLocalLog(this string message, object needEncryptedData)
    {
        if (needEncryptedData is string strData)
        {
            // A blank or whitespace string adds nothing, so the message comes back unchanged and
            // no markers are appended.
            if (string.IsNullOrWhiteSpace(strData))
            {
                return message;
            }
            return $"{message} ***@{strData.ToAesEncrypt(AesKey)}@*** ";
        }
        
        if (needEncryptedData is null)
        {
            return message;
        }
        
        string jsonString;
        try
        {
            jsonString = JsonSerializer.Serialize(needEncryptedData, JsonOptions.Default);
        }
        catch (Exception)
        {
            // 如果序列化失败，使用ToString()方法
            jsonString = needEncryptedData.ToString() ?? "无法解析的数据";
        }

        // The [JSON] tag sits outside the ciphertext and shows that the encrypted text came from a
        // serialized object rather than a raw string.
        return $"{message} ***@[JSON] {jsonString.ToAesEncrypt(AesKey)}@*** ";
    }
    
    public static string StitchEsParams(this object? needEncryptedData)
    {
        if (needEncryptedData is string strData)
        {
            // Unlike StitchLocalLog, an empty or whitespace string is still encrypted here.
            return strData.ToAesEncrypt(AesKey);
        }
        
        if (needEncryptedData is null)
        {
            // Null yields an empty string instead of ciphertext.
            return string.Empty;
        }
        
        string jsonString;
        try
        {
            jsonString = JsonSerializer.Serialize(needEncryptedData, JsonOptions.Default);
        }
        catch (Exception)
        {
            // 如果序列化失败，使用ToString()方法
            jsonString = needEncryptedData.ToString() ?? "无法解析的数据";
        }

        return jsonString.ToAesEncrypt(AesKey);
    }
}
