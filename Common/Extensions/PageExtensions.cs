/*
 * Provides helpers that bind a view model to a page, store an optional command for the toolbar
 * title, and build a localized close button.
 */
using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class PageExtensions
    {
        public static readonly BindableProperty ToolbarTitleCommandProperty = BindableProperty.CreateAttached("ToolbarTitleCommand", typeof(ICommand), typeof(PageExtensions), null);

        public static void SetViewModel(this Page page, ViewModelBase viewModel)
        {
            page.BindingContext = viewModel;
            // Besides setting BindingContext, the view model is handed the page's Navigation
            // object.
            viewModel.Navigation = page.Navigation;
        }

        public static void SetToolbarTitleCommand(this Page page, ICommand command)
        {
            page.SetValue(ToolbarTitleCommandProperty, command);
        }

        public static ICommand GetToolbarTitleCommand(this Page page)
        {
            return (ICommand)page.GetValue(ToolbarTitleCommandProperty);
        }

        public static bool HasToolbarTitleCommand(this Page page)
        {
            // The property default is null, so this is true only once a command has been set.
            return page.GetToolbarTitleCommand() != null;
        }

        public static ToolbarItem CreateCloseButton(this Page page, ICommand command)
        {
            // The text goes through L.T for the current language, and the icon is Close.png.
            return new ToolbarItem { Text = L.T("Close"), Icon = "Close.png", Command = command };
        }
    }
}
