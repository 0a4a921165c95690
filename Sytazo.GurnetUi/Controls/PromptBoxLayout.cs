namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     描述 <see cref="PromptBox" /> 的布局类型。
/// </summary>
public enum PromptBoxLayout
{
    /// <summary>
    ///     <see cref="PromptBox" /> 将 <see cref="PromptBox.PrimaryButtonText" /> 的内容显示在主要位置，将
    ///     <see cref="PromptBox.SecondaryButtonText" /> 的内容显示在次要位置，默认为左侧位置。
    /// </summary>
    PrimaryAndSecondary,

    /// <summary>
    ///     <see cref="PromptBox" /> 将 <see cref="PromptBox.PrimaryButtonText" /> 的内容显示在次要位置，将
    ///     <see cref="PromptBox.SecondaryButtonText" /> 的内容显示在主要位置，默认为右侧位置。
    /// </summary>
    SecondaryAndPrimary,

    /// <summary>
    ///     <see cref="PromptBox" /> 仅将 <see cref="PromptBox.PrimaryButtonText" /> 的内容显示在唯一的位置。
    /// </summary>
    OnlyPrimary
}
