/*
 * A section divider built around a header string: on Android it stacks a thin light-gray rule
 * above a dark-gray label, and on other platforms it shows only an upper-cased label in the card
 * secondary color.
 */
using Common.Utilities;
using Xamarin.Forms;

namespace FM.Controls
{
    public class Divider : StackLayout
    {
        public Divider(string header)
        {
            BackgroundColor = Color.Transparent;

            // Android
            if (Device.RuntimePlatform == Device.Android)
            {
                Padding = new Thickness(10, 20, 10, 10);

                // The 0.75-unit rule has a -15 horizontal margin, so it reaches 15 units into the
                // 10-unit side padding on each side and ends 5 units past the layout edges.
                Children.Add(new BoxView
                {
                    Margin = new Thickness(-15, 0),
                    BackgroundColor = Color.LightGray,
                    HeightRequest = 0.75,
                    VerticalOptions = LayoutOptions.Center
                });
                Children.Add(new Label
                {
                    Text = header,
                    TextColor = Color.DarkGray,
                    FontSize = CalbedexUtil.CardSecondarySize,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });

            }
            // Other platforms
            else
            {
                // The -15 bottom padding lets the content that follows sit 15 units higher.
                Padding = new Thickness(15, 35, 15, -15);

                // header.ToUpper() throws on a null header, while the Android branch passes null
                // through to the label.
                Children.Add(new Label
                {
                    Text = header.ToUpper(),
                    TextColor = CalbedexUtil.CardSecondaryColor,
                    FontSize = CalbedexUtil.CardSubheaderSize,
                    FontAttributes = FontAttributes.None
                });
            }
        }
    }
}
