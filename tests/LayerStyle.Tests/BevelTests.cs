/*
 * Checks the bevel effect in two ways. Through the dialog, the preview of a rectangle must
 * brighten its upper and left edges, darken its lower and right edges, and leave the interior and
 * background alone. Directly in the library, IM_BevelAndEmboss is run on a 20-pixel-wide square.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Bevel and emboss 斜面和浮雕, the page the dialog opens on.</summary>
public class BevelTests
{
    static T Get<T>(object form, string name) => Ui.Get<T>(form, name);

    /// <summary>
    /// Adds the B, G and R bytes of a BGRA pixel as a rough brightness.
    /// </summary>
    static int Sum(byte[] pixel) => pixel[0] + pixel[1] + pixel[2];

    [Fact]
    public void Bevel_LightsTheUpperLeftEdgeAndShadesTheLowerRight_AndFollowsItsControls()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            var shown = Ui.ImageData(form);
            int layer = Sum(Pictures.PixelAt(Pictures.Layer, 20, 20));
            Assert.True(Sum(Pictures.PixelAt(shown, 20, 10)) > layer && Sum(Pictures.PixelAt(shown, 12, 20)) > layer);
            Assert.True(Sum(Pictures.PixelAt(shown, 20, 29)) < layer && Sum(Pictures.PixelAt(shown, 35, 20)) < layer);
            // (24, 20) lies in the flat interior and (20, 5) outside the layer, and both must
            // match the plain layer.
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 24, 20), Pictures.PixelAt(shown, 24, 20));
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 20, 5), Pictures.PixelAt(shown, 20, 5));
            DialogTests.SlidersInStep(form, dialog, ("TB_Size_XMFD", "Size_XMFD", 3, 7), ("TB_SoftenSize_XMFD", "SoftenSize_XMFD", 2, 0),
                ("TB_Angle_XMFD", "Angle_XMFD", -60, 120), ("TB_Height_XMFD", "Height_XMFD", 60, 20), ("TB_Depth_XMFD", "Depth_XMFD", 300, 50),
                ("TB_Opacity_XMFD_H", "Opacity_XMFD_H", 100, 40), ("TB_Opacity_XMFD_S", "Opacity_XMFD_S", 100, 40));
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_XMFD_H", 3);
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_XMFD_S", 8);
            DialogTests.PickColour(form, dialog, "PicHighlight_XMFD", Color.FromArgb(255, 255, 0));
            DialogTests.PickColour(form, dialog, "PicShadow_XMFD", Color.FromArgb(0, 0, 128));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    /// <summary>
    /// Reads the blue byte of pixel (x, y) in a 20-pixel-wide BGRA buffer. For (5, 9) that is index
    /// (9*20+5)*4 = 740.
    /// </summary>
    static int Grey(byte[] pixels, int x, int y) => pixels[(y * 20 + x) * 4];

    /// <summary>
    /// The arguments after the width follow UpdateImage's order: size, soften 0, angle, height 30
    /// and depth. Then come highlight blend 0, its opacity and white B, G, R, and then shadow blend
    /// 0, its opacity and black.
    /// </summary>
    static byte[] Bevel(int size = 3, float angle = 120, int depth = 100, int highlight = 100, int shadow = 100) =>
        Library.Effect("IM_BevelAndEmboss", Pictures.Square(), 20, size, 0, angle, 30f, depth, 0, highlight, 255, 255, 255, 0, shadow, 0, 0, 0);

    [Fact]
    public void Bevel_LightFrom120LightensUpperLeft_From60BelowSwapsThem_TheFlatCentreStays()
    {
        var lit = Bevel();
        Assert.True(Grey(lit, 9, 5) > 128 && Grey(lit, 5, 9) > 128);
        Assert.True(Grey(lit, 9, 14) < 128 && Grey(lit, 14, 9) < 128);
        // The flat centre keeps the square's grey of 128, and the corner (2, 2) keeps alpha 0.
        Assert.Equal(128, Grey(lit, 9, 9));
        Assert.Equal(0, lit[(2 * 20 + 2) * 4 + 3]);

        // -60 is 120 turned by 180 degrees, so the lit and shaded sides trade places.
        var turned = Bevel(angle: -60);
        Assert.True(Grey(turned, 9, 5) < 128 && Grey(turned, 9, 14) > 128);
    }

    [Fact]
    public void Bevel_LargerSizeWidensTheLitBand_DepthOrOpacityZeroChangesNothing()
    {
        // (10, 8) lies where size 6 changes the pixel but size 2 does not.
        Assert.Equal(128, Grey(Bevel(size: 2), 10, 8));
        Assert.NotEqual(128, Grey(Bevel(size: 6), 10, 8));
        // Depth 0, or both opacities 0, must return the square unchanged byte for byte.
        Assert.Equal(Pictures.Square(), Bevel(depth: 0));
        Assert.Equal(Pictures.Square(), Bevel(highlight: 0, shadow: 0));
    }
}
