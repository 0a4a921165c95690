/*
 * Generic IPC payload that adds a reference-type Content serialized as content; the parameterless
 * constructor leaves Content null.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Ipc;

[IpcDataContract]
public class IpcDataWithContentContract<T> : IpcDataContract
    where T : class
{
    public IpcDataWithContentContract()
    {
    }

    public IpcDataWithContentContract(T content)
    {
        Content = content;
    }

    [JsonPropertyName("content")]
    public T? Content { get; set; }
}
