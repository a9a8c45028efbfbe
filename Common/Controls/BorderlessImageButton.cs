/*
 * A Button subclass with no members of its own; only its type differs.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class BorderlessImageButton : Button
    {
    }
}
