// Stands in for Xamarin.Forms: Device and IPlatformServices. The platform half sets Device.PlatformServices; without one, a default runs
// main-thread work on one dedicated dispatcher thread that carries its own SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	public interface IPlatformServices
	{
		bool IsInvokeRequired { get; }

		string RuntimePlatform { get; }

		void BeginInvokeOnMainThread(Action action);

		Assembly[] GetAssemblies();

		string GetHash(string input);

		string GetMD5Hash(string input);

		double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes);

		Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken);

		IIsolatedStorageFile GetUserStoreForApplication();

		void OpenUriAction(Uri uri);

		void StartTimer(TimeSpan interval, Func<bool> callback);

		void QuitApplication();

		SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint);
	}

	public interface IIsolatedStorageFile
	{
		Task CreateDirectoryAsync(string path);

		Task<bool> GetDirectoryExistsAsync(string path);

		Task<bool> GetFileExistsAsync(string path);

		Task<DateTimeOffset> GetLastWriteTimeAsync(string path);

		Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access);

		Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share);
	}

	/// <summary>The platform services used until a platform sets its own: main-thread work runs in order on one dedicated thread
	/// ("Xamarin.Forms main") whose SynchronizationContext posts back to it, timers post their callbacks there, and the user store is
	/// the folder <see cref="StorePath"/> (by default the local application-data folder). A platform may derive from it and override
	/// the main thread (IsInvokeRequired, BeginInvokeOnMainThread), RuntimePlatform, OpenUriAction and QuitApplication.</summary>
	public class DefaultPlatformServices : IPlatformServices
	{
		sealed class MainThreadContext : SynchronizationContext
		{
			readonly BlockingCollection<(SendOrPostCallback callback, object state)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

			public Thread Thread { get; }

			public MainThreadContext()
			{
				Thread = new Thread(Run) { IsBackground = true, Name = "Xamarin.Forms main" };
				Thread.Start();
			}

			void Run()
			{
				SetSynchronizationContext(this);
				foreach (var (callback, state) in _queue.GetConsumingEnumerable())
				{
					try
					{
						callback(state);
					}
					catch (Exception e)
					{
						UnhandledException?.Invoke(this, e);
						if (UnhandledException == null)
							Log.Warning("Device", "Unhandled exception on the main thread: " + e);
					}
				}
			}

			public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == Thread)
				{
					d(state);
					return;
				}
				using var done = new ManualResetEventSlim();
				Exception error = null;
				Post(_ =>
				{
					try
					{
						d(state);
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				}, null);
				done.Wait();
				if (error != null)
					throw error;
			}

			public override SynchronizationContext CreateCopy() => this;
		}

		static readonly Lazy<MainThreadContext> Context = new Lazy<MainThreadContext>(() => new MainThreadContext());

		/// <summary>Raised on the main thread when work posted there throws.</summary>
		public static event EventHandler<Exception> UnhandledException;

		/// <summary>The folder behind <see cref="GetUserStoreForApplication"/>.</summary>
		public static string StorePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Xamarin.Forms");

		/// <summary>The main thread's SynchronizationContext.</summary>
		public static SynchronizationContext MainThreadSynchronizationContext => Context.Value;

		public virtual bool IsInvokeRequired => Thread.CurrentThread != Context.Value.Thread;

		public virtual string RuntimePlatform => "";

		public virtual void BeginInvokeOnMainThread(Action action) => Context.Value.Post(_ => action(), null);

		public virtual Assembly[] GetAssemblies() => AssemblyLoadContext.GetLoadContext(typeof(Device).Assembly).Assemblies.ToArray();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// These are fixed sizes, and targetElementType and useOldSizes are ignored. Xamarin.Forms
		/// platform services take their sizes from the platform and can use these arguments to pick
		/// one.
		/// </summary>
		public virtual double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro:
					return 10;
				case NamedSize.Small:
					return 14;
				case NamedSize.Medium:
					return 17;
				case NamedSize.Large:
					return 22;
				case NamedSize.Body:
					return 16;
				case NamedSize.Header:
					return 96;
				case NamedSize.Title:
					return 24;
				case NamedSize.Subtitle:
					return 16;
				case NamedSize.Caption:
					return 12;
				default:
					return 14;
			}
		}

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using var client = new HttpClient();
			HttpResponseMessage response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
				return null;
			}
			return new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(StorePath);

		public virtual void OpenUriAction(Uri uri) => UriOpened?.Invoke(this, uri);

		/// <summary>Raised by <see cref="OpenUriAction"/>: without a platform nothing else opens the address.</summary>
		public static event EventHandler<Uri> UriOpened;

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => BeginInvokeOnMainThread(() =>
			{
				if (!callback())
					timer.Dispose();
				else
					timer.Change(interval, Timeout.InfiniteTimeSpan);
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public virtual void QuitApplication() => Log.Warning("Device", "QuitApplication has no platform to quit");

		/// <summary>
		/// This always reports a zero size for any view and constraints. Xamarin.Forms platform
		/// services measure the view's native control instead.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

		sealed class FolderStorage : IIsolatedStorageFile
		{
			readonly string _root;

			public FolderStorage(string root) => _root = root;

			string Full(string path) => Path.Combine(_root, path);

			public Task CreateDirectoryAsync(string path)
			{
				Directory.CreateDirectory(Full(path));
				return Task.CompletedTask;
			}

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(_root);
				return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
			}
		}
	}

	public abstract class DeviceInfo : INotifyPropertyChanged, IDisposable
	{
		public abstract Size PixelScreenSize { get; }

		public abstract Size ScaledScreenSize { get; }

		public abstract double ScalingFactor { get; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";
		public const string UWP = "UWP";
		public const string macOS = "macOS";
		public const string GTK = "GTK";
		public const string Tizen = "Tizen";
		public const string WPF = "WPF";

		static IPlatformServices s_platformServices;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static DeviceInfo Info { get; set; }

		public static TargetIdiom Idiom { get; internal set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetIdiom(TargetIdiom value) => Idiom = value;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IPlatformServices PlatformServices
		{
			// When no platform has set this, the getter creates and keeps a
			// DefaultPlatformServices. Xamarin.Forms does not do this: its getter throws
			// InvalidOperationException, asking for Forms.Init to be called first.
			get => s_platformServices ??= new DefaultPlatformServices();
			set => s_platformServices = value;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static IReadOnlyList<string> Flags { get; private set; } = new string[0];

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetFlags(IReadOnlyList<string> flags) => Flags = flags;

		[Obsolete("OS is obsolete as of version 2.3.4. Please use RuntimePlatform instead.")]
		public static TargetPlatform OS
		{
			get
			{
				switch (RuntimePlatform)
				{
					case iOS:
						return TargetPlatform.iOS;
					case Android:
						return TargetPlatform.Android;
					case UWP:
						return TargetPlatform.Windows;
					default:
						return TargetPlatform.Other;
				}
			}
		}

		public static string RuntimePlatform => PlatformServices.RuntimePlatform;

		public static FlowDirection FlowDirection { get; internal set; }

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetFlowDirection(FlowDirection value) => FlowDirection = value;

		public static bool IsInvokeRequired => PlatformServices.IsInvokeRequired;

		public static void BeginInvokeOnMainThread(Action action) => PlatformServices.BeginInvokeOnMainThread(action);

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
		{
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			BeginInvokeOnMainThread(() =>
			{
				try
				{
					tcs.SetResult(func());
				}
				catch (Exception ex)
				{
					tcs.SetException(ex);
				}
			});
			return tcs.Task;
		}

		public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
		{
			action();
			return true;
		});

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
		{
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			BeginInvokeOnMainThread(async () =>
			{
				try
				{
					tcs.SetResult(await funcTask().ConfigureAwait(false));
				}
				catch (Exception ex)
				{
					tcs.SetException(ex);
				}
			});
			return tcs.Task;
		}

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () =>
		{
			await funcTask().ConfigureAwait(false);
			return true;
		});

		public static async Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync()
		{
			SynchronizationContext ret = null;
			await InvokeOnMainThreadAsync(() => ret = SynchronizationContext.Current).ConfigureAwait(false);
			return ret;
		}

		public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement.GetType());

		public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

		[Obsolete("GetNamedSize is obsolete as of version 2.3.4. Please use GetNamedSize (NamedSize, Type) instead.")]
		public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => PlatformServices.GetNamedSize(size, targetElementType, useOldSizes);

		[Obsolete("OnPlatform is obsolete as of version 2.3.4. Please use switch(RuntimePlatform) instead.")]
		public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
		{
			switch (OS)
			{
				case TargetPlatform.iOS when iOS != null:
					iOS();
					break;
				case TargetPlatform.Android when Android != null:
					Android();
					break;
				case TargetPlatform.Windows when WinPhone != null:
				case TargetPlatform.WinPhone when WinPhone != null:
					WinPhone();
					break;
				default:
					Default?.Invoke();
					break;
			}
		}

		[Obsolete("OnPlatform<> (generic) is obsolete as of version 2.3.4. Please use switch(RuntimePlatform) instead.")]
		public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
		{
			switch (OS)
			{
				case TargetPlatform.iOS:
					return iOS;
				case TargetPlatform.Android:
					return Android;
				case TargetPlatform.Windows:
				case TargetPlatform.WinPhone:
					return WinPhone;
			}
			return iOS;
		}

		public static void OpenUri(Uri uri) => PlatformServices.OpenUriAction(uri);

		public static void StartTimer(TimeSpan interval, Func<bool> callback) => PlatformServices.StartTimer(interval, callback);

		public static class Styles
		{
			public static readonly string TitleStyleKey = "TitleStyle";
			public static readonly string SubtitleStyleKey = "SubtitleStyle";
			public static readonly string BodyStyleKey = "BodyStyle";
			public static readonly string ListItemTextStyleKey = "ListItemTextStyle";
			public static readonly string ListItemDetailTextStyleKey = "ListItemDetailTextStyle";
			public static readonly string CaptionStyleKey = "CaptionStyle";
		}
	}
}
