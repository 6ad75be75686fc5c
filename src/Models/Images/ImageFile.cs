namespace Mobile.Core.Models.Images
{
    /// <summary>
    /// An image from the camera or photo library: its encoded bytes and, where known, its size in
    /// pixels and content type.
    /// </summary>
    public class ImageFile
    {
        public ImageFile()
        {
            Bytes = new byte[0];
        }

        public ImageFile(byte[] bytes, string contentType = "image/jpeg")
        {
            Bytes = bytes ?? new byte[0];
            ContentType = contentType;
        }

        public byte[] Bytes { get; set; }
        public string ContentType { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
