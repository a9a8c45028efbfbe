/*
 * Button subclass that starts with a zero border width.
 */
using Xamarin.Forms;

namespace FMApp.Common.Controls
{
    public class FlatButton : Button
    {
        public FlatButton()
        {
            BorderWidth = 0;
        }
    }
}
