/*
 * Percent-encodes a string one character at a time with HttpUtility.UrlEncode, then rewrites a few
 * results and the hex case so the output follows a Java-style encoder.
 */
using System.Web;

namespace CalleLio.Utils;

public static class UrlEncodeUtility
{
    /// <summary>
    /// 参照java URLEncoder.encode逻辑实现
    /// 1.对可识别的字符，直接保持
    /// 2.空格换成+
    /// 3.*\~'对照java也进行了相应处理，打回原型
    /// 4.ascii码替换为大写字母
    /// </summary>
    /// <param name="value"></param>
    /// <param name="encoding"></param>
    /// <returns></returns>
    public static string JavaUrlEncode(this string value, System.Text.Encoding encoding)
    {
        var result = new System.Text.StringBuilder();
        // Splitting by code point keeps a surrogate pair together, so with UTF-8 the encoder sees
        // a whole emoji and emits its four bytes.
        var unicodeList = GetUnicodeList(value);
        foreach (var item in unicodeList)
        {
            result.Append(UrlEncode(item, encoding));
        }

        return result.ToString();
    }

    /// <summary>
    /// 0. 参考 https://learn.microsoft.com/en-us/dotnet/api/system.uri.escapedatastring?view=net-7.0
    ///    Uri.EscapeDataString 的实现及缺陷分析, 可由具体版本在ReferenceSource上确认，
    /// 1. 未按照 https://tools.ietf.org/html/rfc3986 标准处理, 真正需要encode字符只包含如下aciis罗列的布分字符
    /// 2. %26 %23 这两个特殊字符问题, 会将掺杂这个的拼接字符拆分开来
    /// 3. + 问题： '/' 处理有问题, 会统一为编码为 ‘+’,而java/nodejs/...不会(兼容http的参数解析，+是代表的编码前的空格)。
    /// 4. 增减field 修改可编码的字符，没使用到考虑中
    /// </summary>
    /// <param name="encodingString"></param>
    /// <param name="encoding"></param>
    /// <returns></returns>
    private static string UrlEncode(string encodingString, System.Text.Encoding encoding)
    {
        // HttpUtility writes a space as + and uses lowercase hex. The switch then forces + to %2b
        // and a space to %20, and keeps ~ and ' literal.
        var result = HttpUtility.UrlEncode(encodingString, encoding);
        switch (encodingString)
        {
            case "+":
                result = "%2b";
                break;
            case " ":
                result = "%20";
                break;
            // java会编码的字符，需处理
            case "~":
                result = "~";
                break;
            case "'":
                result = "'";
                break;
        }

        // An unchanged character is returned as is; otherwise uppercasing would turn a plain
        // letter a into A. Encoded text is uppercased, so é in UTF-8 becomes %C3%A9 and + becomes
        // %2B.
        if (encodingString == result)
        {
            return encodingString;
        }
        return result?.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
    }


    public static List<string> GetUnicodeList(string value)
    {
        var unicodeList = new List<string>();
        var length = value.Length;
        // The loop stops before the last char so value[i + 1] stays in range, and the last char is
        // added afterwards unless it closed a pair. Example: "a" followed by an emoji gives two
        // items, and an empty string gives none.
        for (int i = 0; i < length - 1; i++)
        {
            string text;
            if (IsSurrogatePair(value[i], value[i + 1]))
            {
                text = value.Substring(i, 2);
                i++;
            }
            else
            {
                text = value.Substring(i, 1);
            }
            unicodeList.Add(text);
        }

        if (length == 1 || (length > 1 && !IsSurrogatePair(value[length - 2], value[length - 1])))
        {
            var text = value.Substring(length - 1);
            unicodeList.Add(text);
        }

        return unicodeList;
    }

    private static bool IsSurrogatePair(char highSurrogate, char lowSurrogate)
    {
        if (highSurrogate >= '\ud800' && highSurrogate <= '\udbff' && lowSurrogate >= '\udc00' && lowSurrogate <= '\udfff')
        {
            return true;
        }

        return false;
    }
}
