/*
 * Base for view models that collect image URLs in an observable collection supplied by the
 * subclass. PopulateImages fills the collection from stored URLs, and GetImages reads it back for
 * saving. AddImageAsync uploads a stream through GetImageAsync and appends the resulting view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    abstract class ImageReceiver : ConnectedViewModel
    {
        protected const int MAX_IMAGE_COUNT = 25;
        public abstract ObservableCollection<ImageViewModel> SelectedImages { get; }

        protected virtual void PopulateImages(List<string> urls)
        {
            SelectedImages.Clear();
            if (urls != null)
            {
                foreach (var url in urls)
                {
                    SelectedImages.Add(new ImageViewModel() { URL = url });
                }
            }
        }

        /// <summary>
        /// Skips entries whose URL is null, empty or whitespace, so placeholder images never reach
        /// the saved list.
        /// </summary>
        protected List<string> GetImages()
        {
            List<string> images = new List<string>();
            foreach (var image in SelectedImages)
            {
                if (!string.IsNullOrWhiteSpace(image.URL))
                {
                    images.Add(image.URL);
                }
            }
            return images;
        }

        public virtual async Task<ImageViewModel> GetImageAsync(Stream imageStream, CancellationToken ctoken)
        {
            var result = await DataBroker.UploadImageAsync(imageStream, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
            {
                var blob = result.Data;
                // Rejects an image whose URL is already in the collection, and rejects any image
                // once 25 are held. The upload has already happened by this point; only the add is
                // refused, and the caller receives null.
                if (!SelectedImages.Any(i => i.URL == blob.Url) && SelectedImages.Count < MAX_IMAGE_COUNT)
                {
                    return new ImageViewModel() { URL = blob.Url };
                }
            }
            return null;
        }

        public virtual async Task<bool> AddImageAsync(Stream imageStream, CancellationToken ctoken)
        {
            var newImage = await GetImageAsync(imageStream, ctoken);
            if (newImage != null)
            {
                SelectedImages.Add(newImage);
                return true;
            }
            return false;
        }
    }
}
