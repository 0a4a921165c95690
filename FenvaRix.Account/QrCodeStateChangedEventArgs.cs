/*
 * Event arguments that convert a web-service QrState into the local QrCodeState enum once, in the
 * constructor, and expose it as a read-only value.
 */
using Sytazo.Net.WebServices.Account.Velsatec.QrCode;

namespace FenvaRix.Account
{
    public class QrCodeStateChangedEventArgs:EventArgs
    {
        public QrCodeStateChangedEventArgs(QrState state)
        {
            // Each listed QrState maps to the QrCodeState of the same name; any other value, such
            // as an unlisted integer cast to QrState, becomes Unknown.
            State = state switch {
                QrState.Ok => QrCodeState.Ok,
                QrState.Scanned => QrCodeState.Scanned,
                QrState.Logined => QrCodeState.Logined,
                QrState.Disabled => QrCodeState.Disabled,
                QrState.NetworkError => QrCodeState.NetworkError,
                QrState.AccountCancel => QrCodeState.AccountCancel,
                QrState.ServiceError => QrCodeState.ServiceError,
                _ => QrCodeState.Unknown
            };
        }
        public QrCodeState State { get; }
    }
}
