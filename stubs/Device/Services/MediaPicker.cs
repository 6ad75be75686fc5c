// Stands in for the phone's camera and photo library (the platform's IMediaPicker): a photo is the
// image file at the SOLNENIA_PHOTO setting, or a picture the phone draws; cropping uses SkiaSharp,
// as the platform's own codecs would.
using System;
using System.IO;
using System.Threading.Tasks;
using Mobile.Core.Models.Images;
using Mobile.Core.Services.Media;
using SkiaSharp;

namespace Mobile.Stubs.Phone
{
    public sealed class MediaPicker : IMediaPicker
    {
        public MediaPicker(string photoPath)
        {
            PhotoPath = photoPath;
        }

        /// <summary>The image file the camera and library answer; null: a drawn picture.</summary>
        public string PhotoPath { get; set; }

        public bool IsCameraAvailable { get { return true; } }

        public bool IsPhotosSupported { get { return true; } }

        /// <summary>
        /// Answers at once without asking anyone to take or choose a photo, so the task never ends
        /// without one, as a cancelled camera or picker could.
        /// </summary>
        public Task<ImageFile> TakePhotoAsync()
        {
            return Task.FromResult(Photo("camera", "took a photo"));
        }

        public Task<ImageFile> SelectPhotoAsync()
        {
            return Task.FromResult(Photo("photos", "chose a photo"));
        }

        ImageFile Photo(string source, string what)
        {
            ImageFile image;
            if (!string.IsNullOrEmpty(PhotoPath))
            {
                var bytes = File.ReadAllBytes(PhotoPath);
                image = Describe(new ImageFile(bytes, ContentType(PhotoPath)));
            }
            else
            {
                image = Drawn(640, 480);
            }
            Platform.Print("[" + source + "] " + what + " (" + image.Width + "x" + image.Height + ", " + image.Bytes.Length + " bytes)");
            return image;
        }

        static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".webp": return "image/webp";
                default: return "image/jpeg";
            }
        }

        static ImageFile Describe(ImageFile image)
        {
            using (var codec = SKCodec.Create(new MemoryStream(image.Bytes)))
            {
                if (codec != null)
                {
                    image.Width = codec.Info.Width;
                    image.Height = codec.Info.Height;
                }
            }
            return image;
        }

        /// <summary>A PNG the phone draws when it has no photo: a sky, a hill and a sun.</summary>
        static ImageFile Drawn(int width, int height)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(new SKColor(135, 190, 235));
                using (var paint = new SKPaint { IsAntialias = true })
                {
                    paint.Color = new SKColor(250, 210, 60);
                    canvas.DrawCircle(width * 0.75f, height * 0.3f, height * 0.12f, paint);
                    paint.Color = new SKColor(70, 140, 70);
                    canvas.DrawOval(new SKRect(-width * 0.2f, height * 0.6f, width * 1.2f, height * 1.4f), paint);
                }
                using (var snapshot = surface.Snapshot())
                using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                    return new ImageFile(data.ToArray(), "image/png") { Width = width, Height = height };
            }
        }

        /// <summary>The largest centred square of the image, scaled to width by height, as JPEG.</summary>
        public ImageFile CropImage(ImageFile image, int width, int height)
        {
            if (image == null || image.Bytes == null || image.Bytes.Length == 0)
                throw new ArgumentException("There is no image to crop.", nameof(image));
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? nameof(width) : nameof(height));

            using (var source = SKBitmap.Decode(image.Bytes))
            {
                if (source == null)
                    throw new ArgumentException("The image can't be read.", nameof(image));
                var side = Math.Min(source.Width, source.Height);
                var square = SKRectI.Create((source.Width - side) / 2, (source.Height - side) / 2, side, side);
                using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
                {
                    surface.Canvas.Clear(SKColors.White);
                    using (var sourceImage = SKImage.FromBitmap(source))
                        surface.Canvas.DrawImage(sourceImage, square, SKRect.Create(0, 0, width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                    using (var snapshot = surface.Snapshot())
                    using (var data = snapshot.Encode(SKEncodedImageFormat.Jpeg, 90))
                        return new ImageFile(data.ToArray(), "image/jpeg") { Width = width, Height = height };
                }
            }
        }
    }
}
