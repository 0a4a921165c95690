/*
 * Wraps one UDI HTTP reply as raw text plus any exception. The reply counts as successful only
 * when there is no exception and the text is not blank.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalleLio.Communication;

/// <summary>
/// UDI通讯的响应体
/// </summary>
public class UdiResponse
{
    /// <summary>
    /// 请求是否成功
    /// </summary>
    public bool IsSuccess => Exception is null && !string.IsNullOrWhiteSpace(Data);

    /// <summary>
    /// 请求返回的原始字符串数据
    /// </summary>
    public string? Data { get; init; }

    /// <summary>
    /// 为此请求发生的特定异常
    /// </summary>
    public Exception? Exception { get; init; }

    /// <summary>
    /// 解析原始字符串数据为JsonNode
    /// </summary>
    /// <returns>解析出的JsonNode，如果解析失败则返回null</returns>
    public JsonNode? Parse()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(Data))
            {
                return null;
            }

            // Only text starting with { or [ is parsed. Plain replies such as ok, or JSON with
            // leading whitespace, yield null, and malformed JSON is caught below and also yields
            // null.
            if (!Data.StartsWith('{') && !Data.StartsWith('['))
            {
                return null;
            }

            return JsonNode.Parse(Data);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
