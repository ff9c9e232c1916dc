/*
 * Tests the main window. The program must start on a 450 x 300 ARGB picture over a checkered
 * background. Opening must convert pictures in other pixel formats to opaque 32-bit BGRA. Saving
 * must write PNG, BMP or JPEG according to the chosen file type. Open and Save go through the
 * window's own buttons, and the dialog tests use them too.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LayerStyle;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void Start_ShowsTheDefaultPictureOverTheCheckerboard()
    {
        Ui.Run(() =>
        {
            Image picture = null, tile = null;
            byte[] held = null, pixels = null;
            // Windows already open are noted, so the one the program's entry point creates can be
            // told apart.
            var earlier = Application.OpenForms.OfType<FrmTest>().ToList();
            // The entry point is invoked on this thread, so the window is read in timer ticks,
            // which close it once done.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<FrmTest>().Except(earlier).FirstOrDefault();
                if (form == null || !form.Visible) return;
                timer.Stop();
                var box = Ui.Get<PictureBox>(form, "PicImage");
                picture = box.Image;
                // The tile is cloned before the window closes, so it can still be read afterwards.
                tile = (Image)box.BackgroundImage.Clone();
                held = Ui.ImageData(form);
                pixels = Ui.Pixels((Bitmap)picture);
                form.Close();
            };
            timer.Start();
            // The assembly's entry point starts the program as it would start on its own.
            typeof(FrmTest).Assembly.EntryPoint.Invoke(null, null);

            Assert.Equal(new Size(450, 300), picture.Size);
            Assert.Equal(PixelFormat.Format32bppArgb, picture.PixelFormat);
            // The window's held pixel data must match the bitmap it shows.
            Assert.Equal(pixels, held);
            // Samples 8 pixels apart alternate between grey 223 and white in both directions.
            Assert.Equal(Color.FromArgb(223, 223, 223).ToArgb(), ((Bitmap)tile).GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), ((Bitmap)tile).GetPixel(8, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), ((Bitmap)tile).GetPixel(0, 8).ToArgb());
            Assert.Equal(Color.FromArgb(223, 223, 223).ToArgb(), ((Bitmap)tile).GetPixel(8, 8).ToArgb());
        });
    }

    /// <summary>Opens a file through 打开图像 and its file dialog, as a user does.</summary>
    internal static void Open(FrmTest form, string path)
    {
        Ui.AnswerFile(path);
        Ui.Click(form, "CmdOpen");
    }

    [Fact]
    public void Open_Shows32BitPicturesAsTheyAre_ConvertsOtherFormatsToOpaque32Bit()
    {
        // Four sources: a 32-bit ARGB PNG, a 24-bit BMP, an 8-bit indexed BMP and a 32-bit RGB BMP
        // with no alpha.
        string argb = Pictures.Argb(), rgb = Ui.TempFile(".bmp"), indexed = Ui.TempFile(".bmp"), rgb32 = Ui.TempFile(".bmp");
        using (var bitmap = new Bitmap(2, 1, PixelFormat.Format24bppRgb))
        {
            bitmap.SetPixel(0, 0, Color.FromArgb(10, 20, 30));
            bitmap.SetPixel(1, 0, Color.FromArgb(200, 150, 100));
            bitmap.Save(rgb, ImageFormat.Bmp);
        }
        using (var bitmap = new Bitmap(1, 1, PixelFormat.Format32bppRgb))
        {
            bitmap.SetPixel(0, 0, Color.FromArgb(70, 80, 90));
            bitmap.Save(rgb32, ImageFormat.Bmp);
        }
        Pictures.Write8BitBmp(indexed, 3, 1, new byte[] { 0, 90, 255 });

        Ui.Run(() =>
        {
            var form = Ui.MainWindow();
            var box = Ui.Get<PictureBox>(form, "PicImage");

            Open(form, argb);
            Assert.Equal(PixelFormat.Format32bppArgb, box.Image.PixelFormat);
            // ARGB pixels come through as they are, even the half-transparent and transparent
            // ones.
            Assert.Equal(Pictures.ArgbPixels, Ui.ImageData(form));

            Open(form, rgb);
            Assert.Equal(PixelFormat.Format32bppArgb, box.Image.PixelFormat);
            // BGR order with alpha filled to 255: the colour given as R, G, B 10, 20, 30 becomes
            // bytes 30, 20, 10, 255.
            Assert.Equal(new byte[] { 30, 20, 10, 255, 100, 150, 200, 255 }, Ui.ImageData(form));

            Open(form, indexed);
            // Palette entry i is BGR (i, 255 - i, 40): index 90 gives 90, 165, 40, and each pixel
            // gets alpha 255.
            Assert.Equal(new byte[] { 0, 255, 40, 255, 90, 165, 40, 255, 255, 0, 40, 255 }, Ui.ImageData(form));

            Open(form, rgb32);
            // The fourth byte of a 32bppRgb pixel is not taken as alpha; the pixel is read as
            // opaque.
            Assert.Equal(new byte[] { 90, 80, 70, 255 }, Ui.ImageData(form));
            form.Close();
        });
    }

    [Fact]
    public void Open_CancelledChangesNothing()
    {
        Ui.Run(() =>
        {
            var form = Ui.MainWindow();
            var box = Ui.Get<PictureBox>(form, "PicImage");
            var picture = box.Image;
            var before = Ui.ImageData(form);
            // With null as the file answered, the window's Image object and its pixels must stay
            // as they were.
            Open(form, null);
            Assert.Same(picture, box.Image);
            Assert.Equal(before, Ui.ImageData(form));
            form.Close();
        });
    }

    /// <summary>Saves through 保存图像 and its file dialog; filterIndex 0 keeps the dialog's default type.</summary>
    internal static void Save(FrmTest form, string path, int filterIndex = 0)
    {
        Ui.AnswerFile(path, filterIndex);
        Ui.Click(form, "CmdSave");
    }

    [Fact]
    public void Save_WritesAPngByDefaultHoldingThePicture()
    {
        string path = Ui.TempFile(".png");
        Ui.Run(() =>
        {
            var form = Ui.MainWindow();
            Open(form, Pictures.Argb());
            Save(form, path);
            form.Close();
        });
        // The first four bytes must be the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(path).Take(4));
        // Compared as shown, since a transparent pixel's colour may differ after the round trip
        // through the file.
        using (var saved = new Bitmap(path)) Pictures.AssertShownAlike(Pictures.ArgbPixels, Ui.Pixels(saved));
    }

    [Theory]
    [InlineData(1, new byte[] { (byte)'B', (byte)'M' })]
    [InlineData(2, new byte[] { 0xFF, 0xD8 })]
    public void Save_WritesTheFormatOfTheChosenFileType(int filterIndex, byte[] signature)
    {
        // The .img extension names no format, so only the chosen file type can decide what is
        // written.
        string path = Ui.TempFile(".img");
        Ui.Run(() =>
        {
            var form = Ui.MainWindow();
            // Nothing is opened first, so the start-up picture is what gets saved.
            Save(form, path, filterIndex);
            form.Close();
        });
        // BM starts a BMP file and FF D8 a JPEG one.
        Assert.Equal(signature, File.ReadAllBytes(path).Take(2));
    }
}
