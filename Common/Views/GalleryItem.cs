namespace Common.Views
{
    /// <summary>An image of a <see cref="GalleryPage"/>: its URL or path, its title and the object it shows.</summary>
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
