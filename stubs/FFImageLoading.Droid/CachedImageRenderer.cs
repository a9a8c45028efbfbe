// Stands in for FFImageLoading's Android renderer (FFImageLoading.Forms.Droid.CachedImageRenderer) and its native view
// (FFImageLoading.Views.CachedImageView). The stand-in platform draws nothing, so the renderer loads no image.
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace FFImageLoading.Views
{
    public class CachedImageView : ImageView
    {
        public CachedImageView(Context context) : base(context)
        {
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer : ViewRenderer<CachedImage, Views.CachedImageView>
    {
        public CachedImageRenderer()
        {
        }

        public static void Init(bool? enableFastRenderer)
        {
        }

        protected override Views.CachedImageView CreateNativeControl() => new Views.CachedImageView(Context);
    }
}
