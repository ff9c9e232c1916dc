/*
 * Tests the blending shared by all effects by running IM_FillWithColor on short rows of BGRA
 * pixels. Each mode number is passed directly, as UpdateImage passes a combo index. The tests
 * cover coverage by alpha, opacity, separable and non-separable modes, and dissolve.
 */
using System;
using System.Drawing;
using System.Linq;
using Xunit;

/// <summary>The blending that every effect shares, seen through the colour overlay.</summary>
public class BlendingTests
{
    /// <summary>Overlays colour on a row of BGRA pixels whose own alpha is the layer, as UpdateImage does.</summary>
    internal static byte[] Fill(byte[] pixels, int blendOp, int opacity, Color colour) =>
        Library.Effect("IM_FillWithColor", pixels, pixels.Length / 4, blendOp, opacity, (int)colour.B, (int)colour.G, (int)colour.R);

    /// <summary>
    /// Builds a Color from the B, G, R bytes of the pixel at index.
    /// </summary>
    static Color ColourOf(byte[] pixels, int index) => Color.FromArgb(pixels[index * 4 + 2], pixels[index * 4 + 1], pixels[index * 4]);

    /// <summary>
    /// Weights R, G and B by 0.3, 0.59 and 0.11. The hue, saturation, colour and luminosity modes
    /// are checked against this to within 1.5.
    /// </summary>
    static double Lum(Color c) => 0.3 * c.R + 0.59 * c.G + 0.11 * c.B;

    [Fact]
    public void Overlay_ChangesAPixelOnlyAsFarAsItBelongsToTheLayer_AndKeepsItsAlpha()
    {
        // Alpha 255 turns the pixel fully black, and alpha 128 moves it about halfway, 100 to 50
        // and 200 to 100. Alpha 0 leaves it untouched, and the alpha byte itself is never changed.
        var result = Fill(new byte[] { 100, 150, 200, 255, 100, 150, 200, 128, 100, 150, 200, 0 }, 0, 100, Color.Black);
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, result.Take(4));
        Assert.Equal(new byte[] { 50, 75, 100, 128 }, result.Skip(4).Take(4));
        Assert.Equal(new byte[] { 100, 150, 200, 0 }, result.Skip(8));
    }

    [Fact]
    public void Opacity_MovesThePixelThatFarTowardTheBlend()
    {
        var pixel = new byte[] { 100, 150, 200, 255 };
        Assert.Equal(pixel, Fill(pixel, 0, 0, Color.Black));
        // Opacity 40 moves each channel 40% of the way to black: 100 becomes 60, 150 becomes 90
        // and 200 becomes 120.
        Assert.Equal(new byte[] { 60, 90, 120, 255 }, Fill(pixel, 0, 40, Color.Black));
        // The colour R10, G20, B30 is written in B, G, R order as 30, 20, 10.
        Assert.Equal(new byte[] { 30, 20, 10, 255 }, Fill(pixel, 0, 100, Color.FromArgb(10, 20, 30)));
    }

    [Fact]
    public void SeparableModes_GiveTheirKnownResults()
    {
        var pixel = new byte[] { 100, 150, 200, 255 };
        Assert.Equal(pixel, Fill(pixel, 3, 100, Color.White));                                   // multiply by white
        Assert.Equal(pixel, Fill(pixel, 8, 100, Color.Black));                                   // screen by black
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, Fill(pixel, 19, 100, Color.FromArgb(200, 150, 100))); // difference of equals
        Assert.Equal(new byte[] { 100, 100, 100, 255 }, Fill(pixel, 2, 100, Color.FromArgb(100, 100, 100))); // darken
        Assert.Equal(new byte[] { 150, 150, 200, 255 }, Fill(pixel, 7, 100, Color.FromArgb(150, 150, 150))); // lighten
        // Subtract clamps at zero: 100-100 gives 0 and 150-100 gives 50.
        Assert.Equal(new byte[] { 0, 50, 100, 255 }, Fill(pixel, 21, 100, Color.FromArgb(100, 100, 100))); // subtract
        // Hard mix with 128 sends each channel to an extreme: 100 goes to 0, while 150 and 200 go
        // to 255.
        Assert.Equal(new byte[] { 0, 255, 255, 255 }, Fill(pixel, 18, 100, Color.FromArgb(128, 128, 128))); // hard mix
        Assert.Equal(new byte[] { 100, 150, 200, 255 }, Fill(pixel, 6, 100, Color.White));       // darker colour keeps the darker
        Assert.Equal(new byte[] { 255, 255, 255, 255 }, Fill(pixel, 11, 100, Color.White));     // lighter colour takes the lighter
    }

    [Fact]
    public void NonSeparableModes_KeepLuminosityOrHueAsTheyShould()
    {
        var pixel = new byte[] { 90, 120, 140, 255 };
        var below = ColourOf(pixel, 0);
        var top = Color.FromArgb(60, 90, 200);

        // Modes 23 to 26 are checked as follows. Hue and colour must take the top colour's hue,
        // while saturation and luminosity keep the lower pixel's hue. All but luminosity keep the
        // lower pixel's luminance.
        var hue = ColourOf(Fill(pixel, 23, 100, top), 0);
        Assert.InRange(hue.GetHue(), top.GetHue() - 2, top.GetHue() + 2);
        Assert.InRange(Lum(hue), Lum(below) - 1.5, Lum(below) + 1.5);

        var saturation = ColourOf(Fill(pixel, 24, 100, top), 0);
        Assert.InRange(saturation.GetHue(), below.GetHue() - 2, below.GetHue() + 2);
        Assert.InRange(Lum(saturation), Lum(below) - 1.5, Lum(below) + 1.5);

        var colour = ColourOf(Fill(pixel, 25, 100, top), 0);
        Assert.InRange(colour.GetHue(), top.GetHue() - 2, top.GetHue() + 2);
        Assert.InRange(Lum(colour), Lum(below) - 1.5, Lum(below) + 1.5);

        var luminosity = ColourOf(Fill(pixel, 26, 100, top), 0);
        Assert.InRange(luminosity.GetHue(), below.GetHue() - 2, below.GetHue() + 2);
        Assert.InRange(Lum(luminosity), Lum(top) - 1.5, Lum(top) + 1.5);
    }

    [Fact]
    public void Dissolve_ShowsTheColourWholeOnAShareOfPixelsEqualToTheOpacity_TheSameEachRun()
    {
        var pixels = Enumerable.Repeat(new byte[] { 100, 150, 200, 255 }, 10000).SelectMany(p => p).ToArray();
        // Opacity 30 over 10000 pixels expects about 3000 fully red ones, allowing 2700 to 3300,
        // and every other pixel must be left exactly as it was.
        var result = Fill(pixels, 1, 30, Color.Red);
        int changed = 0;
        for (int i = 0; i < result.Length; i += 4)
        {
            bool red = result[i] == 0 && result[i + 1] == 0 && result[i + 2] == 255;
            Assert.True(red || result.Skip(i).Take(4).SequenceEqual(pixels.Take(4)), $"pixel {i / 4} is neither");
            if (red) changed++;
        }
        Assert.InRange(changed, 2700, 3300);
        // A second run must give the same bytes, so the choice of pixels does not vary between
        // calls.
        Assert.Equal(result, Fill(pixels, 1, 30, Color.Red));
    }
}
