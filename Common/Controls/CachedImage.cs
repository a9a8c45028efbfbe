/*
 * An FFImageLoading image that takes a URL string through the bindable SourceUrl. It also carries
 * two bindable flags and a tag, which this code stores but does not act on. DisposeImagesWithTag
 * broadcasts the tag as a MessagingCenter message.
 */
using System;
using Xamarin.Forms;

namespace Common.Controls
{
    public class CachedImage : FFImageLoading.Forms.CachedImage
    {
        /// <summary>
        /// Each SourceUrl change replaces Source. A null or empty string clears it; any other
        /// string must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        public static readonly BindableProperty SourceUrlProperty = BindableProperty.Create(nameof(SourceUrl), typeof(string), typeof(CachedImage), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).Source = string.IsNullOrEmpty((string)newValue) ? null : ImageSource.FromUri(new Uri((string)newValue)));
        public static readonly BindableProperty ImageLoadingProperty = BindableProperty.Create(nameof(ImageLoading), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty IsOpaqueProperty = BindableProperty.Create(nameof(IsOpaque), typeof(bool), typeof(CachedImage), false);

        public CachedImage()
        {
        }

        public CachedImage(string url, bool downsampleToViewSize)
        {
            SourceUrl = url;
            DownsampleToViewSize = downsampleToViewSize;
        }

        public string DisposeTag { get; set; }

        public string SourceUrl
        {
            get => (string)GetValue(SourceUrlProperty);
            set => SetValue(SourceUrlProperty, value);
        }

        public bool ImageLoading
        {
            get => (bool)GetValue(ImageLoadingProperty);
            set => SetValue(ImageLoadingProperty, value);
        }

        public bool IsOpaque
        {
            get => (bool)GetValue(IsOpaqueProperty);
            set => SetValue(IsOpaqueProperty, value);
        }

        public static void DisposeImagesWithTag(string tag)
        {
            // The sender is a new object, so only subscribers registered for sender type object
            // and this message name receive the message.
            MessagingCenter.Send(new object(), tag);
        }
    }
}
