/*
 * Machine type information read from JSON: two booleans for the kind of machine and an optional
 * model string.
 */
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen.Models;

internal class MachineTypeDto
{
    /// <summary>
    ///     是否是教育计算机
    /// </summary>
    [JsonPropertyName("isSeventhMachine")]
    public bool IsSeventhMachine { get; set; }

    /// <summary>
    ///     是否是教育白板
    /// </summary>
    [JsonPropertyName("isVelsatecMachine")]
    public bool IsVelsatecMachine { get; set; }

    /// <summary>
    ///     机型
    /// </summary>
    [JsonPropertyName("machineModel")]
    public string? MachineModel { get; set; }
}
