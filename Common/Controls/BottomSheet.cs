/*
 * Popup page that lists buttons at the bottom of the screen, primary ones first and secondary ones
 * after, each group in its given order. A tap closes the sheet and only then runs the button's
 * command with a null parameter. A button without a command just closes the sheet.
 */
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Common.Controls
{
    public class BottomSheet : PopupPage
    {
        public BottomSheet(List<BottomSheetButton> buttons)
        {
            var layout = new StackLayout { VerticalOptions = LayoutOptions.End, BackgroundColor = Color.White };
            foreach (var sheetButton in buttons.Where(x => !x.IsSecondary).Concat(buttons.Where(x => x.IsSecondary)))
            {
                var button = new Button { Text = sheetButton.Text, TextColor = sheetButton.TintColor, ImageSource = sheetButton.ImageSource };
                button.Clicked += async (sender, e) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    sheetButton.ButtonCommand?.Execute(null);
                };
                layout.Children.Add(button);
            }
            Content = layout;
        }
    }
}
