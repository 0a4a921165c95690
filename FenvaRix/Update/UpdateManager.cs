using FenvaRix.Update.Helpers;

namespace FenvaRix.Update;

/// <summary>
/// 执行一个更新步骤：安装、OTA 升级或卸载
/// </summary>
public class UpdateManager
{
    private readonly UpdateType _updateType;

    public UpdateManager(UpdateType updateType)
    {
        _updateType = updateType;
        CustomContext = UpdateContextFactory.CreateFenvaRixUpdateContext(updateType);
    }

    /// <summary>
    /// 执行所用的上下文，默认由 <see cref="UpdateContextFactory"/> 按类型创建，可在执行前替换
    /// </summary>
    public UpdateContext CustomContext { get; set; }

    /// <summary>
    /// 执行更新步骤。<see cref="UpdateType.Production"/> 没有要执行的步骤。
    /// </summary>
    public void Execute()
    {
        switch (_updateType)
        {
            case UpdateType.Install:
                CopyPackage();
                ShortcutHelper.CreateShortcut(CustomContext.ShortcutFile, CustomContext.AppStartupFile, string.Empty,
                    CustomContext.ProduceDisplayName);
                break;
            case UpdateType.OTA:
                CopyPackage();
                break;
            case UpdateType.Uninstall:
                // File.Delete does not treat a missing shortcut file as an error. The Exists check
                // keeps Directory.Delete from throwing when the install directory is already gone.
                File.Delete(CustomContext.ShortcutFile);
                if (Directory.Exists(CustomContext.AppCurrentVersionDirectory))
                    Directory.Delete(CustomContext.AppCurrentVersionDirectory, true);
                break;
        }
    }

    /// <summary>
    /// 把安装包目录的文件复制到安装目录。每个文件先写成临时文件再改名替换，
    /// 正在运行的旧版本仍读它已打开的旧文件。
    /// </summary>
    private void CopyPackage()
    {
        var source = CustomContext.AppPackageDirectory;
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            // The package's subfolders are kept, so Source/x/y.dll is copied to App/x/y.dll.
            var target = Path.Combine(CustomContext.AppCurrentVersionDirectory, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target + ".new", true);
            // Overwriting the target by a move replaces it in one rename. If the copy fails first,
            // the old target is left as it was.
            File.Move(target + ".new", target, true);
        }
    }
}
