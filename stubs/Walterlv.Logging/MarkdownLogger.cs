// Stand-in for Walterlv.Logging.Markdown (not served by NuGet): appends each entry as a Markdown list line to
// the info file, and errors to the error file as well.
namespace Walterlv.Logging.Markdown;

public class MarkdownLogger : ILogger
{
    private readonly FileInfo _infoFile;
    private readonly FileInfo _errorFile;
    private readonly string _lineEnd;
    private readonly object _locker = new();

    public MarkdownLogger(FileInfo info, FileInfo error, string lineEnd)
    {
        _infoFile = info;
        _errorFile = error;
        _lineEnd = lineEnd;
    }

    public void Message(string text) => Write(text, false);

    public void Error(string text) => Write(text, true);

    public void Error(string text, Exception exception) => Write($"{text}{_lineEnd}```{_lineEnd}{exception}{_lineEnd}```", true);

    private void Write(string text, bool isError)
    {
        var line = $"- [{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {text}{_lineEnd}";
        lock (_locker)
        {
            File.AppendAllText(_infoFile.FullName, line);
            if (isError)
            {
                File.AppendAllText(_errorFile.FullName, line);
            }
        }
    }
}
