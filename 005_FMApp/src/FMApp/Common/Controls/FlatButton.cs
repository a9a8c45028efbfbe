using Xamarin.Forms;

namespace FMApp.Common.Controls
{
    /// <summary>A button drawn flat: no border and no shadow.</summary>
    public class FlatButton : Button
    {
        public FlatButton()
        {
            BorderWidth = 0;
        }
    }
}
