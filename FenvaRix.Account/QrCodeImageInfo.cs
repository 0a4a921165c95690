/*
 * Pairs an optional file path with an optional barcode string for a QR code image.
 */
namespace FenvaRix.Account
{
    public class QrCodeImageInfo
    {
        public string? FilePath { get; set; }

        public string? BarCode { get; set; }
    }
}
