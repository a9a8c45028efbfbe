using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>A label; reports show their links with it.</summary>
    public class ExtendedLabel : Label
    {
    }
}
