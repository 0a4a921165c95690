/*
 * Holds three event-collection keys as static read-only strings behind getters; InfoCollection
 * picks the main or test key when it builds its collector.
 */
namespace FenvaRix.Friday;

internal class FridayConfig
{
    private static readonly string _fridayKey = "YOUR_EVENT_COLLECTION_KEY";
    private static readonly string _fridayDebugKey = "YOUR_EVENT_COLLECTION_DEBUG_KEY";
    private static readonly string _fridayTestKey = "YOUR_EVENT_COLLECTION_TEST_KEY";

    public static string FridayKey => _fridayKey;

    public static string FridayDebugKey => _fridayDebugKey;

    public static string FridayTestKey => _fridayTestKey;
}
