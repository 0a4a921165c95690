// Stand-in for Walterlv.Logging (not served by NuGet): the ILogger interface the program logs through.
namespace Walterlv.Logging;

/// <summary>
/// A logger that takes plain messages and errors.
/// </summary>
public interface ILogger
{
    void Message(string text);

    void Error(string text);

    void Error(string text, Exception exception);
}
