/*
 * Holds the state of the QR-code login panel: the QR image, a loading flag, a scanned flag and the
 * exception prompt from LoginPartViewModel. Reset nulls the image and clears every flag and the
 * message, so the panel starts empty until a new code is assigned.
 */
using Avalonia.Media;

namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 扫码登录的视图模型。
/// </summary>
public class QrCodeLoginViewModel : LoginPartViewModel
{
    private IImage? _qrCodeImage;
    private bool _isLoadingVisible;
    private bool _isScanned;

    /// <summary>
    /// 二维码图片。
    /// </summary>
    public IImage? QrCodeImage
    {
        get => _qrCodeImage;
        set => SetProperty(ref _qrCodeImage, value);
    }

    /// <summary>
    /// 二维码是否正在加载。
    /// </summary>
    public bool IsLoadingVisible
    {
        get => _isLoadingVisible;
        set => SetProperty(ref _isLoadingVisible, value);
    }

    /// <summary>
    /// 二维码是否已被扫描（扫描后直到登录成功）。
    /// </summary>
    public bool IsScanned
    {
        get => _isScanned;
        set => SetProperty(ref _isScanned, value);
    }

    /// <summary>
    /// 重置为初始状态。
    /// </summary>
    public void Reset()
    {
        QrCodeImage = null;
        IsLoadingVisible = false;
        // Cleared together with the image so a new code is not shown as already scanned.
        IsScanned = false;
        IsExceptionVisible = false;
        ExceptionMessage = null;
    }
}
