using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace CalleLio.Utils;

/// <summary>
/// Json 配置，使用时引用即可，不要自己重新声明
/// </summary>
public static class JsonOptions
{
    /// <summary>
    /// Every read builds a new options instance, so changes made by one caller never reach another.
    /// </summary>
    public static JsonSerializerOptions Default => new()
    {
        // 默认不转义 Unicode, 不然服务器上可能会有的中文名称会被转义
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };
}
