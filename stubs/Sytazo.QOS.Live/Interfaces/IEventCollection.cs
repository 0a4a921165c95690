// Stand-in for the maker's Sytazo.QOS.Live (not in this repo): usage events with common properties.
namespace Sytazo.QOS.Live.Interfaces;

public interface IEventCollection
{
    Task CacheDataAsync();

    void ReportEvent(string eventId);

    void ReportEvent(string eventId, IDictionary<string, object> eventParams);

    void SetProperties(string key, object value);

    bool RemoveProperty(string key);
}
