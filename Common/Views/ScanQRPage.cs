/*
 * A page that reads a QR code from the camera or from a typed prompt. It turns the text into an
 * object with the caller's parse function and raises QRScanned with that result. Scanner events
 * are moved to the main thread before parsing. Toolbar items toggle the flash, open the typed
 * prompt when ShowManualButton is set, and pop the modal stack when IsModal is set. The page never
 * closes itself after a read.
 */
using System;
using Xamarin.Forms;
using Common.Controls;
using Common.Utilities;

namespace Common.Views
{
    public class ScanQRPage : ContentPage
    {
        readonly Func<string, object> Parse;

        public ScanQRPage(Func<string, object> parse, ScanQRPageOptions options)
        {
            Parse = parse;
            Title = L.T("Scan QR code");

            Scanner = new QrScannerView { AutomationId = "QrScanner", VerticalOptions = LayoutOptions.FillAndExpand };
            // QrScanned can arrive off the UI thread, so parsing and the QRScanned handlers run on
            // the main thread.
            Scanner.QrScanned += (sender, text) => Device.BeginInvokeOnMainThread(() => OnCodeRead(text));

            Content = new StackLayout
            {
                Children =
                {
                    Scanner,
                    new Label { Text = options.InfoText, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10) }
                }
            };

            ToolbarItems.Add(new ToolbarItem { Text = L.T("Flash"), Order = ToolbarItemOrder.Primary, Command = new Command(Scanner.ToggleFlash) });
            if (options.ShowManualButton)
                ToolbarItems.Add(new ToolbarItem { Text = L.T("Enter code"), Order = ToolbarItemOrder.Primary, Command = new Command(EnterCode) });
            if (options.IsModal)
                ToolbarItems.Add(new ToolbarItem { Text = L.T("Cancel"), Order = ToolbarItemOrder.Primary, Command = new Command(() => Navigation.PopModalAsync()) });
        }

        public event EventHandler<object> QRScanned;

        public QrScannerView Scanner { get; }

        async void EnterCode()
        {
            var text = await DisplayPromptAsync(L.T("Enter code"), L.T("Type the text of the QR code"), L.T("OK"), L.T("Cancel"));
            // A cancelled prompt (null) or blank text is ignored. Otherwise surrounding spaces are
            // trimmed before parsing, so "  AB12 " is parsed as "AB12".
            if (!string.IsNullOrWhiteSpace(text))
                OnCodeRead(text.Trim());
        }

        void OnCodeRead(string text)
        {
            // Whatever Parse returns, null included, is passed to the handlers as is.
            QRScanned?.Invoke(this, Parse(text));
        }
    }
}
