// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// the state of a login QR code.
namespace Sytazo.Net.WebServices.Account.Velsatec.QrCode;

/// <summary>
/// The state of a login QR code, as the service reports it.
/// </summary>
public enum QrState
{
    /// <summary>
    /// Waiting to be scanned.
    /// </summary>
    Ok,

    /// <summary>
    /// Scanned, waiting for the user to confirm.
    /// </summary>
    Scanned,

    /// <summary>
    /// Confirmed: signed in, the token is issued.
    /// </summary>
    Logined,

    /// <summary>
    /// No longer usable (expired).
    /// </summary>
    Disabled,

    /// <summary>
    /// The service could not be reached.
    /// </summary>
    NetworkError,

    /// <summary>
    /// The user cancelled on the phone.
    /// </summary>
    AccountCancel,

    /// <summary>
    /// The service failed (for example an unknown code).
    /// </summary>
    ServiceError,
}
