using Avalonia;

namespace FenvaRix.Avalonia.Utils;

/// <summary>
/// UI 的常量数值
/// </summary>
public static class UIConstValues
{
    /// <summary>
    /// 页面距离垂直边的距离。用于计算页面在垂直方向上的起始位置
    /// </summary>
    public const double VerticalEdgeDistance = 72;
}
