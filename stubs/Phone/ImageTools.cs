// Stand-in for the ImageTools library of the phone: an image with its RGBA pixels, the GIF decoder (decoding
// through SixLabors.ImageSharp) and ToBitmap, which makes the WriteableBitmap that an Image shows.
using System.Windows.Media.Imaging;
using ImageTools.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace ImageTools
{
    public class ExtendedImage
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        // Four bytes a pixel, R, G, B, A, row by row.
        public byte[] Pixels { get; private set; }

        internal void SetPixels(int width, int height, byte[] pixels)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = pixels;
        }
    }

    public static class ImageExtensions
    {
        public static WriteableBitmap ToBitmap(this ExtendedImage image)
        {
            var bitmap = new WriteableBitmap(image.PixelWidth, image.PixelHeight);
            var p = image.Pixels;
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                int a = p[4 * i + 3];
                bitmap.Pixels[i] = a << 24 | p[4 * i] * a / 255 << 16 | p[4 * i + 1] * a / 255 << 8 | p[4 * i + 2] * a / 255;
            }
            return bitmap;
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageDecoder
    {
        void Decode(ExtendedImage image, Stream stream);
    }

    public static class Decoders
    {
        static readonly HashSet<Type> registered = new();

        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder
        {
            lock (registered) registered.Add(typeof(TDecoder));
        }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder : IImageDecoder
    {
        public void Decode(ExtendedImage image, Stream stream)
        {
            using var gif = Image.Load<Rgba32>(stream, new SixLabors.ImageSharp.Formats.Gif.GifDecoder());
            var pixels = new byte[gif.Width * gif.Height * 4];
            gif.CopyPixelDataTo(pixels);
            image.SetPixels(gif.Width, gif.Height, pixels);
        }
    }
}
