// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, which hosts the Forms application and maps the activity's lifecycle onto it.
using System;
using System.Linq;
using Android.Content;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		enum LifecycleState
		{
			Uninitialized,
			OnCreate,
			OnStart,
			OnResume,
			OnPause,
			OnStop,
			OnRestart,
			OnDestroy
		}

		Xamarin.Forms.Application _application;
		LifecycleState _currentState, _previousState;

		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Xamarin.Forms.Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Xamarin.Forms.Application.SetCurrentApplication(application);
			// Nothing goes on screen here: the activity gets no content view, and the layout pass
			// only sizes the elements and makes their renderers, whereas Xamarin.Forms builds its
			// platform and sets its layout as the activity's content.
			new LayoutPass(application, this);
			CheckForAppLink(Intent);
		}

		/// <summary>The back button goes to the top page (the last modal page, or else the main page); unhandled, it finishes the activity.</summary>
		public override void OnBackPressed()
		{
			Page root = _application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? _application?.MainPage;
			if (root == null || !root.SendBackButtonPressed())
				base.OnBackPressed();
		}

		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetState(LifecycleState.OnCreate);
		}

		protected override void OnStart()
		{
			base.OnStart();
			SetState(LifecycleState.OnStart);
		}

		protected override void OnResume()
		{
			base.OnResume();
			SetState(LifecycleState.OnResume);
		}

		protected override void OnPause()
		{
			base.OnPause();
			SetState(LifecycleState.OnPause);
		}

		protected override void OnStop()
		{
			base.OnStop();
			SetState(LifecycleState.OnStop);
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			SetState(LifecycleState.OnRestart);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SetState(LifecycleState.OnDestroy);
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			CheckForAppLink(intent);
		}

		void CheckForAppLink(Intent intent)
		{
			if (intent?.Action != Intent.ActionView || string.IsNullOrWhiteSpace(intent.DataString))
				return;
			_application?.SendOnAppLinkRequestReceived(new Uri(intent.DataString));
		}

		void SetState(LifecycleState state)
		{
			_previousState = _currentState;
			_currentState = state;
			if (_application == null)
				return;
			if (_previousState == LifecycleState.OnCreate && _currentState == LifecycleState.OnStart)
				_application.SendStart();
			else if (_previousState == LifecycleState.OnRestart && _currentState == LifecycleState.OnStart)
				_application.SendResume();
			else if (_previousState == LifecycleState.OnPause && _currentState == LifecycleState.OnStop)
				_application.SendSleep();
		}
	}
}
