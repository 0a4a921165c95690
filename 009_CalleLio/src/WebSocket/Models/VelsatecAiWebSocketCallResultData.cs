using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

internal class VelsatecAiWebSocketCallResultData<TData> : VelsatecAiWebSocketCallResultData
{
	public VelsatecAiWebSocketCallResultData(FlowExecutionResult<TData> flowExecutionResult, string action)
	{
		Action = action;

		Data = flowExecutionResult.Content;

		// On success the standard success code and text replace whatever the flow result reported;
		// on failure the flow's own code and message are passed through, while the content is kept
		// in both cases.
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
