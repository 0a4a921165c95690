namespace FenvaRix.Update;

/// <summary>
/// 更新上下文工厂
/// </summary>
public static class UpdateContextFactory
{
    /// <summary>
    /// 创建希沃观课的更新上下文：Windows 安装到 Program Files 并在公共桌面放快捷方式；
    /// 其他系统安装到本地应用数据目录，并在 applications 目录放 .desktop 启动项。
    /// </summary>
    public static UpdateContext CreateFenvaRixUpdateContext(UpdateType updateType)
    {
        // DoNotVerify: a folder that does not exist yet still gives its path, not an empty string.
        static string Folder(Environment.SpecialFolder folder) =>
            Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
        var appData = Folder(Environment.SpecialFolder.LocalApplicationData);
        var installRoot = OperatingSystem.IsWindows() ? Folder(Environment.SpecialFolder.ProgramFiles) : appData;

        return new UpdateContext
        {
            ProduceName = "FenvaRix",
            ProduceDisplayName = "希沃课堂智能反馈系统",
            OtaAppKey = "<windows-ota-app-key>",
            AppPackageDirectory = AppContext.BaseDirectory,
            AppCurrentVersionDirectory = Path.Combine(installRoot, "Velsatec", "FenvaRix", "App"),
            ShortcutFile = OperatingSystem.IsWindows()
                ? Path.Combine(Folder(Environment.SpecialFolder.CommonDesktopDirectory), "希沃课堂智能反馈系统.lnk")
                : Path.Combine(appData, "applications", "FenvaRix.desktop")
        };
    }
}
