namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     描述 <see cref="PromptBox" /> 阴影边距及圆角半径的类型。
/// </summary>
public enum PromptBoxShadowType
{
    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 6，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 6。
    /// </summary>
    Small,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 6，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 10。
    /// </summary>
    SmallR4,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 6，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 14。
    /// </summary>
    SmallR8,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 6，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 18。
    /// </summary>
    SmallR12,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 16，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 6。
    /// </summary>
    Medium,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 16，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 10。
    /// </summary>
    MediumR4,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 16，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 14。
    /// </summary>
    MediumR8,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 16，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 18。
    /// </summary>
    MediumR12,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 30，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 6。
    /// </summary>
    Large,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 30，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 10。
    /// </summary>
    LargeR4,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 30，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 14。
    /// </summary>
    LargeR8,

    /// <summary>
    ///     指示 <see cref="PromptBox.ShadowThickness" /> 为 30，<see cref="PromptBox.ShadowCornerRadius" />
    ///     为 18。
    /// </summary>
    LargeR12
}
