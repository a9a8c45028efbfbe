/*
 * Turns the callback-based 360 photo picker into an awaitable call. It returns the first picked
 * photo wrapped as a PhotoFile, or null after showing an alert when none came back.
 */
using System.Linq;
using System.Threading.Tasks;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Xamarin.Forms;

namespace FMApp.Views
{
    public class Photo360Manager
    {
        readonly Page page;

        public Photo360Manager(Page page)
        {
            this.page = page;
        }

        public async Task<PhotoFile> TakePicture()
        {
            var picked = new TaskCompletionSource<Photo360>();
            // TrySetResult keeps a repeated callback from throwing once the task is already
            // completed.
            DependencyServiceFactory.PhotoUtil.Show360PhotoPicker(photos => picked.TrySetResult(photos.FirstOrDefault()));
            var photo = await picked.Task;
            if (photo == null)
            {
                await page.DisplayAlert(L.T("No photo"), L.T("The 360 photo could not be read."), L.T("OK"));
                return null;
            }
            return new PhotoFile { OriginalPath = photo.FilePath };
        }
    }
}
