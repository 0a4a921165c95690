namespace CalleLio.Behaviour;

/// <summary>
/// Behaviour keys compared by exact, case-sensitive string match.
/// </summary>
static class BehaviourKeys
{
    /// <summary>
    /// 切换页码
    /// </summary>
    public const string SwitchSlide = "SwitchSlide";
}
