using System.Diagnostics;
using System.IO;
using System.Linq;
using Sytazo.Linq;
using CalleLio.Logging;
using CalleLio.Utils;
using CalleLio.Windows;

namespace CalleLio.Platforms.WebSocket;

internal class PlatformImplWebSocketRecordService : IPlatformImplWebSocketRecordService
{
    private const string ServerSection = "[Server]";

    /// <summary>
    /// Records the port the socket server listens on, together with this process's id and name, so
    /// that local clients can find the server. Any failure is logged and swallowed, so the caller
    /// never sees an exception from here.
    /// </summary>
    public void Record(int port, bool isSecure)
    {
        try
        {
            var currentProcess = Process.GetCurrentProcess();
            var processId = currentProcess.Id;
            var processName = currentProcess.ProcessName;

            // On Windows the registry holds the record and the ini file is never touched.
            if (OperatingSystem.IsWindows())
            {
                RegistryHelper.RecordWebSocketInfo(port, isSecure, processId, processName);
                return;
            }

            // On other systems the record goes into the [Server] section of config.ini.
            var filePath = new VelsatecAiPathProvider("CalleLio").GetConfigFilePath("config.ini");
            Log.Message($"[WebSocket] ConfigIni path is: {filePath}");

            // Secure and plain ports use different keys, so recording one leaves the other's value
            // in place.
            var portName = isSecure ? "WebSocketSecurePort" : "WebSocketPort";

            if (File.Exists(filePath))
            {
                var allLines = File.ReadAllLines(filePath);
                // Only an exact "[Server]" line counts as the section header; the same line with
                // surrounding spaces does not match.
                var serverSectionIndex = allLines.FirstIndexOf(x => x.Equals(ServerSection));
                if (serverSectionIndex >= 0)
                {
                    // Each call may return a new, longer array, so the result must be assigned
                    // back before the next call uses it.
                    allLines = AddOrUpdateServerInfo(allLines, serverSectionIndex, portName, port.ToString());
                    allLines = AddOrUpdateServerInfo(allLines, serverSectionIndex, "ProcessId", processId.ToString());
                    allLines = AddOrUpdateServerInfo(allLines, serverSectionIndex, "ProcessName", processName);
                    File.WriteAllLines(filePath, allLines);
                    return;
                }
            }

            // This is reached when the file is missing or has no [Server] section; a fresh section
            // is appended, creating the file if needed, on a line of its own.
            var content = $"{ServerSection}\r\n{portName}={port}\r\nProcessId={processId}\r\nProcessName={processName}";
            if (File.Exists(filePath) && !File.ReadAllText(filePath).EndsWith('\n'))
                content = "\r\n" + content;
            File.AppendAllText(filePath, content);
        }
        catch (Exception e)
        {
            Log.Error($"[WebSocket] 记录WebSocket端口和进程ID异常 {e.Message}");
        }
    }

    /// <summary>
    /// Replaces the first "name=" line of the section, or inserts one just after the section header.
    /// Because inserted lines go directly under the header, keys added in one pass end up in
    /// reverse order of insertion.
    /// </summary>
    private static string[] AddOrUpdateServerInfo(string[] allLines, int serverSectionIndex, string name, string content)
    {
        // Looks for the key only inside the section, which ends at the next section header.
        var sectionEnd = Array.FindIndex(allLines, serverSectionIndex + 1, x => x.StartsWith('['));
        var lineIndex = Array.FindIndex(allLines, serverSectionIndex + 1,
            (sectionEnd < 0 ? allLines.Length : sectionEnd) - serverSectionIndex - 1, x => x.StartsWith($"{name}="));
        if (lineIndex >= 0)
        {
            allLines[lineIndex] = $"{name}={content}";
            return allLines;
        }

        var lines = allLines.ToList();
        lines.Insert(serverSectionIndex + 1, $"{name}={content}");

        return lines.ToArray();
    }
}
