/*
 * Bundles the inputs for creating a virtual class: the strategy config, the classroom device
 * configuration and optional extra parameters.
 */
using CalleLio.Garvifen.Models;
using CalleLio.Strategy.Models;

namespace CalleLio.Garvifen;

internal class CreateVirtualClassParams
{
    public required AiStrategyConfig AiStrategyConfig { get; init; }
    public required GarvifenClassroomConfigDto? ClassroomConfigDto { get; init; }
    public Dictionary<string, object>? ExtraParam { get; set; }
}
