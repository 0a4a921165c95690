/*
 * Builds the result payload of a Call response from either a flow execution outcome or a fixed
 * code and message pair, and always tags it with the action name.
 */
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

internal class VelsatecAiWebSocketCallResultData<TData> : VelsatecAiWebSocketCallResultData
{
	public VelsatecAiWebSocketCallResultData(FlowExecutionResult<TData> flowExecutionResult, string action)
	{
		Action = action;

		Data = flowExecutionResult.Content;

		// On success the flow's own code and message are replaced by the shared success pair; the
		// content is kept as Data either way.
		if (flowExecutionResult.Success)
		{
			ErrorCode = VelsatecAiWebSocketErrorCodes.Success.Key;
			Message = VelsatecAiWebSocketErrorCodes.Success.Value;
		}
		else
		{
			ErrorCode = flowExecutionResult.ErrorCode;
			Message = flowExecutionResult.Message;
		}
	}
}

/// <summary>
/// WebSocket Call 响应的 result 数据类型
/// </summary>
internal class VelsatecAiWebSocketCallResultData : VelsatecAiWebSocketResultBaseData
{
	protected VelsatecAiWebSocketCallResultData()
	{
	}

	public VelsatecAiWebSocketCallResultData(KeyValuePair<int, string> errorInfo, string action)
	{
		ErrorCode = errorInfo.Key;
		Message = errorInfo.Value;
		Action = action;
	}

	/// <summary>
	/// 操作名
	/// </summary>
	[JsonPropertyName("action")]
	public string Action { get; set; } = null!;

	/// <summary>
	/// 结果数据
	/// </summary>
	[JsonPropertyName("data")]
	public object? Data { get; set; }
}
