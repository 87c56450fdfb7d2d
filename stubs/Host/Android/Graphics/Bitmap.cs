// Stands in for Android.Graphics.Bitmap (Xamarin.Android): an ARGB bitmap that can be written as a JPEG.
// The pixels live in a SkiaSharp bitmap (Android's own bitmaps are Skia's too), which does the encoding.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        private readonly SKBitmap bitmap;

        private Bitmap(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        // Android's ARGB_8888 ints (0xAARRGGBB) lie in memory as B, G, R, A: Skia's Bgra8888.
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul)));
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            IntPtr start = bitmap.GetPixels();
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(pixels, offset + row * stride, start + ((y + row) * bitmap.Width + x) * bitmap.BytesPerPixel, width);
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return bitmap.Encode(stream, SKEncodedImageFormat.Jpeg, quality);
        }

        public void Dispose()
        {
            bitmap.Dispose();
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat();
        }
    }
}
