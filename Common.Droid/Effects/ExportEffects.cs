using Xamarin.Forms;

[assembly: ResolutionGroupName("Calbedex")]
[assembly: ExportEffect(typeof(Common.Droid.Effects.TextShadowEffect), "TextShadowEffect")]
[assembly: ExportEffect(typeof(Common.Droid.Effects.RemoveUnderlineEffectAndroid), "RemoveUnderlineEffect")]
