/*
 * Defines event-name strings passed as eventId to ReportEvent. Because they are const, callers
 * compile the values in, so changing one requires rebuilding every assembly that uses it.
 */
namespace FenvaRix.Friday;

public class FridayEventIds
{
    public const string AccountLog = "edge_box_account_log";
    public const string QrcodeLog = "edge_box_qrcode_log";
    public const string AccountLogout = "edge_box_account_logout";
    public const string Recheck = "edge_box_recheck";
    public const string StartQrcode = "edge_box_start_qrcode";
    public const string StartClick = "edge_box_start_click";
    public const string EndManual = "edge_box_end_manual";
    public const string EndAuto = "edge_box_end_auto";
    public const string EndDelayClick = "edge_box_delay_click";
    public const string EndQrcodeClick = "edge_box_qrcode_click";
}
