namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// The body of a UDI event that carries its payload in <see cref="Data"/>.
/// </summary>
public class UdiEventObject<T>
{
    public T Data { get; set; } = default!;
}
