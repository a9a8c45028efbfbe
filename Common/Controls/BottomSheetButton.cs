/*
 * Describes one BottomSheet button; TintColor defaults to Color.Default, and IsSecondary moves the
 * button after all primary ones.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Controls
{
    public class BottomSheetButton
    {
        public string Text { get; set; }

        public string ImageSource { get; set; }

        public Color TintColor { get; set; } = Color.Default;

        public bool IsSecondary { get; set; }

        public ICommand ButtonCommand { get; set; }
    }
}
