/*
 * Lists contact persons by name and title. A tap offers an action sheet to call or e-mail the
 * person and opens the chosen tel: or mailto: URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using FM.Service;
using Xamarin.Forms;

namespace FMApp.PreventiveMaintenance.Views
{
    public class ContactPage : ContentPage
    {
        public ContactPage(List<MobileContactPerson> contactPersons)
        {
            Title = L.T("Contacts");
            var list = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)), ItemsSource = contactPersons };
            list.ItemTemplate.SetBinding(TextCell.TextProperty, new Binding(nameof(MobileContactPerson.Name)));
            list.ItemTemplate.SetBinding(TextCell.DetailProperty, new Binding(nameof(MobileContactPerson.Title)));
            list.ItemTapped += ContactTapped;
            Content = list;
        }

        async void ContactTapped(object sender, ItemTappedEventArgs e)
        {
            var contact = (MobileContactPerson)e.Item;
            // Keys are the visible action labels and values are the URIs to open; with neither a
            // phone number nor an e-mail address the sheet offers only Cancel.
            var options = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(contact.PhoneNumber))
            {
                // The label keeps the number as entered, while the URI has its spaces removed, so
                // "12 34" becomes tel:1234.
                options[L.T("Call") + " " + contact.PhoneNumber] = "tel:" + contact.PhoneNumber.Replace(" ", "");
            }
            if (!string.IsNullOrEmpty(contact.Email))
            {
                options[L.T("Send e-mail") + " " + contact.Email] = "mailto:" + contact.Email;
            }
            var option = await DisplayActionSheet(contact.Name, L.T("Cancel"), null, options.Keys.ToArray());
            // Cancel or dismissal returns a value that is not a key, so nothing is opened.
            if (option != null && options.ContainsKey(option))
            {
                Device.OpenUri(new Uri(options[option]));
            }
        }
    }
}
