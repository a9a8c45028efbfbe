using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>An action of a <see cref="BottomSheet"/>.</summary>
    public class BottomSheetButton
    {
        public string Text { get; set; }

        public string ImageSource { get; set; }

        public Color TintColor { get; set; } = Color.Default;

        /// <summary>Secondary actions are listed after the others.</summary>
        public bool IsSecondary { get; set; }

        public ICommand ButtonCommand { get; set; }
    }
}
