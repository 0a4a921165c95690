namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     表示 <see cref="ImageButton" /> 图片与内容的相对位置。
/// </summary>
/// <remarks>
///     此类型与 <see cref="ImageButton.Layout" /> 配合使用。
/// </remarks>
public enum ImageButtonLayout
{
    /// <summary>
    /// As the first member it has value 0, the default for any unset ImageButtonLayout, so moving
    /// it changes that default.
    /// </summary>
    ImageUnderContent,

    /// <summary>
    ///     图片位于内容的左侧。
    /// </summary>
    ImageOnLeft,

    /// <summary>
    ///     图片位于内容的右侧。
    /// </summary>
    ImageOnRight,

    /// <summary>
    ///     图片位于内容的下侧。
    /// </summary>
    ImageOnBottom,

    /// <summary>
    ///     图片位于内容的上侧。
    /// </summary>
    ImageOnTop
}
