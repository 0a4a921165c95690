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
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var installRoot = OperatingSystem.IsWindows()
            ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
            : appData;

        return new UpdateContext
        {
            UpdateType = updateType,
            ProduceName = "FenvaRix",
            ProduceDisplayName = "希沃课堂智能反馈系统",
            OtaAppKey = "<windows-ota-app-key>",
            AppPackageDirectory = AppContext.BaseDirectory,
            AppCurrentVersionDirectory = Path.Combine(installRoot, "Velsatec", "FenvaRix", "App"),
            ShortcutFile = OperatingSystem.IsWindows()
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "希沃课堂智能反馈系统.lnk")
                : Path.Combine(appData, "applications", "FenvaRix.desktop")
        };
    }
}
