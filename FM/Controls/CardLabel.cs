/*
 * A Label for card subheaders: setting Header translates the text and applies platform styling,
 * upper-casing it and using the secondary color on iOS, and making it bold elsewhere.
 */
using Common.Utilities;
using Xamarin.Forms;

namespace FM.Controls
{
    public class CardLabel : Label
    {
        private string _header;
        public string Header
        {
            get { return _header; }
            set
            {
                // The stored header holds the translated text, so this compares the incoming raw
                // value against the translation, not against the last raw value.
                if (string.Equals(_header, value)) return;
                _header = L.T(value);
                OnPropertyChanged("Header");

                // The null-conditional keeps a null translated header from throwing on iOS.
                base.Text = (Device.RuntimePlatform == Device.iOS) ? _header?.ToUpper() : _header;

                base.TextColor = (Device.RuntimePlatform == Device.iOS) ? CalbedexUtil.CardSecondaryColor : CalbedexUtil.CardSubheaderColor;
                base.FontSize = CalbedexUtil.CardSubheaderSize;
                base.Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(0, -35, 0, 10) : new Thickness(0, -10, 0, 10);
                base.FontAttributes = (Device.RuntimePlatform == Device.iOS) ? FontAttributes.None : FontAttributes.Bold;
            }
        }

        public CardLabel()
        {
            // _header is still null during construction, so Text starts null on every platform;
            // the rest mirrors the styling the Header setter applies.
            Text = (Device.RuntimePlatform == Device.iOS) ? _header?.ToUpper() : _header;
            TextColor = (Device.RuntimePlatform == Device.iOS) ? CalbedexUtil.CardSecondaryColor : CalbedexUtil.CardSubheaderColor;
            FontSize = CalbedexUtil.CardSubheaderSize;
            Margin = (Device.RuntimePlatform == Device.iOS) ? new Thickness(0, -35, 0, 10) : new Thickness(0, -10, 0, 10);
            FontAttributes = (Device.RuntimePlatform == Device.iOS) ? FontAttributes.None : FontAttributes.Bold;
        }
    }
}
