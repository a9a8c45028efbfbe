/*
 * The popup form of TablePage: a menu-style FormView and a gray footer inside a centered frame.
 * The table is filled from GetListItems whenever the binding context changes or SetListItems is
 * called. AddCloseButton appends a button below the footer that removes this popup, animated
 * unless told otherwise. Closed is raised only after that removal finishes.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Common.Controls.Form;

namespace Common.Views
{
    public abstract class TablePopupPage : PopupPage
    {
        readonly Label footer = new Label { Margin = new Thickness(15, 10), TextColor = Color.Gray };
        readonly StackLayout layout;

        protected TablePopupPage()
        {
            Table = new FormView { Intent = TableIntent.Menu };
            layout = new StackLayout { Spacing = 0, Children = { Table, footer } };
            Content = new Frame { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(20), Content = layout };
        }

        public event EventHandler Closed;

        public FormView Table { get; }

        public string TableFooterText
        {
            get => footer.Text;
            set => footer.Text = value;
        }

        protected abstract List<FormSection> GetListItems();

        public void SetListItems()
        {
            Table.Items = GetListItems();
        }

        public void AddCloseButton(string text, bool animate = true)
        {
            var button = new Button { Text = text };
            button.Clicked += async (sender, e) =>
            {
                await PopupNavigation.Instance.RemovePageAsync(this, animate);
                // Handlers run once the popup is already off the popup stack.
                Closed?.Invoke(this, EventArgs.Empty);
            };
            // Each call appends one more button, so calling it twice shows two close buttons.
            layout.Children.Add(button);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reloading here lets the sections depend on the new binding context.
            SetListItems();
        }
    }
}
