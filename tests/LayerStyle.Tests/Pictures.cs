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

    public static string Argb()
    {
        string path = Ui.TempFile(".png");
        using (var bitmap = FromPixels(3, 1, ArgbPixels)) bitmap.Save(path, ImageFormat.Png);
        return path;
    }

    public static Bitmap FromPixels(int width, int height, byte[] bgra)
    {
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        for (int i = 0; i < width * height; i++)
            bitmap.SetPixel(i % width, i / width, Color.FromArgb(bgra[i * 4 + 3], bgra[i * 4 + 2], bgra[i * 4 + 1], bgra[i * 4]));
        return bitmap;
    }

    /// <summary>An 8-bit indexed BMP with a grey palette, one index per pixel, rows top-down.</summary>
    public static void Write8BitBmp(string path, int width, int height, byte[] indices)
    {
        int stride = (width + 3) & ~3, offset = 14 + 40 + 1024;
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write((byte)'B'); writer.Write((byte)'M'); writer.Write(offset + stride * height); writer.Write(0); writer.Write(offset);
            writer.Write(40); writer.Write(width); writer.Write(height); writer.Write((short)1); writer.Write((short)8);
            writer.Write(0); writer.Write(stride * height); writer.Write(2835); writer.Write(2835); writer.Write(256); writer.Write(0);
            for (int i = 0; i < 256; i++) writer.Write(new byte[] { (byte)i, (byte)i, (byte)i, 0 });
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
