using Common.Controls;
using Common.Controls.AutoCompleteTextView;
using Common.Models;
using Common.Pages;
using Common.Utilities;
using Common.ViewModels;
using FFImageLoading;
using System;
using Common.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FMApp.Common.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DrawingPage : ExtendedContentPage
	{
		public DrawingPage()
		{
			InitializeComponent();
			Title = PageTitle;
			
			IOSSwipeBackEnabled = false;

			ButtonsPadding = CalbedexUtil.IPhoneXVerticalOffset;
		}


		protected override void OnAppearing()
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				TranslationY = CalbedexUtil.AndroidTopOffset;
			}

			base.OnAppearing();


			DrawingSelectionTappedCommand = new Command(DrawingSelectionTappedCommandAction);		
		}


		private async void BackButton_OnButtonClicked(object sender, EventArgs e)
		{
			try
			{

				if (!HasImages)
				{
					await CalbedexUtil.ShowToast(CalbedexUtil.NoDrawingsToBrowseMessage);
					return;
				}



				var vm = BindingContext as DrawingPageViewModel;
				vm?.OnLeavePage();

				Navigation.RemovePage(this);

			}
			catch (Exception ex)
			{
				Console.WriteLine();
			}
		}

	}
}
