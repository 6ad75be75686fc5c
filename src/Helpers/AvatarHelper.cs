using System;
using System.Threading.Tasks;
using Mobile.Core.Models.Images;
using Mobile.Core.Resources;
using Mobile.Core.Services;

namespace Mobile.Core.Helpers
{
    /// <summary>
    /// The steps of changing the customer's photo: get a picture from the camera or the library,
    /// crop it square, upload it.
    /// </summary>
    public static class AvatarHelper
    {
        /// <summary>
        /// action is the chosen action-sheet label: Labels.TakePhoto opens the camera, anything
        /// else the photo library. A cancelled pick gives an image with no bytes.
        /// </summary>
        public static async Task<ImageFile> TakePhoto(string action)
        {
            var mediaPicker = App.Device?.MediaPicker;
            if (mediaPicker == null)
                throw new InvalidOperationException("This device offers no camera or photo library.");

            ImageFile image;
            if (action == Labels.TakePhoto)
            {
                if (!mediaPicker.IsCameraAvailable)
                    throw new InvalidOperationException("No camera is available on this device.");

                image = await mediaPicker.TakePhotoAsync();
            }
            else
            {
                if (!mediaPicker.IsPhotosSupported)
                    throw new InvalidOperationException("No photo library is available on this device.");

                image = await mediaPicker.SelectPhotoAsync();
            }

            return image ?? new ImageFile();
        }

        /// <summary>
        /// The largest centred square of the image, scaled to width by height. The device's media
        /// picker does the work, since decoding and encoding need the platform's codecs.
        /// </summary>
        public static ImageFile CropImage(ImageFile image, int width, int height)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));

            var mediaPicker = App.Device?.MediaPicker;
            if (mediaPicker == null)
                throw new InvalidOperationException("This device cannot crop images.");

            return mediaPicker.CropImage(image, width, height) ?? image;
        }

        /// <summary>
        /// Uploads the image as the signed-in customer's avatar. The caller tells the other pages
        /// ("AvatarUpdated") once this returns.
        /// </summary>
        public static async Task SetNewAvatar(ImageFile image)
        {
            if (image == null || image.Bytes == null || image.Bytes.Length == 0)
                throw new ArgumentException("The image has no content.", nameof(image));

            var saved = await TeltaLorService.SetCustomerAvatar(image.Bytes);
            if (!saved)
                throw new InvalidOperationException("The avatar upload was not accepted.");
        }
    }
}
