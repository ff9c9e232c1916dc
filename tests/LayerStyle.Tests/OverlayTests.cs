/*
 * Checks the gradient and pattern overlays in two ways. Through the dialog, they run on the test
 * rectangle, and the tests read the red channel along one row or column of it. Through the
 * library, they run on small opaque grey layers whose expected values can be worked out by hand.
 * The dialog tests untick the bevel first, so only the overlay under test changes the picture, and
 * end by cancelling. Small helpers turn a run of red values into checks on its shape.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Gradient overlay 渐变叠加 and pattern overlay 图案叠加.</summary>
public class OverlayTests
{
    static T Get<T>(object form, string name) => Ui.Get<T>(form, name);

    /// <summary>The red channel along row y of the test rectangle (x 12 to 35).</summary>
    static int[] Row(byte[] pixels, int y) => Enumerable.Range(12, 24).Select(x => (int)Pictures.PixelAt(pixels, x, y)[2]).ToArray();

    /// <summary>
    /// The red channel down column x of the test rectangle, y from 10 to 29.
    /// </summary>
    static int[] Column(byte[] pixels, int x) => Enumerable.Range(10, 20).Select(y => (int)Pictures.PixelAt(pixels, x, y)[2]).ToArray();

    /// <summary>
    /// Never falling and rising by more than 100 overall, so a flat run fails.
    /// </summary>
    static bool Rising(int[] values) => values.Zip(values.Skip(1), (a, b) => a <= b).All(r => r) && values.Last() > values.First() + 100;

    [Fact]
    public void GradientOverlay_PresetStyleAngleScaleReverseAndSoften_ChangeThePicture()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            Get<CheckBox>(dialog, "Chk_XMFD").Checked = false;
            Get<CheckBox>(dialog, "Chk_JBDJ").Checked = true;
            Get<NumericUpDown>(dialog, "Angle_JB").Value = 0;                                       // left to right
            // The gradient from the dialog's default choice, before any preset is picked.
            var rainbow = Ui.ImageData(form);
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 12, 20), Pictures.PixelAt(rainbow, 12, 20)); // transparent end
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 20, 5), Pictures.PixelAt(rainbow, 20, 5));   // outside the layer

            Get<ComboBox>(dialog, "CmbGradient_JB").SelectedIndex = 0;                               // black to white
            var linear = Row(Ui.ImageData(form), 20);
            Assert.True(Rising(linear), string.Join(",", linear));

            Get<CheckBox>(dialog, "ChkInvert_JB").Checked = true;
            // Invert must give the same row read backwards, within one level of rounding.
            Near(linear.Reverse(), Row(Ui.ImageData(form), 20));
            Get<CheckBox>(dialog, "ChkInvert_JB").Checked = false;

            Ui.Scroll(Get<TrackBar>(dialog, "TB_Angle_JB"), 90);                                    // light at the top
            Assert.Equal(90, Get<NumericUpDown>(dialog, "Angle_JB").Value);
            // At 90 degrees the light end is at the top, so the column read from bottom to top
            // rises.
            Assert.True(Rising(Column(Ui.ImageData(form), 20).Reverse().ToArray()));
            Get<NumericUpDown>(dialog, "Angle_JB").Value = 0;
            Assert.Equal(0, Get<TrackBar>(dialog, "TB_Angle_JB").Value);

            Get<NumericUpDown>(dialog, "Zoom_JB").Value = 200;
            Assert.Equal(200, Get<TrackBar>(dialog, "TB_Zoom_JB").Value);
            var wide = Row(Ui.ImageData(form), 20);
            // Scale 200 spreads the gradient over twice the layer, so both ends of the row move
            // more than 40 levels toward the middle.
            Assert.True(wide.First() > linear.First() + 40 && wide.Last() < linear.Last() - 40);
            // Scale goes back to 100 before the later checks compare against linear.
            Ui.Scroll(Get<TrackBar>(dialog, "TB_Zoom_JB"), 100);

            Get<CheckBox>(dialog, "ChkSoften").Checked = true;
            var soft = Row(Ui.ImageData(form), 20);
            // Softening darkens the dark side and lightens the light side: at column 4 it falls
            // below the plain row, at column 19 it rises above it.
            Assert.True(soft[4] < linear[4] && soft[19] > linear[19]);
            Get<CheckBox>(dialog, "ChkSoften").Checked = false;

            Get<ComboBox>(dialog, "CmbGradientStyle_JB").SelectedIndex = 3;                          // reflected
            var reflected = Row(Ui.ImageData(form), 20);
            // Reflected mirrors the gradient about the middle: dark at index 11, light at both
            // ends.
            Assert.True(reflected[11] < 30 && reflected[0] > 200 && reflected[23] > 200);

            Ui.Scroll(Get<TrackBar>(dialog, "TB_Opacity_JB"), 0);
            // At opacity 0 the overlay leaves every pixel of the layer unchanged.
            Assert.Equal(Pictures.Layer, Ui.ImageData(form));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    /// <summary>
    /// Angle, scale, invert, soften, style and preset are the settings varied; the other arguments
    /// are the same in every call.
    /// </summary>
    static byte[] Gradient(int width, int height, float angle, int style = 0, int preset = 0, int zoom = 100, bool invert = false, bool soften = false) =>
        Library.Effect("IM_FillWithGradient", Library.Opaque(width, height), width, 0, 100, angle, zoom, invert, false, soften, style, preset);

    /// <summary>Equal within one level of rounding.</summary>
    static void Near(System.Collections.Generic.IEnumerable<int> expected, int[] actual) =>
        Assert.All(expected.Zip(actual, (e, a) => (e, a)), p => Assert.InRange(p.a, p.e - 1, p.e + 1));

    [Fact]
    public void Gradient_Linear_SpansTheLayerAlongTheAngle_ReversedByInvertAndAHalfTurn()
    {
        // Over 11 pixels the gradient runs x * 25.5 levels, from 0 at x = 0 to 255 at x = 10, so x
        // = 4 gives 102.
        var row = Library.Red(Gradient(11, 1, 0));
        Assert.All(Enumerable.Range(0, 11), x => Assert.InRange(row[x], x * 25.5 - 1, x * 25.5 + 1));
        Near(row.Reverse(), Library.Red(Gradient(11, 1, 0, invert: true)));
        // A half turn of 180 degrees runs the gradient right to left, the same as invert.
        Near(row.Reverse(), Library.Red(Gradient(11, 1, 180)));
        // Scale 200 spans twice the layer: its edges fall a quarter of the way in.
        Assert.Equal(64, Library.Red(Gradient(11, 1, 0, zoom: 200))[0]);
        // Soften eases along an S-curve: the middle stays, the quarter points move toward the ends.
        var soft = Library.Red(Gradient(11, 1, 0, soften: true));
        Assert.Equal(128, soft[5]);
        // Quarter points: row[2] is about 51 and softened must drop below 41, while row[8] is near
        // 204 and must rise above 214.
        Assert.True(soft[2] < row[2] - 10 && soft[8] > row[8] + 10);
    }

    [Fact]
    public void Gradient_RadialAngleAndReflected_HaveTheirShapes()
    {
        var radial = Library.Red(Gradient(11, 11, 0, style: 1));
        // Index 60 is the centre pixel, row 5 column 5 of 11, where the radial gradient starts at
        // 0.
        Assert.Equal(0, radial[60]);
        // Index 0, the corner, is farthest from the centre and reaches 255.
        Assert.Equal(255, radial[0]);
        Assert.True(radial[60] < radial[61] && radial[61] < radial[62] && radial[62] < radial[63]);
        // Columns 8 and 2 of the centre row lie 3 pixels either side of the centre, so they match.
        Assert.Equal(radial[63], radial[57]);

        var around = Library.Red(Gradient(11, 11, 0, style: 2));
        // Samples 5 pixels right, above, left and below the centre: indices 65, 5, 55 and 115.
        int right = around[60 + 5], above = around[5], left = around[60 - 5], below = around[60 + 55];
        // The angle style sweeps a quarter of the range per quarter turn, from right through
        // above, left and below: about 0, 64, 128 and 191.
        Assert.True(right < 10 && Math.Abs(above - 64) <= 2 && Math.Abs(left - 128) <= 2 && Math.Abs(below - 191) <= 2,
            $"{right} {above} {left} {below}");

        var reflected = Library.Red(Gradient(11, 1, 0, style: 3));
        // Reflected over 11 pixels: 51 levels for each pixel away from x = 5, so x = 0 and x = 10
        // give 255.
        Assert.All(Enumerable.Range(0, 11), x => Assert.InRange(reflected[x], Math.Abs(x - 5) * 51 - 1, Math.Abs(x - 5) * 51 + 1));
    }

    [Fact]
    public void Gradient_ATransparentStopLetsTheLayerShowThrough()
    {
        var result = Gradient(11, 1, 0, preset: 1);                         // black to transparent
        // Pixel 0 takes the opaque black stop in full.
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, result.Take(4));
        // Bytes 40 to 43 are pixel 10, at the transparent stop, where the grey layer is unchanged.
        Assert.Equal(new byte[] { 128, 128, 128, 255 }, result.Skip(40).Take(4));
        Assert.Equal(64, result[22]);                                      // half way: half black
    }

    /// <summary>A 2 x 1 pattern file, red then blue, picked through the swatch's file dialog.</summary>
    static string RedBluePattern()
    {
        string path = Ui.TempFile(".bmp");
        using (var bitmap = new Bitmap(2, 1, PixelFormat.Format24bppRgb))
        {
            bitmap.SetPixel(0, 0, Color.Red);
            bitmap.SetPixel(1, 0, Color.Blue);
            bitmap.Save(path, ImageFormat.Bmp);
        }
        return path;
    }

    [Fact]
    public void PatternOverlay_DefaultPattern_ThenAPickedFileTiledAtItsScale()
    {
        string pattern = RedBluePattern();
        DialogTests.OnRectangle((form, dialog) =>
        {
            Get<CheckBox>(dialog, "Chk_XMFD").Checked = false;
            Get<CheckBox>(dialog, "Chk_TADJ").Checked = true;
            // The default pattern is blank white: normal at 75 percent whitens the layer, and only the layer.
            var shown = Ui.ImageData(form);
            // The default is white at 75 percent: each channel moves three quarters of the way to
            // 255, so 60 + 0.75 x 195 ≈ 206, 160 + 0.75 x 95 ≈ 231, 220 + 0.75 x 35 ≈ 246.
            Assert.Equal(new byte[] { 206, 231, 246, 255 }, Pictures.PixelAt(shown, 20, 20));
            // Row 5 lies above the rectangle, so the pattern must not reach it.
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 20, 5), Pictures.PixelAt(shown, 20, 5));

            // Full opacity, so the picked pattern's red shows without mixing.
            Ui.Scroll(Get<TrackBar>(dialog, "TB_Opacity_TA"), 100);
            Assert.Equal(100, Get<NumericUpDown>(dialog, "Opacity_TA").Value);
            Ui.AnswerFile(pattern);
            Ui.Raise(Get<PictureBox>(dialog, "PicPattern_TA"), "OnClick", EventArgs.Empty);
            var reds = Row(Ui.ImageData(form), 20);
            // The pattern is tiled from the picture's left edge, not the rectangle's: even x shows
            // the red pixel (255), odd x the blue one (0).
            Assert.Equal(Enumerable.Range(12, 24).Select(x => x % 2 == 0 ? 255 : 0), reds);

            Get<NumericUpDown>(dialog, "Zoom_TA").Value = 200;
            Assert.Equal(200, Get<TrackBar>(dialog, "TB_Zoom_TA").Value);
            // At scale 200 each pattern pixel spans two columns, so the red channel repeats every
            // 4 and x % 4 of 0 or 1 is red.
            Assert.Equal(Enumerable.Range(12, 24).Select(x => x % 4 < 2 ? 255 : 0), Row(Ui.ImageData(form), 20));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void Pattern_RepeatsEveryPatternWidthTimesTheScale()
    {
        // A 3 x 1 pattern of grey levels 0, 100, 200 (BGRA, stride 12), tiled over a 12 x 1 layer.
        var pattern = new byte[] { 0, 0, 0, 255, 100, 100, 100, 255, 200, 200, 200, 255 };
        // At scale 100 the pattern repeats every 3 pixels.
        Assert.Equal(new[] { 0, 100, 200, 0, 100, 200, 0, 100, 200, 0, 100, 200 },
            Library.Red(Library.Effect("IM_FillWithPattern", Library.Opaque(12, 1), 12, 0, 100, pattern, 3, 1, 12, 100)));
        // At scale 300 each pattern pixel covers 3 columns, so the period is 9 and x = 9 starts
        // the pattern again at 0.
        Assert.Equal(new[] { 0, 0, 0, 100, 100, 100, 200, 200, 200, 0, 0, 0 },
            Library.Red(Library.Effect("IM_FillWithPattern", Library.Opaque(12, 1), 12, 0, 100, pattern, 3, 1, 12, 300)));
    }
}
