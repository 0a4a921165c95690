/*
 * Call response whose result message can have extra text appended.
 */
using System.Text.Json.Serialization;

namespace CalleLio.WebSocket.Models;

internal class VelsatecAiWebSocketCallResponseData : VelsatecAiWebSocketResponseData<VelsatecAiWebSocketCallResultData>
{
    public VelsatecAiWebSocketCallResponseData AttachMessage(string? message)
    {
        if (message is null)
            return this;

        // Adds the text after one space; with no result nothing is attached, and this instance is
        // still returned.
        if (Result is not null)
            Result.Message = $"{Result.Message} {message}";

        return this;
    }
}
