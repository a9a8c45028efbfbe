/*
 * Full-screen camera page that yields one photo, either taken with the shutter or chosen from the
 * photo picker, and reports it through Finished without closing itself. Cancel and the hardware
 * back button both go to Close. Close runs the supplied command or, when none was given, pops the
 * modal page.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace FMApp.Views
{
    public class AddSinglePhotoPage : ContentPage
    {
        public event EventHandler<PhotoFile> Finished;

        readonly ICommand closeCommand;

        public AddSinglePhotoPage(ICommand closeCommand)
        {
            this.closeCommand = closeCommand;
            Title = L.T("Take photo");
            BackgroundColor = Color.Black;

            var preview = new CameraPreview { VerticalOptions = LayoutOptions.FillAndExpand };
            preview.PhotoTaken += (sender, photo) => Finished?.Invoke(this, photo);

            var shutter = new CameraShutterButton { AutomationId = "TakePhotoButton", HorizontalOptions = LayoutOptions.Center, Command = new Command(preview.TakePhoto) };

            var gallery = new Button { Text = L.T("Choose photo"), TextColor = Color.White, HorizontalOptions = LayoutOptions.Start };
            gallery.Clicked += (sender, e) => DependencyServiceFactory.PhotoUtil.ShowPhotoPicker(photos =>
            {
                // An empty pick raises nothing, and when several photos are picked only the first
                // is used.
                if (photos.Any())
                    Finished?.Invoke(this, photos.First());
            });

            var close = new Button { Text = L.T("Cancel"), TextColor = Color.White, HorizontalOptions = LayoutOptions.End };
            close.Clicked += (sender, e) => Close();

            // All three buttons share the grid's single cell and are kept apart by their Start,
            // Center and End alignment.
            var buttons = new Grid { Padding = 10 };
            buttons.Children.Add(gallery);
            buttons.Children.Add(shutter);
            buttons.Children.Add(close);

            Content = new StackLayout { Spacing = 0, Children = { preview, buttons } };
        }

        void Close()
        {
            if (closeCommand != null)
                closeCommand.Execute(null);
            else
                Navigation.PopModalAsyncFixed();
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            // Returning true stops the default back navigation, so only Close decides how the page
            // leaves.
            return true;
        }
    }
}
