// Back-office stand-in: the customer image service, as the app's SolneniaImageService calls it.
//   GET    /customerimages/{customerID}/avatar[?type=default]  the picture (no authentication); a
//          customer without a picture of their own gets the default picture
//   PUT    /customerimages/{customerID}/avatar  body = PNG, JPEG, GIF or WebP bytes: sets the picture
//   DELETE /customerimages/{customerID}/avatar  removes the picture, so the default shows again
// PUT and DELETE need the API credentials as HTTP Basic authentication ("LoginName@Company"; see
// BackOfficeSettings.BasicAuthorizationMatches).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BackOffice.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace BackOffice.Images
{
    public sealed class ImageEndpoint
    {
        public const int MaxImageBytes = 5 * 1024 * 1024;

        readonly DataStore _store;
        readonly BackOfficeSettings _settings;
        readonly Dictionary<int, byte[]> _avatars = new Dictionary<int, byte[]>();
        static readonly Lazy<byte[]> DefaultAvatar = new Lazy<byte[]>(DrawDefaultAvatar);

        public ImageEndpoint(DataStore store, BackOfficeSettings settings)
        {
            _store = store;
            _settings = settings;
        }

        public void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/customerimages/{customerID:int}/avatar", (Func<HttpContext, int, Task>)GetAsync);
            app.MapPut("/customerimages/{customerID:int}/avatar", (Func<HttpContext, int, Task>)PutAsync);
            app.MapDelete("/customerimages/{customerID:int}/avatar", (Func<HttpContext, int, Task>)DeleteAsync);
        }

        bool CustomerExists(int customerID)
        {
            lock (_store.Sync) return _store.Customer(customerID) != null;
        }

        async Task GetAsync(HttpContext http, int customerID)
        {
            if (!CustomerExists(customerID)) { await Text(http, 404, "No customer " + customerID + "."); return; }
            byte[] image;
            lock (_avatars) _avatars.TryGetValue(customerID, out image);
            image = image ?? DefaultAvatar.Value;
            var etag = "\"" + Convert.ToHexString(SHA256.HashData(image), 0, 8) + "\"";
            http.Response.Headers["ETag"] = etag;
            http.Response.Headers["Cache-Control"] = "no-cache";
            // Only a header exactly equal to this one ETag gives 304. HTTP also lets If-None-Match
            // list several tags, mark a tag weak with W/, or be *. Each of those is answered in
            // full with 200 here.
            if (http.Request.Headers["If-None-Match"].ToString() == etag) { http.Response.StatusCode = 304; return; }
            http.Response.StatusCode = 200;
            http.Response.ContentType = ContentType(image);
            http.Response.ContentLength = image.Length;
            await http.Response.Body.WriteAsync(image, 0, image.Length);
        }

        async Task PutAsync(HttpContext http, int customerID)
        {
            if (!_settings.BasicAuthorizationMatches(http.Request.Headers["Authorization"].ToString())) { await Unauthorized(http); return; }
            if (!CustomerExists(customerID)) { await Text(http, 404, "No customer " + customerID + "."); return; }
            var body = new MemoryStream();
            var buffer = new byte[81920];
            int read;
            while ((read = await http.Request.Body.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                body.Write(buffer, 0, read);
                if (body.Length > MaxImageBytes) { await Text(http, 413, "The image is larger than " + MaxImageBytes + " bytes."); return; }
            }
            var bytes = body.ToArray();
            if (bytes.Length == 0) { await Text(http, 400, "The image has no content."); return; }
            if (ContentType(bytes) == null) { await Text(http, 415, "Not a PNG, JPEG, GIF or WebP image."); return; }
            lock (_avatars) _avatars[customerID] = bytes;
            http.Response.StatusCode = 204;
        }

        async Task DeleteAsync(HttpContext http, int customerID)
        {
            if (!_settings.BasicAuthorizationMatches(http.Request.Headers["Authorization"].ToString())) { await Unauthorized(http); return; }
            if (!CustomerExists(customerID)) { await Text(http, 404, "No customer " + customerID + "."); return; }
            lock (_avatars) _avatars.Remove(customerID);
            http.Response.StatusCode = 204;
        }

        static async Task Unauthorized(HttpContext http)
        {
            http.Response.Headers["WWW-Authenticate"] = "Basic realm=\"Solnenia images\"";
            await Text(http, 401, "The API credentials were not accepted.");
        }

        static async Task Text(HttpContext http, int status, string message)
        {
            http.Response.StatusCode = status;
            http.Response.ContentType = "text/plain; charset=utf-8";
            await http.Response.WriteAsync(message);
        }

        /// <summary>The image type from its first bytes, or null when it is none of those taken.</summary>
        static string ContentType(byte[] b)
        {
            if (b.Length >= 8 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "image/png";
            if (b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF) return "image/jpeg";
            if (b.Length >= 6 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F' && b[3] == '8') return "image/gif";
            if (b.Length >= 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P') return "image/webp";
            return null;
        }

        /// <summary>The default picture: a grey head-and-shoulders silhouette on a light disc, 128x128 PNG.</summary>
        static byte[] DrawDefaultAvatar()
        {
            const int size = 128;
            var raw = new byte[size * (size * 4 + 1)];
            for (int y = 0; y < size; y++)
            {
                int row = y * (size * 4 + 1);
                raw[row] = 0; // filter: none
                for (int x = 0; x < size; x++)
                {
                    double cx = x - 63.5, cy = y - 63.5;
                    bool inDisc = cx * cx + cy * cy <= 64 * 64;
                    double hx = x - 63.5, hy = y - 50;
                    bool head = hx * hx + hy * hy <= 22 * 22;
                    double sx = (x - 63.5) / 42.0, sy = (y - 118) / 40.0;
                    bool shoulders = sx * sx + sy * sy <= 1;
                    byte r, g, bl, a;
                    if (!inDisc) { r = g = bl = 0; a = 0; }
                    else if (head || shoulders) { r = 0x9E; g = 0xA7; bl = 0xB3; a = 255; }
                    else { r = 0xE3; g = 0xE7; bl = 0xEC; a = 255; }
                    int i = row + 1 + x * 4;
                    raw[i] = r; raw[i + 1] = g; raw[i + 2] = bl; raw[i + 3] = a;
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, size); WriteBE(ihdr, 4, size);
            ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
            Chunk(png, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, leaveOpen: true)) zs.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBE(len, 0, data.Length);
            s.Write(len, 0, 4);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            var crcInput = typeBytes.Concat(data).ToArray();
            var crc = new byte[4];
            WriteBE(crc, 0, (int)Crc32(crcInput));
            s.Write(crc, 0, 4);
        }

        static void WriteBE(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value >> 24); b[offset + 1] = (byte)(value >> 16); b[offset + 2] = (byte)(value >> 8); b[offset + 3] = (byte)value;
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }
}
