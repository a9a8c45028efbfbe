/*
 * An abstract base for pages that show a menu-style FormView above a gray footer label. Subclasses
 * supply the sections in GetListItems. The sections are loaded into the table each time the
 * binding context changes or SetListItems is called. AddCloseButton adds a toolbar item that pops
 * the modal stack when anything is on it and otherwise pops the navigation stack.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Controls.Form;

namespace Common.Views
{
    public abstract class TablePage : ContentPage
    {
        readonly Label footer = new Label { Margin = new Thickness(15, 10), TextColor = Color.Gray };

        protected TablePage()
        {
            Table = new FormView { Intent = TableIntent.Menu };
            MainStackLayout = new MR.Gestures.StackLayout { Spacing = 0, Children = { Table, footer } };
            Content = MainStackLayout;
        }

        public FormView Table { get; }

        public MR.Gestures.StackLayout MainStackLayout { get; }

        public string TableFooterText
        {
            get => footer.Text;
            set => footer.Text = value;
        }

        /// <summary>
        /// Called again on every reload, so it should build the sections from current state each
        /// time.
        /// </summary>
        protected abstract List<FormSection> GetListItems();

        public void SetListItems()
        {
            Table.Items = GetListItems();
        }

        public void AddCloseButton(string text)
        {
            ToolbarItems.Add(new ToolbarItem
            {
                Text = text,
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    // Any modal page on the stack makes this item pop a modal, even when the page
                    // is not itself the one shown modally.
                    if (Navigation.ModalStack.Any())
                        Navigation.PopModalAsync();
                    else
                        Navigation.PopAsync();
                })
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reloading here lets the sections depend on the new binding context.
            SetListItems();
        }
    }
}
