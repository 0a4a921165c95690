using System.Text.RegularExpressions;

namespace CalleLio.Utils;

/// <summary>
/// 常用格式的正则校验
/// </summary>
public static class RegexHelper
{
    /// <summary>
    /// 是否为有效的手机号（中国大陆，11 位，1 开头，第二位 3-9）
    /// </summary>
    public static bool IsValidPhoneNumber(string text) => Regex.IsMatch(text, @"^1[3-9]\d{9}$");

    /// <summary>
    /// 是否为有效的邮箱地址
    /// </summary>
    public static bool IsValidMail(string text) => Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
}
