// Stand-in for the maker's Sytazo.QOS.Live (not in this repo): usage events, recorded locally (see QosRecorder),
// each with the app key and the common properties set so far.
using Sytazo.QOS.Live.Interfaces;

namespace Sytazo.QOS.Live;

public class EventCollection : IEventCollection
{
    private readonly string _key;
    private readonly Dictionary<string, object> _properties = new();

    public EventCollection(string key)
    {
        _key = key;
    }

    /// <summary>
    /// Every event is recorded when it is reported, so nothing waits in a cache.
    /// </summary>
    public Task CacheDataAsync() => Task.CompletedTask;

    public void ReportEvent(string eventId) => ReportEvent(eventId, new Dictionary<string, object>());

    public void ReportEvent(string eventId, IDictionary<string, object> eventParams)
    {
        lock (_properties)
        {
            QosRecorder.Record("event", new { Key = _key, Event = eventId, Properties = _properties, Params = eventParams });
        }
    }

    public void SetProperties(string key, object value)
    {
        lock (_properties)
        {
            _properties[key] = value;
        }
    }

    public bool RemoveProperty(string key)
    {
        lock (_properties)
        {
            return _properties.Remove(key);
        }
    }
}
