/*
 * Settings for ScanQRPage; the manual-entry button stays on unless cleared.
 */
namespace Common.Views
{
    public class ScanQRPageOptions
    {
        public string InfoText { get; set; }

        public bool IsModal { get; set; }

        public bool ShowManualButton { get; set; } = true;
    }
}
