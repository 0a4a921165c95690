using Avalonia.Controls;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     带阴影的容器，<see cref="TemplatedControl.Padding" /> 为阴影留出的边距。样式类 Middle / Bottom 决定阴影的方向，
///     R8 / R12 决定圆角。
/// </summary>
public class ShadowContainer : ContentControl
{
}
