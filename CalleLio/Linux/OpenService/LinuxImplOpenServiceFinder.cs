/*
 * Finds the Linux open service from an ini record. ReadRecord parses the [MediaCaptureHTTP]
 * section into a dictionary. GetServiceEnabledAsync checks that the recorded process runs, and
 * GetServiceHostAsync builds a loopback address from the recorded protocol and port. Each call
 * rereads the file on a thread-pool thread.
 */
using System.Diagnostics;
using System.Net;
using CalleLio.Logging;
using CalleLio.Utils;

namespace CalleLio.Linux.OpenService;

/// <summary>
/// 查找本机开放服务（媒体采集、学校绑定）。Windows 上服务把 exe、protocol 和 port 记在注册表
/// Software\Zeus\Rpc\MediaCaptureHTTP 下；Linux 上同样的记录写在
/// ~/.local/share/Velsatec/Zeus/Data/config.ini 的 [MediaCaptureHTTP] 节中，每行一个 "名称=值"。
/// </summary>
internal static class LinuxImplOpenServiceFinder
{
    private const string RecordSection = "[MediaCaptureHTTP]";

    /// <summary>
    /// 记录文件的路径，服务启动时写入
    /// </summary>
    public static string RecordFilePath => new VelsatecAiPathProvider("Zeus").GetConfigFilePath("config.ini");

    /// <summary>
    /// 记录中的 exe 进程正在运行时为 true
    /// </summary>
    public static Task<bool> GetServiceEnabledAsync()
    {
        return Task.Run(() =>
        {
            var exe = ReadRecord().GetValueOrDefault("exe");
            // A missing or blank exe entry counts as not running, without querying any processes.
            return !string.IsNullOrWhiteSpace(exe) && Process.GetProcessesByName(exe).Any();
        });
    }

    /// <summary>
    /// 形如 http://127.0.0.1:端口，协议只接受 http 和 https；没有有效记录时为 null
    /// </summary>
    public static Task<Uri?> GetServiceHostAsync()
    {
        return Task.Run(() =>
        {
            var record = ReadRecord();
            var protocol = record.GetValueOrDefault("protocol")?.ToLower();
            var port = record.GetValueOrDefault("port");
            if (protocol is not ("http" or "https") || string.IsNullOrWhiteSpace(port))
            {
                return null;
            }

            return new Uri($"{protocol}://{IPAddress.Loopback}:{port}");
        });
    }

    /// <summary>
    /// 读取 [MediaCaptureHTTP] 节到下一个节之间的键值；文件或节不存在时为空
    /// </summary>
    private static Dictionary<string, string> ReadRecord()
    {
        var record = new Dictionary<string, string>();
        try
        {
            var filePath = RecordFilePath;
            if (!File.Exists(filePath))
            {
                return record;
            }

            var lines = File.ReadAllLines(filePath).Select(x => x.Trim());
            // Lines are trimmed, so an indented header still matches. Lines are skipped up to the
            // header, the header itself is dropped, and reading stops at the next line starting
            // with '['. Only the first such section is read.
            foreach (var line in lines.SkipWhile(x => x != RecordSection).Skip(1).TakeWhile(x => !x.StartsWith('[')))
            {
                var index = line.IndexOf('=');
                // index > 0 skips lines that have no '=' and lines whose name is empty. A repeated
                // name keeps its last value.
                if (index > 0)
                {
                    record[line[..index].Trim()] = line[(index + 1)..].Trim();
                }
            }
        }
        catch (Exception e)
        {
            EsReporter.ReportExceptionAsync(["ServiceFinder", "OpenService"], $"读取本地开放服务记录失败，过程中发生异常 {e}");
        }

        return record;
    }
}
