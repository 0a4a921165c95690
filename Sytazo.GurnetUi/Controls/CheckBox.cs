namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     复选框，外观沿用 <see cref="Avalonia.Controls.CheckBox" /> 的主题。
/// </summary>
public class CheckBox : Avalonia.Controls.CheckBox
{
    /// <inheritdoc />
    protected override Type StyleKeyOverride => typeof(Avalonia.Controls.CheckBox);
}
