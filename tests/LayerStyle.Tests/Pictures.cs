using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

/// <summary>Test pictures written to temporary files.</summary>
static class Pictures
{
    /// <summary>BGRA of the 3 x 1 picture that Argb() writes: opaque, half transparent, transparent.</summary>
    public static readonly byte[] ArgbPixels = { 30, 20, 10, 255, 60, 50, 40, 128, 0, 0, 0, 0 };

    /// <summary>A 48 x 40 transparent picture holding an opaque 24 x 20 rectangle from (12, 10), BGR 60, 160, 220.</summary>
    public const int Width = 48, Height = 40;
    public static readonly byte[] Layer = Rectangle();

    static byte[] Rectangle()
    {
        var pixels = new byte[Width * Height * 4];
        for (int y = 10; y < 30; y++)
            for (int x = 12; x < 36; x++) Array.Copy(new byte[] { 60, 160, 220, 255 }, 0, pixels, At(x, y), 4);
        return pixels;
    }

    public static int At(int x, int y) => (y * Width + x) * 4;

    public static byte[] PixelAt(byte[] pixels, int x, int y) => new[] { pixels[At(x, y)], pixels[At(x, y) + 1], pixels[At(x, y) + 2], pixels[At(x, y) + 3] };

    public static string Save(byte[] pixels, int width = Width, int height = Height)
    {
        string path = Ui.TempFile(".png");
        using (var bitmap = FromPixels(width, height, pixels)) bitmap.Save(path, ImageFormat.Png);
        return path;
    }

    /// <summary>A 20 x 20 transparent picture holding an opaque grey 10 x 10 square from (5, 5).</summary>
    public static byte[] Square()
    {
        var pixels = new byte[20 * 20 * 4];
        for (int y = 5; y < 15; y++)
            for (int x = 5; x < 15; x++) Array.Copy(new byte[] { 128, 128, 128, 255 }, 0, pixels, (y * 20 + x) * 4, 4);
        return pixels;
    }

    public static string Argb() => Save(ArgbPixels, 3, 1);

    public static Bitmap FromPixels(int width, int height, byte[] bgra)
    {
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        for (int i = 0; i < width * height; i++)
            bitmap.SetPixel(i % width, i / width, Color.FromArgb(bgra[i * 4 + 3], bgra[i * 4 + 2], bgra[i * 4 + 1], bgra[i * 4]));
        return bitmap;
    }

    /// <summary>An 8-bit indexed BMP whose palette entry i is BGR (i, 255 - i, 40), one index per pixel, rows top-down.</summary>
    public static void Write8BitBmp(string path, int width, int height, byte[] indices)
    {
        int stride = (width + 3) & ~3, offset = 14 + 40 + 1024;
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write((byte)'B'); writer.Write((byte)'M'); writer.Write(offset + stride * height); writer.Write(0); writer.Write(offset);
            writer.Write(40); writer.Write(width); writer.Write(height); writer.Write((short)1); writer.Write((short)8);
            writer.Write(0); writer.Write(stride * height); writer.Write(2835); writer.Write(2835); writer.Write(256); writer.Write(0);
            for (int i = 0; i < 256; i++) writer.Write(new byte[] { (byte)i, (byte)(255 - i), 40, 0 });
            for (int y = height - 1; y >= 0; y--)
            {
                writer.Write(indices, y * width, width);
                writer.Write(new byte[stride - width]);
            }
        }
    }

    /// <summary>Equal as shown: the same alpha, and the same colour where a pixel is visible (within rounding
    /// where it is partly transparent).</summary>
    public static void AssertShownAlike(byte[] expected, byte[] actual)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i += 4)
        {
            Assert.Equal(expected[i + 3], actual[i + 3]);
            for (int c = 0; c < 3 && expected[i + 3] > 0; c++)
                Assert.True(Math.Abs(expected[i + c] - actual[i + c]) <= (expected[i + 3] == 255 ? 0 : 2), $"byte {i + c}: {expected[i + c]} != {actual[i + c]}");
        }
    }
}
