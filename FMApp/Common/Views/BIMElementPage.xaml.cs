/*
 * Shows a BIM element's base info and properties as two read-only form sections. Tapping a row
 * opens an action sheet that can copy the row's name and value to the clipboard, separated by a
 * tab. When the value forms a valid URL, the sheet can also open it in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Controls.Form;
using Common.Extensions;
using Common.Utilities;
using FM.Common.Controls;
using FM.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Common.Views
{
	// This is to custom make BIM element page in the case that a user clicks an element in AR that has no geometry attribute.
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BIMElementPage : ContentPage
	{
		// Custom constructor for FMApp
		public BIMElementPage(BIMElement bimElement)
		{
			InitializeComponent();

			// Sets the back-button title that pages pushed on top of this one will show.
			NavigationPage.SetBackButtonTitle(this, Language.Translate("Back"));

			SetupUI(bimElement);
		}

		void SetupUI(BIMElement bimElement)
		{
			FormSection section = new FormSection()
			{
				Title = L.T("Main data"),
			};
			// Each row's Clicked handler captures the property of its own loop iteration.
			foreach (var property in bimElement.BaseInfo)
			{
				section.Children.Add(new NavigateFormEntry(property.Name, property.Value)
				{
					CellAccessory = AccessoryType.None,
					Clicked = () => Entry_Clicked(property)
				});
			}
			
			FormSection propSection = new FormSection()
			{
				Title = L.T("Properties"),
			};
			foreach (var property in bimElement.Properties)
			{
				propSection.Children.Add(new NavigateFormEntry(property.Name, property.Value)
				{
					CellAccessory = AccessoryType.None,
					Clicked = () => Entry_Clicked(property)
				});
			}
			
			// Both sections replace the edit view's items, with main data shown before properties.
			EditView.UpdateItems(new List<FormSection>() { section, propSection });
		}
		
		void Entry_Clicked(BIMProperty kv)
		{
			ShowInfoOptions(this, kv);
		}
		
		/**
		 * Give user the opportunity to copy data from info related entries.
		 */
		public static async void ShowInfoOptions(Page page, BIMProperty kv) 
		{
			var key = kv.Name;
			var value = kv.Value;
			
			string copyText = L.T("Copy text");
			string openUrlText = L.T("Open in browser");

			List<string> optionList = new List<string>() { copyText };

			string urlValue = value.StartsWith("www.") ? "https://" + value : value;
			if (global::Common.Utilities.Utilities.IsValidUrl(urlValue))
				optionList.Add(openUrlText);

			string result = await page.DisplayActionSheet(key + ": " + value, 
				L.T("Cancel"),
				null,
				optionList.ToArray());

			if (result == copyText)
				global::Common.DependencyServices.DependencyServiceFactory.AppUtils.CopyToClipboard(key + "\t" + value);

			// This branch is reached only when the open option was added, which requires urlValue
			// to be a valid URL.
			if (result == openUrlText)
				Device.OpenUri(new System.Uri(urlValue));
		}
	}
}
