// Stand-in for the maker's Sytazo.QOS.Live (not in this repo): sends nothing; each report is written as one line
// "[QOS] <kind> <json>" through the program's file logger, that is into Info.txt of the log folder.
using System.Text.Json;
using System.Text.Encodings.Web;
using Walterlv.Logging;

namespace Sytazo.QOS.Live;

/// <summary>
/// Writes the report lines. The logger is the one the last <see cref="Es.EsCollection"/> was built with; until
/// then (or when it was built without one) reports are not recorded.
/// </summary>
internal static class QosRecorder
{
    private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    internal static ILogger? Logger { get; set; }

    internal static void Record(string kind, object report)
    {
        Logger?.Message($"[QOS] {kind} {JsonSerializer.Serialize(report, JsonOptions)}");
    }
}
