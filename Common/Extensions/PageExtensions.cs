using System.Windows.Input;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Extensions
{
    public static class PageExtensions
    {
        /// <summary>Run when the title in the navigation bar is tapped.</summary>
        public static readonly BindableProperty ToolbarTitleCommandProperty = BindableProperty.CreateAttached("ToolbarTitleCommand", typeof(ICommand), typeof(PageExtensions), null);

        /// <summary>Makes the view model the page's binding context and lets it navigate from the page.</summary>
        public static void SetViewModel(this Page page, ViewModelBase viewModel)
        {
            page.BindingContext = viewModel;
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
            return page.GetToolbarTitleCommand() != null;
        }

        /// <summary>A toolbar item that closes the page with the command.</summary>
        public static ToolbarItem CreateCloseButton(this Page page, ICommand command)
        {
            return new ToolbarItem { Text = L.T("Close"), Icon = "Close.png", Command = command };
        }
    }
}
