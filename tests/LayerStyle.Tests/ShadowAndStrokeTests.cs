using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Drop shadow 投影, inner shadow 内阴影, satin 光泽 and stroke 描边.</summary>
public class ShadowAndStrokeTests
{
    static T Get<T>(object form, string name) => Ui.Get<T>(form, name);

    static byte Alpha(byte[] pixels, int x, int y) => Pictures.PixelAt(pixels, x, y)[3];

    [Fact]
    public void DropShadow_FallsBelowRightAt120_AndFollowsItsControls()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            DialogTests.Only(dialog, "Chk_TY");
            Ui.Scroll(Get<TrackBar>(dialog, "TB_Angle_TY"), 120);
            var shown = Ui.ImageData(form);
            Assert.True(Alpha(shown, 37, 31) > 0 && Alpha(shown, 3, 2) == 0);
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 20, 20), Pictures.PixelAt(shown, 20, 20));
            DialogTests.SlidersInStep(form, dialog, ("TB_Angle_TY", "Angle_TY", -60, 30), ("TB_Opacity_TY", "Opacity_TY", 100, 50),
                ("TB_Distance_TY", "Distance_TY", 10, 3), ("TB_Choke_TY", "Choke_TY", 0, 100), ("TB_Size_TY", "Size_TY", 4, 15),
                ("TB_Noise_TY", "Noise_TY", 50, 20));
            DialogTests.ChoicesChange(form, dialog, "CmbContour_TY", 1, 6);
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_TY", 1);
            DialogTests.PickColour(form, dialog, "PicColor_TY", Color.FromArgb(0, 0, 255));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void InnerShadow_LiesOnTheInnerEdgesTowardTheLight_AndFollowsItsControls()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            DialogTests.Only(dialog, "Chk_NYY");
            Get<NumericUpDown>(dialog, "Size_NYY").Value = 0;
            Ui.Scroll(Get<TrackBar>(dialog, "TB_Angle_NYY"), 120);
            var shown = Ui.ImageData(form);
            Assert.NotEqual(Pictures.PixelAt(Pictures.Layer, 13, 11), Pictures.PixelAt(shown, 13, 11));
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 34, 28), Pictures.PixelAt(shown, 34, 28));
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 10, 8), Pictures.PixelAt(shown, 10, 8));
            DialogTests.SlidersInStep(form, dialog, ("TB_Size_NYY", "Size_NYY", 6, 3), ("TB_Opacity_NYY", "Opacity_NYY", 50, 100),
                ("TB_Distance_NYY", "Distance_NYY", 8, 3), ("TB_Choke_NYY", "Choke_NYY", 100, 0), ("TB_Noise_NYY", "Noise_NYY", 60, 30),
                ("TB_Angle_NYY", "Angle_NYY", -60, 30));
            DialogTests.ChoicesChange(form, dialog, "CmbContour_NYY", 1, 7);
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_NYY", 0);
            DialogTests.PickColour(form, dialog, "PicColor_NYY", Color.FromArgb(255, 0, 0));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void Satin_ShowsNearTheEdgesAlongItsAngle_AndFollowsItsControls()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            DialogTests.Only(dialog, "Chk_GZ");
            var shown = Ui.ImageData(form);
            Assert.NotEqual(Pictures.PixelAt(Pictures.Layer, 13, 20), Pictures.PixelAt(shown, 13, 20));
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 24, 20), Pictures.PixelAt(shown, 24, 20));
            DialogTests.SlidersInStep(form, dialog, ("TB_Opacity_GZ", "Opacity_GZ", 50, 100), ("TB_Angle_GZ", "Angle_GZ", 90, 0),
                ("TB_Distance_GZ", "Distance_GZ", 4, 8), ("TB_Size_GZ", "Size_GZ", 6, 0));
            var before = Ui.ImageData(form);
            Get<CheckBox>(dialog, "ChkInvert_GZ").Checked = true;
            Assert.NotEqual(before, Ui.ImageData(form));
            DialogTests.ChoicesChange(form, dialog, "CmbContour_GZ", 1);
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_GZ", 0);
            DialogTests.PickColour(form, dialog, "PicColor_GZ", Color.FromArgb(255, 0, 0));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void Stroke_OutsideByDefault_ThenInsideAndCentre_AndFollowsItsControls()
    {
        DialogTests.OnRectangle((form, dialog) =>
        {
            DialogTests.Only(dialog, "CHK_MB");
            var shown = Ui.ImageData(form);
            Assert.Equal(new byte[] { 0, 255, 0, 191 }, Pictures.PixelAt(shown, 10, 20));               // lime at 75 percent
            Assert.Equal(0, Alpha(shown, 9, 20));
            Assert.Equal(Pictures.PixelAt(Pictures.Layer, 12, 20), Pictures.PixelAt(shown, 12, 20));
            Assert.False(Get<RadioButton>(dialog, "Rad_Center_MB").Enabled);

            DialogTests.ChoicesChange(form, dialog, "CmbPos_MB", 1);
            Assert.True(Get<RadioButton>(dialog, "Rad_Center_MB").Enabled);
            Assert.Equal(0, Alpha(Ui.ImageData(form), 11, 20));
            var before = Ui.ImageData(form);
            Get<RadioButton>(dialog, "Rad_Center_MB").Checked = true;
            Assert.NotEqual(before, Ui.ImageData(form));

            DialogTests.ChoicesChange(form, dialog, "CmbPos_MB", 2);
            Assert.False(Get<RadioButton>(dialog, "Rad_Center_MB").Enabled);
            DialogTests.SlidersInStep(form, dialog, ("TB_Size_MB", "Size_MB", 5, 3), ("TB_Opacity_MB", "Opacity_MB", 50, 100),
                ("TB_Soft_MB", "Soft_MB", 3, 1), ("TB_Noise_MB", "Noise_MB", 50, 10));
            DialogTests.ChoicesChange(form, dialog, "CmbContour_MB", 1);
            DialogTests.ChoicesChange(form, dialog, "CmbBlendMode_MB", 3);
            DialogTests.PickColour(form, dialog, "PicColor_MB", Color.FromArgb(255, 0, 0));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    static byte[] At(byte[] pixels, int x, int y) => pixels.Skip((y * 20 + x) * 4).Take(4).ToArray();

    static byte[] Shadow(string effect, float angle, int distance, int choke, int size, int noise = 0, int contour = 0, int blendOp = 0) =>
        Library.Effect(effect, Pictures.Square(), 20, blendOp, 100, 0, 0, 0, angle, distance, choke, size, noise, Library.Curve(contour));

    [Fact]
    public void DropShadow_FallsAwayFromTheLight_UnderTheLayer()
    {
        var shadow = Shadow("IM_DropShadow", 120, 6, 0, 0);                       // moved 3 right, 5 down
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, At(shadow, 16, 17));
        Assert.Equal(0, At(shadow, 16, 9)[3]);
        Assert.Equal(0, At(shadow, 4, 4)[3]);
        Assert.Equal(At(Pictures.Square(), 10, 10), At(shadow, 10, 10));                   // hidden under the opaque layer
        var turned = Shadow("IM_DropShadow", -60, 6, 0, 0);
        Assert.Equal(255, At(turned, 4, 3)[3]);
        Assert.Equal(0, At(turned, 16, 17)[3]);
    }

    [Fact]
    public void DropShadow_ChokeAndSizeWidenIt_ContourShapesIt_NoiseVariesItTheSameEachRun()
    {
        // Three pixels right of the square's edge, with no distance.
        Assert.Equal(0, At(Shadow("IM_DropShadow", 0, 0, 0, 0), 17, 10)[3]);
        int blurred = At(Shadow("IM_DropShadow", 0, 0, 0, 4), 17, 10)[3];
        Assert.InRange(blurred, 1, 254);
        Assert.Equal(255, At(Shadow("IM_DropShadow", 0, 0, 100, 4), 17, 10)[3]);
        Assert.NotEqual(blurred, At(Shadow("IM_DropShadow", 0, 0, 0, 4, contour: 1), 17, 10)[3]);

        var noisy = Shadow("IM_DropShadow", 0, 0, 0, 4, noise: 50);
        Assert.NotEqual(Shadow("IM_DropShadow", 0, 0, 0, 4), noisy);
        Assert.Equal(noisy, Shadow("IM_DropShadow", 0, 0, 0, 4, noise: 50));
    }

    [Fact]
    public void InnerShadow_LiesInsideAlongTheEdgesTowardTheLight()
    {
        var shadow = Shadow("IM_InnerShadow", 120, 4, 0, 0);                       // the outside moved 2 right, 3 down
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, At(shadow, 6, 10));
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, At(shadow, 10, 7));
        Assert.Equal(At(Pictures.Square(), 10, 10), At(shadow, 10, 10));
        Assert.Equal(At(Pictures.Square(), 14, 14), At(shadow, 14, 14));
        Assert.Equal(At(Pictures.Square(), 2, 2), At(shadow, 2, 2));
    }

    [Fact]
    public void Satin_ShowsWhereTheMovedCopiesDiffer_InvertReversesIt()
    {
        byte[] Satin(int invert) => Library.Effect("IM_Gloss", Pictures.Square(), 20, 0, 100, 0, 0, 0, 0f, 2, 0, invert, Library.Curve(0));
        var satin = Satin(0);
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, At(satin, 5, 10));
        Assert.Equal(At(Pictures.Square(), 10, 10), At(satin, 10, 10));
        var inverted = Satin(1);
        Assert.Equal(At(Pictures.Square(), 5, 10), At(inverted, 5, 10));
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, At(inverted, 10, 10));
    }

    static byte[] Stroke(int size, int position, int soften = 0, int edge = 0) =>
        Library.Effect("IM_Stroke", Pictures.Square(), 20, 0, 100, 0, 0, 255, size, position, soften, edge, 0, Library.Curve(0));

    static readonly byte[] Red = { 0, 0, 255, 255 };

    [Fact]
    public void Stroke_CoversItsSideOfTheEdge()
    {
        var outside = Stroke(2, 0);
        Assert.Equal(Red, At(outside, 3, 10));
        Assert.Equal(Red, At(outside, 4, 10));
        Assert.Equal(0, At(outside, 2, 10)[3]);
        Assert.Equal(At(Pictures.Square(), 5, 10), At(outside, 5, 10));

        var inside = Stroke(2, 1);
        Assert.Equal(Red, At(inside, 5, 10));
        Assert.Equal(Red, At(inside, 6, 10));
        Assert.Equal(At(Pictures.Square(), 7, 10), At(inside, 7, 10));
        Assert.Equal(0, At(inside, 4, 10)[3]);

        var centred = Stroke(2, 2);
        Assert.Equal(Red, At(centred, 4, 10));
        Assert.Equal(Red, At(centred, 5, 10));
        Assert.Equal(0, At(centred, 3, 10)[3]);
        Assert.Equal(At(Pictures.Square(), 6, 10), At(centred, 6, 10));
    }

    [Fact]
    public void Stroke_InsideCentreCoversThePixelsFarthestFromTheEdge_SoftenBlursItsEdges()
    {
        var centre = Stroke(2, 1, edge: 1);
        Assert.Equal(Red, At(centre, 9, 9));
        Assert.Equal(At(Pictures.Square(), 5, 9), At(centre, 5, 9));
        Assert.Equal(At(Pictures.Square(), 6, 9), At(centre, 6, 9));

        Assert.InRange(At(Stroke(2, 0, soften: 2), 2, 10)[3], 1, 254);
    }
}
