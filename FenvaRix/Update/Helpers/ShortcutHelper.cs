/*
 * Creates a launcher entry for a program. It makes sure the shortcut's folder exists, then on
 * Windows drives the WScript.Shell COM object through late binding with dynamic to save a .lnk
 * file. On other systems it writes a .desktop text file instead. Both forms use the target's
 * folder as the working directory.
 */
namespace FenvaRix.Update.Helpers;

/// <summary>
/// 快捷方式工具
/// </summary>
public static class ShortcutHelper
{
    /// <summary>
    /// 创建指向 <paramref name="targetPath"/> 的快捷方式：Windows 上通过 WScript.Shell 写 .lnk，
    /// 其他系统写 freedesktop 的 .desktop 启动项。
    /// </summary>
    public static void CreateShortcut(string shortcutPath, string targetPath, string arguments, string description)
    {
        // shortcutPath must include a folder part; GetDirectoryName returns null for a bare root.
        Directory.CreateDirectory(Path.GetDirectoryName(shortcutPath)!);
        if (OperatingSystem.IsWindows())
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
            var shortcut = shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = arguments;
            shortcut.Description = description;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.Save();
            return;
        }

        // The raw string strips the closing quotes' indentation from every line, so entries start
        // in column 0, and the final blank line ends the file with a newline. Name comes from the
        // file name: FenvaRix.desktop gives Name=FenvaRix.
        File.WriteAllText(shortcutPath, $"""
            [Desktop Entry]
            Type=Application
            Name={Path.GetFileNameWithoutExtension(shortcutPath)}
            Comment={description}
            Exec="{targetPath}" {arguments}
            Path={Path.GetDirectoryName(targetPath)}
            Terminal=false

            """);
    }
}
