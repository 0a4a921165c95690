/*
 * Checks passwords at two strengths. Login needs a non-blank value of 6 to 16 characters.
 * Registration needs 8 to 16 characters, allowed characters only, and more than one character
 * class. Each check stops at the first rule that fails, explains it in errorMessage, and leaves
 * errorMessage empty on success.
 */
using System.Text.RegularExpressions;

namespace CalleLio.Account;

public static class PasswordRoleVerify
{
    public static readonly int MinPasswordLength = 8;

    private static readonly int MaxPasswordLength = 16;

    /// <summary>
    /// Used inside regex character classes. The four source backslashes become two in the string,
    /// and the class reads those as one literal backslash.
    /// </summary>
    private static readonly string SpecialSymbol = "!@#$%^&*:;,.<>/?\\\\|=_";

    /// <summary>
    /// 检查登录密码是否合法
    /// </summary>
    public static bool LoginVerify(string? password, out string errorMessage)
    {
        if (string.IsNullOrWhiteSpace(password))
        {
            errorMessage = "请输入密码";
            return false;
        }

        if (password.Length < 6)
        {
            errorMessage = "密码最少 6 位";
            return false;
        }

        if (password.Length > MaxPasswordLength)
        {
            errorMessage = $"密码最多 {MaxPasswordLength} 位";
            return false;
        }

        errorMessage = "";
        return true;
    }

    /// <summary>
    /// 校验注册新密码是否合法
    /// </summary>
    public static bool RegisterVerify(string? password, out string errorMessage)
    {
        if (string.IsNullOrWhiteSpace(password))
        {
            errorMessage = "请输入密码";
            return false;
        }

        if (password.Length < MinPasswordLength)
        {
            errorMessage = $"密码最少 {MinPasswordLength} 位";
            return false;
        }

        if (password.Length > MaxPasswordLength)
        {
            errorMessage = $"密码最多 {MaxPasswordLength} 位";
            return false;
        }

        // Runs before IsSimplePassword. For example, abc_defg passes both checks because
        // underscore is allowed and the string is not letters alone, while 12345678 fails the
        // simplicity check.
        if (!IsValidPassword(password))
        {
            errorMessage = "密码只能包含数字，字母或部分特殊字符";
            return false;
        }

        if (IsSimplePassword(password))
        {
            errorMessage = "密码太简单，请包含字母/数字/符号任两种";
            return false;
        }

        errorMessage = "";
        return true;
    }

    /// <summary>
    /// 密码字符合法性检查
    /// </summary>
    private static bool IsValidPassword(string? password)
    {
        // The caller must have ruled out null already. \w also matches underscore and non-ASCII
        // letters and digits, so those characters pass here.
        return Regex.IsMatch(password!, $"^[\\w{SpecialSymbol}]+$");
    }

    /// <summary>
    /// 以下组合不符合要求：
    /// 1. 纯数字组合
    /// 2. 纯字母组合
    /// 3. 全部均为特殊符号组合
    /// </summary>
    private static bool IsSimplePassword(string? password)
    {
        // 纯数字
        if (Regex.IsMatch(password!, @"^\d+$"))
        {
            return true;
        }

        // 纯字母
        if (Regex.IsMatch(password!, "^[a-zA-Z]+$"))
        {
            return true;
        }

        // 纯特殊符号
        if (Regex.IsMatch(password!, $"^[{SpecialSymbol}]+$"))
        {
            return true;
        }

        return false;
    }
}
