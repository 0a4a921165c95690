using Avalonia.Controls;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     不停旋转的加载图片；未设置 <see cref="Image.Source" /> 时显示默认的圆弧。
/// </summary>
public class ImageRotateLoading : Image
{
}
