// Stands in for Xamarin.Forms: Application (current application, main page, modal stack, lifecycle, resources, persisted properties).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	public interface IDeserializer
	{
		Task<IDictionary<string, object>> DeserializePropertiesAsync();

		Task SerializePropertiesAsync(IDictionary<string, object> properties);
	}

	/// <summary>Keeps Application.Properties in the file "PropertyStore.forms" of the platform's user store
	/// (Device.PlatformServices.GetUserStoreForApplication), written with a DataContractSerializer as Xamarin.Forms does on Android.</summary>
	public class Deserializer : IDeserializer
	{
		const string PropertyStoreFile = "PropertyStore.forms";

		public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IIsolatedStorageFile store = Device.PlatformServices.GetUserStoreForApplication();
			if (!await store.GetFileExistsAsync(PropertyStoreFile).ConfigureAwait(false))
				return null;
			using (Stream stream = await store.OpenFileAsync(PropertyStoreFile, FileMode.Open, FileAccess.Read).ConfigureAwait(false))
			using (XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
			{
				if (stream.Length == 0)
					return null;
				try
				{
					var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
					return (IDictionary<string, object>)dcs.ReadObject(reader);
				}
				catch (Exception e)
				{
					Log.Warning("Application", "Could not deserialize properties: " + e.Message);
				}
			}
			return null;
		}

		public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			properties = new Dictionary<string, object>(properties);
			IIsolatedStorageFile store = Device.PlatformServices.GetUserStoreForApplication();
			using (Stream stream = await store.OpenFileAsync(PropertyStoreFile, FileMode.Create, FileAccess.ReadWrite).ConfigureAwait(false))
			using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
			{
				var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
				dcs.WriteObject(writer, properties);
				writer.Flush();
			}
		}
	}
}

namespace Xamarin.Forms
{
	public interface IApplicationController
	{
		void SetAppIndexingProvider(IAppIndexingProvider appIndexing);
	}

	public interface IAppIndexingProvider
	{
	}

	public partial class Application : Element, IResourcesProvider, IApplicationController
	{
		static Application s_current;
		Task<IDictionary<string, object>> _propertiesTask;
		bool _isSaving;
		bool _saveAgain;
		bool _started;
		Page _mainPage;
		ResourceDictionary _resources;

		public Application()
		{
			NavigationProxy = new NavigationImpl(this);
			SetCurrentApplication(this);
		}

		public static Application Current
		{
			get => s_current;
			set
			{
				if (s_current == value)
					return;
				s_current = value;
			}
		}

		public Page MainPage
		{
			get => _mainPage;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				if (_mainPage == value)
					return;
				OnPropertyChanging();
				Page previous = _mainPage;
				if (previous != null)
				{
					if (_started && NavigationProxy.ModalStack.Count == 0)
						previous.SendDisappearing();
					RemoveLogicalChild(previous);
				}
				_mainPage = value;
				AddLogicalChild(_mainPage);
				_mainPage.NavigationProxy.Inner = NavigationProxy;
				OnPropertyChanged();
				if (_started && NavigationProxy.ModalStack.Count == 0)
					_mainPage.SendAppearing();
			}
		}

		public IDictionary<string, object> Properties
		{
			get
			{
				if (_propertiesTask == null)
					_propertiesTask = GetPropertiesAsync();
				return _propertiesTask.Result;
			}
		}

		public ResourceDictionary Resources
		{
			get => _resources ??= new ResourceDictionary();
			set
			{
				if (_resources == value)
					return;
				OnPropertyChanging();
				_resources = value;
				OnResourcesChanged();
				OnPropertyChanged();
			}
		}

		bool IResourcesProvider.IsResourcesCreated => _resources != null;

		internal NavigationProxy NavigationProxy { get; }

		public event EventHandler<ModalPoppedEventArgs> ModalPopped;

		public event EventHandler<ModalPoppingEventArgs> ModalPopping;

		public event EventHandler<ModalPushedEventArgs> ModalPushed;

		public event EventHandler<ModalPushingEventArgs> ModalPushing;

		public event EventHandler<Page> PageAppearing;

		public event EventHandler<Page> PageDisappearing;

		internal event EventHandler PopCanceled;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetCurrentApplication(Application value) => Current = value;

		/// <summary>
		/// The provider is not kept in this stub, unlike Xamarin.Forms, which stores it.
		/// </summary>
		void IApplicationController.SetAppIndexingProvider(IAppIndexingProvider appIndexing)
		{
		}

		public async Task SavePropertiesAsync()
		{
			if (Device.IsInvokeRequired)
				Device.BeginInvokeOnMainThread(async () => await SetPropertiesAsync());
			else
				await SetPropertiesAsync();
		}

		public void Quit() => Device.PlatformServices.QuitApplication();

		protected virtual void OnAppLinkRequestReceived(Uri uri)
		{
		}

		protected override void OnParentSet() => throw new InvalidOperationException("Setting a Parent on Application is invalid.");

		protected virtual void OnResume()
		{
		}

		protected virtual void OnSleep()
		{
		}

		protected virtual void OnStart()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendResume() => OnResume();

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendSleep()
		{
			OnSleep();
			SavePropertiesAsync().ContinueWith(t => Log.Warning("Application", "Could not save properties: " + t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public Task SendSleepAsync()
		{
			OnSleep();
			return SavePropertiesAsync();
		}

		/// <summary>Starts the application: OnStart, then the top page (the last modal page, or else MainPage) appears. Pages set afterwards appear when set.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SendStart()
		{
			OnStart();
			_started = true;
			(NavigationProxy.ModalStack.LastOrDefault() ?? MainPage)?.SendAppearing();
		}

		internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);

		internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

		static IDeserializer s_defaultDeserializer;

		/// <summary>
		/// With no IDeserializer registered, Xamarin.Forms logs a warning and gives empty
		/// properties. This stub instead falls back to its own Deserializer, so properties are read
		/// from and saved to the user store.
		/// </summary>
		static IDeserializer GetDeserializer() => DependencyService.Get<IDeserializer>() ?? (s_defaultDeserializer ??= new Deserializer());

		async Task<IDictionary<string, object>> GetPropertiesAsync()
		{
			IDictionary<string, object> properties = await GetDeserializer().DeserializePropertiesAsync().ConfigureAwait(false);
			// The app writes settings from background work too, while the main thread saves them.
			return new ConcurrentDictionary<string, object>(properties ?? new Dictionary<string, object>(4));
		}

		async Task SetPropertiesAsync()
		{
			if (_isSaving)
			{
				_saveAgain = true;
				return;
			}
			_isSaving = true;
			try
			{
				await GetDeserializer().SerializePropertiesAsync(Properties);
				if (_saveAgain)
				{
					_saveAgain = false;
					await GetDeserializer().SerializePropertiesAsync(Properties);
				}
			}
			finally
			{
				_isSaving = false;
			}
		}

		sealed class NavigationImpl : NavigationProxy
		{
			readonly Application _owner;
			readonly List<Page> _modalStack = new List<Page>();

			public NavigationImpl(Application owner) => _owner = owner;

			protected override IReadOnlyList<Page> GetModalStack() => _modalStack.ToList();

			protected override Task OnPushAsync(Page page, bool animated) =>
				throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

			protected override Task<Page> OnPopAsync(bool animated) =>
				throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");

			protected override Task OnPopToRootAsync(bool animated) =>
				throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

			protected override IReadOnlyList<Page> GetNavigationStack() => new Page[0];

			protected override Task<Page> OnPopModal(bool animated)
			{
				if (_modalStack.Count == 0)
					throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
				Page modal = _modalStack[_modalStack.Count - 1];
				var args = new ModalPoppingEventArgs(modal);
				_owner.ModalPopping?.Invoke(_owner, args);
				if (args.Cancel)
				{
					_owner.PopCanceled?.Invoke(_owner, EventArgs.Empty);
					return Task.FromResult<Page>(null);
				}
				_modalStack.RemoveAt(_modalStack.Count - 1);
				if (_owner._started)
					modal.SendDisappearing();
				_owner.RemoveLogicalChild(modal);
				if (_owner._started)
					(_modalStack.LastOrDefault() ?? _owner.MainPage)?.SendAppearing();
				_owner.ModalPopped?.Invoke(_owner, new ModalPoppedEventArgs(modal));
				return Task.FromResult(modal);
			}

			protected override Task OnPushModal(Page modal, bool animated)
			{
				_owner.ModalPushing?.Invoke(_owner, new ModalPushingEventArgs(modal));
				Page previous = _modalStack.LastOrDefault() ?? _owner.MainPage;
				if (_owner._started)
					previous?.SendDisappearing();
				_modalStack.Add(modal);
				_owner.AddLogicalChild(modal);
				modal.NavigationProxy.Inner = this;
				if (_owner._started)
					modal.SendAppearing();
				_owner.ModalPushed?.Invoke(_owner, new ModalPushedEventArgs(modal));
				return Task.CompletedTask;
			}
		}
	}
}
