/*
 * Marker attribute with no members, allowed on any kind of target.
 */
namespace CalleLio.Ipc;

[AttributeUsage(AttributeTargets.All)]
public class IpcDataContractAttribute : Attribute
{
}
