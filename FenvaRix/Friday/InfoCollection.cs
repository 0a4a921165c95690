/*
 * Wraps a Sytazo QOS EventCollection behind IEventCollection. The constructor chooses the
 * collector key from configuration and then attaches the app version and an operating-system label
 * as properties. Every other public member forwards its arguments unchanged to the wrapped
 * collector.
 */
using CalleLio.Configuration;
using CalleLio.Logging;
using CalleLio.Version;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sytazo.QOS.Live;
using Sytazo.QOS.Live.Interfaces;

namespace FenvaRix.Friday;


public class InfoCollection : IEventCollection
{
    private readonly EventCollection _eventCollection;

    public InfoCollection(IPlatformImplVersionService versionService, IConfigurationService configurationService)
    {
        string key = FridayConfig.FridayKey;
        // The test key replaces the main key only when the debug setting UseTestEnvironment is
        // true. Otherwise the main key stays in use.
        if (configurationService.Debug.UseTestEnvironment)
        {
            key = FridayConfig.FridayTestKey;
        }
        _eventCollection = new EventCollection(key);

        // These calls go through _eventCollection, so they must stay after it is assigned. Moving
        // them earlier would dereference a null field.
        SetProperties("client_version", versionService.AppVersion);
        SetProperties("pc_system", GetSystemType());
    }

    public Task CacheDataAsync()
    {
        return _eventCollection.CacheDataAsync();
    }

    public void ReportEvent(string eventId)
    {
        _eventCollection.ReportEvent(eventId);
    }

    public void ReportEvent(string eventId, IDictionary<string, object> eventParams)
    {
        _eventCollection.ReportEvent(eventId, eventParams);
    }

    public void SetProperties(string key, object value)
    {
        _eventCollection.SetProperties(key, value);
    }

    public bool RemoveProperty(string key)
    {
        return _eventCollection.RemoveProperty(key);
    }


    /// <summary>
    /// Windows yields the Platform enum name, such as "Win32NT". Linux yields the os-release ID
    /// value, falling back to "linux". Any other system yields "unknown".
    /// </summary>
    private string GetSystemType()
    {
        if (OperatingSystem.IsWindows())
        {
            return Environment.OSVersion.Platform.ToString();
        }

        if (OperatingSystem.IsLinux())
        {
            var osReleaseFile = new System.IO.FileInfo(@"/etc/os-release");
            if (!osReleaseFile.Exists)
                return "linux";

            try
            {
                var contents = System.IO.File.ReadAllLines(@"/etc/os-release");

                foreach (var line in contents)
                {
                    // The first line starting with "ID=" wins. For example, "ID=ubuntu" returns
                    // "ubuntu" by dropping the three prefix characters. Any quotes around the
                    // value are kept.
                    if (line.StartsWith("ID="))
                    {
                        return line.Substring(3, line.Length - 3);
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure is only logged. Execution falls through to the generic "linux"
                // label, so the constructor never fails here.
                Log.Error("Failed to read os-release file", e);
            }

            return "linux";
        }

        return "unknown";
    }
}
