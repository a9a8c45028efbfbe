/*
 * Shows a form as a TableView in form mode, rebuilding its whole TableRoot from a list of
 * FormSection objects plus an optional header view and footer view. Setting Items subscribes to
 * PropertyChanged on every entry of every section, so a change to an entry's Visible rebuilds the
 * table and hidden entries drop out without a new list. Header changes go through UpdateHeader,
 * which produces HeaderElement; footer changes only rebuild. Nothing is built in the constructor,
 * so the table stays empty until Items, Header, HeaderTemplate or Footer is first set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    public class FormView : TableView
    {
        /// <summary>
        /// The default value creator gives each form its own empty list without raising the change
        /// callback. Every later assignment of Items is routed into UpdateItems.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(List<FormSection>), typeof(FormView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FormView)bindable).UpdateItems((List<FormSection>)newValue), defaultValueCreator: bindable => new List<FormSection>());
        public static readonly BindableProperty HasFabProperty = BindableProperty.Create(nameof(HasFab), typeof(bool), typeof(FormView), false);
        public static readonly BindableProperty HasMarginProperty = BindableProperty.Create(nameof(HasMargin), typeof(bool), typeof(FormView), true);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(FormView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FormView)bindable).UpdateHeader());
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(FormView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FormView)bindable).UpdateHeader());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(View), typeof(FormView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((FormView)bindable).UpdateFooter());

        /// <summary>
        /// Holds the entries currently subscribed to, so UpdateItems can unsubscribe exactly those
        /// before subscribing to a new set.
        /// </summary>
        readonly List<FormEntry> observedEntries = new List<FormEntry>();

        public FormView()
        {
            Intent = TableIntent.Form;
        }

        public List<FormSection> Items
        {
            get => (List<FormSection>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public bool HasFab
        {
            get => (bool)GetValue(HasFabProperty);
            set => SetValue(HasFabProperty, value);
        }

        public bool HasMargin
        {
            get => (bool)GetValue(HasMarginProperty);
            set => SetValue(HasMarginProperty, value);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public View Footer
        {
            get => (View)GetValue(FooterProperty);
            set => SetValue(FooterProperty, value);
        }

        public View HeaderElement { get; private set; }

        /// <summary>
        /// Given a list other than the current Items, it only assigns Items and returns. That
        /// assignment fires the change callback, which calls back here with the now-equal list and
        /// does the real work.
        /// </summary>
        public void UpdateItems(List<FormSection> items)
        {
            if (Items != items)
            {
                Items = items;
                return;
            }

            // Unsubscribing every old entry first means a removed entry no longer triggers
            // rebuilds. An entry in both the old and the new list ends up subscribed exactly once.
            foreach (var entry in observedEntries)
                entry.PropertyChanged -= Entry_PropertyChanged;
            observedEntries.Clear();
            if (items != null)
            {
                // Flattens the children of all sections. A null list skips subscribing, and the
                // rebuild then shows only the header and footer.
                observedEntries.AddRange(items.SelectMany(x => x.Children));
                foreach (var entry in observedEntries)
                    entry.PropertyChanged += Entry_PropertyChanged;
            }
            BuildRoot();
        }

        /// <summary>
        /// Only a Visible change rebuilds; all other entry property changes are ignored.
        /// </summary>
        void Entry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FormEntry.Visible))
                BuildRoot();
        }

        // The header and the footer show as the form's first and last cells.
        void BuildRoot()
        {
            var root = new TableRoot();
            if (HeaderElement != null)
                root.Add(new TableSection("") { new ViewCell { View = HeaderElement } });
            foreach (var section in Items ?? Enumerable.Empty<FormSection>())
            {
                // A null section title becomes an empty section header.
                var tableSection = new TableSection(section.Title ?? "");
                // Only entries whose Visible is true are added. A section with every entry hidden
                // is still added, as an empty section with its title.
                foreach (var entry in section.Children.Where(x => x.Visible))
                    tableSection.Add(entry.Cell);
                root.Add(tableSection);
            }
            if (Footer != null)
                root.Add(new TableSection("") { new ViewCell { View = Footer } });
            // Replacing Root swaps every cell at once, so each visibility change costs a full
            // rebuild.
            Root = root;
        }

        void UpdateHeader()
        {
            // Detaches the previous header before a new one takes its place.
            if (HeaderElement != null)
                HeaderElement.Parent = null;

            // A template wins: its content is created fresh and gets Header as its binding
            // context. Without a template, Header is used only if it is a View; otherwise no
            // header is shown.
            var header = HeaderTemplate != null ? (View)HeaderTemplate.CreateContent() : Header as View;
            if (header != null)
            {
                header.Parent = this;
                if (HeaderTemplate != null)
                    header.BindingContext = Header;
            }
            HeaderElement = header;
            BuildRoot();
        }

        void UpdateFooter()
        {
            // BuildRoot reads Footer directly, so a rebuild is all a footer change needs.
            BuildRoot();
        }
    }
}
