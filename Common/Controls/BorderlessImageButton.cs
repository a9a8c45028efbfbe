using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A button drawn as its image and text only.</summary>
    public class BorderlessImageButton : Button
    {
    }
}
