/*
 * One gallery entry: an image URL, an optional title used as page title, and free data.
 */
namespace Common.Views
{
    public class GalleryItem
    {
        public GalleryItem(string url, string title = null)
        {
            Url = url;
            Title = title;
        }

        public string Url { get; }

        public string Title { get; }

        public object Data { get; set; }
    }
}
