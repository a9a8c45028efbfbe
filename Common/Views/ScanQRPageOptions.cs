namespace Common.Views
{
    public class ScanQRPageOptions
    {
        /// <summary>The text shown over the camera picture.</summary>
        public string InfoText { get; set; }

        /// <summary>The page is shown modally and has a cancel button.</summary>
        public bool IsModal { get; set; }

        /// <summary>A button lets the user type the code.</summary>
        public bool ShowManualButton { get; set; } = true;
    }
}
