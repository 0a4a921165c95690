namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// The body of a UDI install progress event; <see cref="State"/> holds a <see cref="ProgressState"/> number.
/// </summary>
public class ProgressInfo
{
    public double Progress { get; set; }

    public string? State { get; set; }
}
