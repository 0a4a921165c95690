using Avalonia;

namespace Sytazo.GurnetUi.Converters;

/// <summary>
///     描述一种处理 <see cref="System.Double" /> 和 <see cref="CornerRadius" /> 类型值的转换方式。
/// </summary>
public enum CornerRadiusConvertType
{
    /// <summary>
    /// Left is 0, the default for an unset value. Members are numbered by declaration order, so
    /// inserting or reordering one shifts every later value.
    /// </summary>
    Left,

    Right,
    Top,

    Bottom,
    /// <summary>
    ///     假设元素的左上角为其自身的左上角，将其他三个方位的圆角都设为 0。
    /// </summary>
    OnlyTopLeft,

    /// <summary>
    ///     假设元素的左上角为其自身的右上角，将其他三个方位的圆角都设为 0。
    /// </summary>
    OnlyTopRight,

    /// <summary>
    ///     假设元素的左上角为其自身的左下角，将其他三个方位的圆角都设为 0。
    /// </summary>
    OnlyBottomLeft,

    /// <summary>
    ///     假设元素的左上角为其自身的右下角，将其他三个方位的圆角都设为 0。
    /// </summary>
    OnlyBottomRight,
    /// <summary>
    ///     排除左上角的圆角，将其他三个方位的圆角处理为 <see cref="CornerRadius" />。
    /// </summary>
    ExcludeTopLeft,

    /// <summary>
    ///     排除右上角的圆角，将其他三个方位的圆角都处理为 <see cref="CornerRadius" />。
    /// </summary>
    ExcludeTopRight,

    /// <summary>
    ///     排除右下角的圆角，将其他三个方位的圆角都处理为 <see cref="CornerRadius" />。
    /// </summary>
    ExcludeBottomRight,

    /// <summary>
    ///     排除左下角的圆角，将其他三个方位的圆角都处理为 <see cref="CornerRadius" />。
    /// </summary>
    ExcludeBottomLeft
}
