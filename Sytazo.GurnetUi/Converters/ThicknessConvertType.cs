using Avalonia;

namespace Sytazo.GurnetUi.Converters;

/// <summary>
///     指定转换 <see cref="System.Double" /> 类型和 <see cref="Thickness" /> 类型值的转换方式。
/// </summary>
public enum ThicknessConvertType
{
    /// <summary>
    /// OnlyLeft is 0, the default. Numbering follows declaration order, so reordering changes
    /// values.
    /// </summary>
    OnlyLeft,

    OnlyRight,

    OnlyTop,

    OnlyBottom,

    LeftAndRight,

    TopAndBottom,

    ExcludeLeft,

    ExcludeRight,

    ExcludeTop,

    ExcludeBottom
}
