// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// a new login QR code, and its state when polled.
namespace Sytazo.Net.WebServices.Account.Velsatec.QrCode;

/// <summary>
/// A new login QR code: the code text and its image (PNG, Base64).
/// </summary>
public class QrCodeTicket
{
    public string BarCode { get; init; } = "";

    public string Image { get; init; } = "";
}

/// <summary>
/// The state of a login QR code; once <see cref="QrState.Logined"/>, the token of the signed-in account.
/// </summary>
public class QrCodeStatus
{
    public QrState State { get; init; }

    public string? Token { get; init; }
}
