// Stands in for Xamarin.Forms: ImageSource, FileImageSource, StreamImageSource and UriImageSource.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	[TypeConverter(typeof(ImageSourceConverter))]
	public abstract class ImageSource : Element
	{
		protected ImageSource()
		{
		}

		public virtual bool IsEmpty => false;

		/// <summary>
		/// Always yields false here; Xamarin.Forms' ImageSource tracks a load in progress and,
		/// while one is running, cancels it and yields true.
		/// </summary>
		public virtual Task<bool> Cancel() => Task.FromResult(false);

		public static ImageSource FromFile(string file) => new FileImageSource { File = file };

		public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);

		public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
		{
			sourceAssembly = sourceAssembly ?? Assembly.GetCallingAssembly();
			return FromStream(() => sourceAssembly.GetManifestResourceStream(resource));
		}

		public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };

		public static ImageSource FromUri(Uri uri)
		{
			if (!uri.IsAbsoluteUri)
				throw new ArgumentException("uri is relative");
			return new UriImageSource { Uri = uri };
		}

		public static implicit operator ImageSource(string source) =>
			Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

		public static implicit operator ImageSource(Uri uri)
		{
			if (uri == null)
				return null;
			if (!uri.IsAbsoluteUri)
				throw new ArgumentException("uri is relative");
			return FromUri(uri);
		}

		protected void OnSourceChanged() => SourceChanged?.Invoke(this, EventArgs.Empty);

		internal event EventHandler SourceChanged;
	}

	[TypeConverter(typeof(FileImageSourceConverter))]
	public sealed class FileImageSource : ImageSource
	{
		public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), default(string),
			propertyChanged: (bindable, oldvalue, newvalue) => ((FileImageSource)bindable).OnSourceChanged());

		public override bool IsEmpty => string.IsNullOrEmpty(File);

		public string File
		{
			get => (string)GetValue(FileProperty);
			set => SetValue(FileProperty, value);
		}

		public override Task<bool> Cancel() => Task.FromResult(false);

		public override string ToString() => $"File: {File}";

		public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);

		public static implicit operator string(FileImageSource file) => file?.File;
	}

	public sealed class StreamImageSource : ImageSource
	{
		public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), default(Func<CancellationToken, Task<Stream>>),
			propertyChanged: (bindable, oldvalue, newvalue) => ((StreamImageSource)bindable).OnSourceChanged());

		public override bool IsEmpty => Stream == null;

		public Func<CancellationToken, Task<Stream>> Stream
		{
			get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty);
			set => SetValue(StreamProperty, value);
		}
	}

	/// <summary>
	/// This stub only stores the Uri and caching settings; Xamarin.Forms' UriImageSource also
	/// downloads the image and caches it.
	/// </summary>
	public sealed class UriImageSource : ImageSource
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), default(Uri),
			propertyChanged: (bindable, oldvalue, newvalue) => ((UriImageSource)bindable).OnSourceChanged(),
			validateValue: (bindable, value) => value == null || ((Uri)value).IsAbsoluteUri);

		public static readonly BindableProperty CacheValidityProperty = BindableProperty.Create(nameof(CacheValidity), typeof(TimeSpan), typeof(UriImageSource), TimeSpan.FromDays(1));

		public static readonly BindableProperty CachingEnabledProperty = BindableProperty.Create(nameof(CachingEnabled), typeof(bool), typeof(UriImageSource), true);

		public override bool IsEmpty => Uri == null;

		public TimeSpan CacheValidity
		{
			get => (TimeSpan)GetValue(CacheValidityProperty);
			set => SetValue(CacheValidityProperty, value);
		}

		public bool CachingEnabled
		{
			get => (bool)GetValue(CachingEnabledProperty);
			set => SetValue(CachingEnabledProperty, value);
		}

		[TypeConverter(typeof(UriTypeConverter))]
		public Uri Uri
		{
			get => (Uri)GetValue(UriProperty);
			set => SetValue(UriProperty, value);
		}

		public override string ToString() => $"Uri: {Uri}";
	}
}
