using System.Threading.Tasks;
using Mobile.Core.Models.Images;

namespace Mobile.Core.Services.Media
{
    /// <summary>
    /// Takes a photo with the camera or picks one from the photo library. Both return null when
    /// the user cancels. Image work (cropping) needs the platform's codecs, so it is done here too.
    /// </summary>
    public interface IMediaPicker
    {
        bool IsCameraAvailable { get; }
        bool IsPhotosSupported { get; }
        Task<ImageFile> TakePhotoAsync();
        Task<ImageFile> SelectPhotoAsync();
        /// <summary>
        /// Returns the largest centred square of the image, scaled to width by height, as JPEG.
        /// </summary>
        ImageFile CropImage(ImageFile image, int width, int height);
    }
}
