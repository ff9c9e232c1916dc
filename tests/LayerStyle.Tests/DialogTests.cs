/*
 * Drives the layer-style dialog end to end. OnRectangle saves the test rectangle, opens it in a
 * fresh main window and hands both windows to a test body through WithDialog. WithDialog finds the
 * shown dialog with a polling timer and rethrows any failure once the click that opened the dialog
 * returns. The optional after callback runs only after the dialog has closed, so a test can check
 * what OK, Cancel or closing left in the main window. The helpers move one control and assert the
 * picture changed, and other test classes share them. Every test here ends the dialog itself, by
 * OK, Cancel or Close.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using LayerStyle;
using Xunit;

public class DialogTests
{
    /// <summary>Opens the layer-style dialog through 图层样式 and runs inside once it shows; inside ends by
    /// pressing OK or Cancel or closing it.</summary>
    internal static void WithDialog(FrmTest form, Action<FrmLayerStyle> inside)
    {
        // Set in the timer's tick and read only after the click returns; a WinForms timer ticks on
        // the same UI thread.
        Exception error = null;
        // Polls every 100 ms, since the dialog is not yet shown when the click that opens it
        // begins.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.OfType<FrmLayerStyle>().FirstOrDefault();
            // Until the dialog exists and is visible, the tick does nothing and waits for the next
            // one.
            if (dialog == null || !dialog.Visible) return;
            // Stopped and disposed before inside runs, so inside runs once even if it takes longer
            // than the interval.
            timer.Stop();
            timer.Dispose();
            // A failure closes the dialog so the click can return, and the exception is kept to be
            // rethrown there.
            try { inside(dialog); }
            catch (Exception x) { error = x; dialog.Close(); }
        };
        // Started before the click, so its ticks can reach the dialog once it shows.
        timer.Start();
        Ui.Click(form, "CmdLayerStyle");
        // ExceptionDispatchInfo rethrows with the original stack trace, so the test reports the
        // assertion that failed inside the dialog.
        if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>Shows the test rectangle in the main window and runs inside in the dialog opened on it.</summary>
    internal static void OnRectangle(Action<FrmTest, FrmLayerStyle> inside, Action<FrmTest> after = null)
    {
        // The rectangle goes through a PNG file so it is opened the way a user opens a picture.
        string path = Pictures.Save(Pictures.Layer);
        Ui.Run(() =>
        {
            var form = Ui.MainWindow();
            // finally closes the main window even when inside or after throws, so a failing test
            // leaves no window open for the next.
            try
            {
                MainWindowTests.Open(form, path);
                WithDialog(form, dialog => inside(form, dialog));
                // Runs only after WithDialog returns, which is after the dialog has closed.
                after?.Invoke(form);
            }
            finally { form.Close(); }
        });
    }

    static T Get<T>(object form, string name) => Ui.Get<T>(form, name);

    /// <summary>Moves each slider, then its number box: they stay in step and each move changes the picture.</summary>
    internal static void SlidersInStep(FrmTest form, FrmLayerStyle dialog, params (string Slider, string Box, int First, int Second)[] pairs)
    {
        // Each First and Second must differ from the value already set and from each other, or the
        // picture stays the same and the no-change asserts fail.
        foreach (var (slider, box, first, second) in pairs)
        {
            var before = Ui.ImageData(form);
            Ui.Scroll(Get<TrackBar>(dialog, slider), first);
            // Moving the slider must carry its value into the box.
            Assert.Equal(first, Get<NumericUpDown>(dialog, box).Value);
            var moved = Ui.ImageData(form);
            Assert.False(before.SequenceEqual(moved), slider + " left the picture as it was");
            // Now the other direction: setting the box must move the slider.
            Get<NumericUpDown>(dialog, box).Value = second;
            Assert.Equal(second, Get<TrackBar>(dialog, slider).Value);
            Assert.False(moved.SequenceEqual(Ui.ImageData(form)), box + " left the picture as it was");
        }
    }

    /// <summary>Each choice of the combo box changes the picture.</summary>
    internal static void ChoicesChange(FrmTest form, FrmLayerStyle dialog, string combo, params int[] indices)
    {
        // Each index is expected to change the picture relative to the one selected before it, so
        // consecutive indices should differ.
        foreach (int index in indices)
        {
            var before = Ui.ImageData(form);
            Get<ComboBox>(dialog, combo).SelectedIndex = index;
            Assert.False(before.SequenceEqual(Ui.ImageData(form)), $"{combo} {index} left the picture as it was");
        }
    }

    /// <summary>Clicking the swatch opens a colour dialog; the colour picked becomes the swatch's and changes the picture.</summary>
    internal static void PickColour(FrmTest form, FrmLayerStyle dialog, string swatch, Color colour)
    {
        var before = Ui.ImageData(form);
        // The colour is given before the swatch is clicked, because the click opens the colour
        // dialog that takes it.
        Ui.AnswerColour(colour);
        Ui.Raise(Get<PictureBox>(dialog, swatch), "OnClick", EventArgs.Empty);
        // Compared through ToArgb because Color equality also weighs whether a colour is named.
        Assert.Equal(colour.ToArgb(), Get<PictureBox>(dialog, swatch).BackColor.ToArgb());
        Assert.False(before.SequenceEqual(Ui.ImageData(form)), swatch + " left the picture as it was");
    }

    /// <summary>Unticks the bevel the dialog starts with and ticks the effect given.</summary>
    internal static void Only(FrmLayerStyle dialog, string check)
    {
        // Chk_XMFD is cleared first, so later picture checks see the given effect alone.
        Get<CheckBox>(dialog, "Chk_XMFD").Checked = false;
        Get<CheckBox>(dialog, check).Checked = true;
    }

    /// <summary>
    /// Back colours of the selected effect's check box and of every other one.
    /// </summary>
    static readonly Color Highlight = Color.FromArgb(51, 153, 255), Grey = Color.FromArgb(240, 240, 240);

    [Fact]
    public void Dialog_OpensOnBevelWithPreview_EachEffectSwitchesHighlightsAndEnablesItsPage()
    {
        OnRectangle((form, dialog) =>
        {
            Assert.True(Get<CheckBox>(dialog, "Chk_XMFD").Checked && Get<GroupBox>(dialog, "GP_XMFD").Visible);
            Assert.True(Get<CheckBox>(dialog, "ChkPreview").Checked);
            // OK, Cancel and the preview box must lie wholly inside the client area, so none is
            // cut off.
            var buttons = new[] { "CmdOk", "CmdCancel" }.Select(n => Get<Button>(dialog, n)).Append<Control>(Get<CheckBox>(dialog, "ChkPreview"));
            Assert.All(buttons, b => Assert.True(dialog.ClientRectangle.Contains(b.Bounds), b.Name + " lies outside the dialog"));

            // Each effect check box paired with the group box that is its page; Chk_XMFD comes
            // last, after every other box has been toggled.
            var pages = new[] { ("Chk_TY", "GP_TY_JG"), ("Chk_NYY", "GP_NYY_JG"), ("Chk_GZ", "GP_GZ"), ("Chk_YSDJ", "GP_YS"),
                ("Chk_JBDJ", "GP_JB"), ("Chk_TADJ", "GP_TA"), ("CHK_MB", "GP_MB_JG"), ("Chk_XMFD", "GP_XMFD") };
            foreach (var (check, page) in pages)
            {
                var box = Get<CheckBox>(dialog, check);
                // Toggling selects that effect: its page becomes the only visible one and its box
                // the only highlighted one, and the page is enabled exactly when the box is
                // ticked.
                box.Checked = !box.Checked;
                Assert.Equal(box.Checked, Get<GroupBox>(dialog, page).Enabled);
                Assert.All(pages, p => Assert.Equal(p.Item2 == page, Get<GroupBox>(dialog, p.Item2).Visible));
                Assert.All(pages, p => Assert.Equal(p.Item1 == check ? Highlight : Grey, Get<CheckBox>(dialog, p.Item1).BackColor));
            }
            // GP_MB_TC has no check box in the list and must follow GP_MB_JG's enabled state.
            Assert.Equal(Get<GroupBox>(dialog, "GP_MB_JG").Enabled, Get<GroupBox>(dialog, "GP_MB_TC").Enabled);
            // The title reports the last update time as a whole number of milliseconds.
            Assert.Matches("^更新用时[0-9]+ms$", dialog.Text);
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void ColourOverlay_ColourBlendModeAndOpacity_TintTheLayerOnly()
    {
        OnRectangle((form, dialog) =>
        {
            // Only the colour overlay stays ticked, so the pixel values below come from it alone.
            Get<CheckBox>(dialog, "Chk_XMFD").Checked = false;
            Get<CheckBox>(dialog, "Chk_YSDJ").Checked = true;
            // Black, normal, 75 percent: a quarter of the layer's colour is left.
            Assert.Equal(new byte[] { 15, 40, 55, 255 }, Pictures.PixelAt(Ui.ImageData(form), 20, 20));

            Ui.AnswerColour(Color.FromArgb(255, 0, 0));
            Ui.Raise(Get<PictureBox>(dialog, "PicColor_YS"), "OnClick", EventArgs.Empty);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), Get<PictureBox>(dialog, "PicColor_YS").BackColor.ToArgb());
            Get<ComboBox>(dialog, "CmbBlendMode_YS").SelectedIndex = 3;
            Ui.Scroll(Get<TrackBar>(dialog, "TB_Opacity_YS"), 100);
            Assert.Equal(100, Get<NumericUpDown>(dialog, "Opacity_YS").Value);
            // Multiply by red keeps red and drops blue and green.
            Assert.Equal(new byte[] { 0, 0, 220, 255 }, Pictures.PixelAt(Ui.ImageData(form), 20, 20));

            Get<NumericUpDown>(dialog, "Opacity_YS").Value = 50;
            Assert.Equal(50, Get<TrackBar>(dialog, "TB_Opacity_YS").Value);
            var shown = Ui.ImageData(form);
            // At 50 percent the result lies halfway between the layer and the multiplied pixel: B
            // (60 + 0) / 2 = 30, G (160 + 0) / 2 = 80, R (220 + 220) / 2 = 220.
            Assert.Equal(new byte[] { 30, 80, 220, 255 }, Pictures.PixelAt(shown, 20, 20));
            // Row 5 lies above the rectangle, where the layer is transparent, so it must come
            // through untouched.
            for (int x = 0; x < Pictures.Width; x++) Assert.Equal(Pictures.PixelAt(Pictures.Layer, x, 5), Pictures.PixelAt(shown, x, 5));
            // The picture box's image must show the same pixels as the image data.
            Pictures.AssertShownAlike(shown, Ui.Drawn(Get<PictureBox>(form, "PicImage").Image));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void Preview_OffShowsTheOriginal_OnShowsTheEffectsAgain()
    {
        OnRectangle((form, dialog) =>
        {
            // Read once before toggling, so the later checks require this same Image object to
            // show each change.
            var picture = Get<PictureBox>(form, "PicImage").Image;
            var styled = Ui.ImageData(form);
            // The default bevel already alters the layer, so with preview on the picture differs
            // from the original.
            Assert.NotEqual(Pictures.Layer, styled);
            Get<CheckBox>(dialog, "ChkPreview").Checked = false;
            Assert.Equal(Pictures.Layer, Ui.ImageData(form));
            Pictures.AssertShownAlike(Pictures.Layer, Ui.Drawn(picture));
            Get<CheckBox>(dialog, "ChkPreview").Checked = true;
            // Turning preview back on must give back exactly the styled pixels seen before.
            Assert.Equal(styled, Ui.ImageData(form));
            Pictures.AssertShownAlike(styled, Ui.Drawn(picture));
            Ui.Click(dialog, "CmdCancel");
        });
    }

    [Fact]
    public void Ok_KeepsTheStyledPixels_WhichSaveWrites()
    {
        // Filled inside the dialog, then read in after and again once the window has closed.
        byte[] styled = null;
        string path = Ui.TempFile(".png");
        OnRectangle((form, dialog) =>
        {
            // Ticked on top of the bevel the dialog starts with.
            Get<CheckBox>(dialog, "Chk_YSDJ").Checked = true;
            styled = Ui.ImageData(form);
            Ui.Click(dialog, "CmdOk");
        }, form =>
        {
            // After OK closes the dialog, the main window must still hold the styled pixels.
            Assert.Equal(styled, Ui.ImageData(form));
            MainWindowTests.Save(form, path);
        });
        Assert.NotEqual(Pictures.Layer, styled);
        // The saved PNG is compared as shown, since fully transparent pixels need not keep their
        // colour.
        using (var saved = new Bitmap(path)) Pictures.AssertShownAlike(styled, Ui.Pixels(saved));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CancelOrClosing_PutsTheOriginalPixelsBack(bool cancel)
    {
        OnRectangle((form, dialog) =>
        {
            Get<CheckBox>(dialog, "Chk_YSDJ").Checked = true;
            Assert.NotEqual(Pictures.Layer, Ui.ImageData(form));
            // cancel chooses between the Cancel button and closing the window itself; both must
            // restore the layer.
            if (cancel) Ui.Click(dialog, "CmdCancel");
            else dialog.Close();
        }, form =>
        {
            Assert.Equal(Pictures.Layer, Ui.ImageData(form));
            Pictures.AssertShownAlike(Pictures.Layer, Ui.Drawn(Get<PictureBox>(form, "PicImage").Image));
        });
    }
}
