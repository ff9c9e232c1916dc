/*
 * Renders the live preview of the layer-style dialog and keeps each track bar in step with its
 * numeric box. UpdateImage copies the untouched layer from Clone into ImageData. When preview is
 * on and Busy is false, it then runs each ticked effect in a fixed order on ImageData, and every
 * effect reads the layer's shape from one mask taken from Clone. Finally it repaints PicSrc. Most
 * handlers below change one setting and call UpdateImage. PicPattern_TA_Click loads a pattern file
 * and stores it as a 24-bit bitmap for the pattern effect.
 */
using System;
using System.Windows.Forms;

namespace LayerStyle
{
    partial class FrmLayerStyle
    {
        /// Required designer variable.
        private System.ComponentModel.IContainer components = null;

        /// Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // components can be null when the form has no designer components. Managed parts are
            // released only when disposing is true, that is, from Dispose() rather than from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilds the preview from scratch on each call. ImageData is reset from Clone before any
        /// effect runs, so effects never pile up across calls, and the result depends only on the
        /// current control values. Both buffers are handled as Width*Height BGRA pixels of 4 bytes,
        /// with rows packed at Width*4; every length and stride below uses that. A 100x50 picture
        /// is 20000 bytes with stride 400.
        /// </summary>
        private void UpdateImage()
        {
            // libgdiplus draws the picture from a cached copy and writes that copy back over the pixels at
            // the next LockBits or Save; dropping it makes what is written into ImageData shown and kept.
            this.PicSrc.Image.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, 0);
            // With preview off, or while Busy is set, the else branch shows the plain layer
            // instead of the effects.
            if (ChkPreview.Checked && !Busy)
            {
                unsafe
                {
                    // The mask holds one byte per pixel, Width*Height bytes (5000 for 100x50).
                    // AllocHGlobal memory is unmanaged and is freed by hand at the end of this
                    // block.
                    byte* Mask = (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal(this.PicSrc.Image.Height * this.PicSrc.Image.Width).ToPointer();
                    // The mask is taken from Clone, not ImageData, and only once. So every effect
                    // below sees the shape of the original layer, not what earlier effects
                    // painted.
                    IM_GetAlphaChannel(Clone, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4);
                    System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
                    // The timer starts after the mask is taken, so the reported time covers the
                    // copy and the effects only.
                    s.Start();
                    // The destination comes first, as in the pattern conversion below. After this
                    // copy every effect works in place, with ImageData as both source and
                    // destination.
                    CopyMemory(ImageData, Clone, this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
                    // A 256-entry table shared by the effects that take a contour. Each such
                    // effect refills it with IM_GetCurveTable just before its own call, so a table
                    // left by an earlier effect is never used.
                    byte* curve = (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal(256).ToPointer();
                    // The blocks run in this fixed order, and each one works on what the blocks
                    // before it left in ImageData. Moving a block therefore changes how the
                    // effects stack.
                    if (this.Chk_TY.Checked)
                    {
                        IM_GetCurveTable(CmbContour_TY.SelectedIndex, curve);
                        // Colours go to the library as B, G, R, matching the pixel byte order.
                        // Each combo's SelectedIndex is passed straight as the blend number, so
                        // the list order must match the library: index 3 is multiply and 8 is
                        // screen, as BlendingTests checks. Decimal control values are cut to int,
                        // so 2.7 becomes 2.
                        IM_DropShadow(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_TY.SelectedIndex, (int)Opacity_TY.Value, PicColor_TY.BackColor.B, PicColor_TY.BackColor.G, PicColor_TY.BackColor.R, (int)Angle_TY.Value, (int)Distance_TY.Value, (int)Choke_TY.Value, (int)Size_TY.Value, (int)Noise_TY.Value, curve);
                    }
                    if (Chk_TADJ.Checked)
                    {
                        System.Drawing.Bitmap pattern = (System.Drawing.Bitmap)this.PicPattern_TA.Image;
                        // PicPattern_TA_Click stores the pattern as 24-bit. Locking it as
                        // 32bppArgb makes GDI+ hand over a converted 4-byte-per-pixel buffer with
                        // its own Stride, and that buffer is what IM_FillWithPattern receives. The
                        // cast and the lock assume PicPattern_TA holds a Bitmap.
                        System.Drawing.Imaging.BitmapData _pattern = pattern.LockBits(new System.Drawing.Rectangle(0, 0, pattern.Width, pattern.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        IM_FillWithPattern(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_TA.SelectedIndex, (int)Opacity_TA.Value, (byte*)_pattern.Scan0, _pattern.Width, _pattern.Height, _pattern.Stride, (int)Zoom_TA.Value);
                        // The bitmap must be unlocked before anything else uses it, because a
                        // locked bitmap cannot be drawn or locked again.
                        pattern.UnlockBits(_pattern);
                    }
                    if (Chk_JBDJ.Checked)
                    {
                        // This effect takes no curve table, so curve is not refilled here. The
                        // literal false between the invert and soften flags is fixed.
                        IM_FillWithGradient(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_JB.SelectedIndex, (int)Opacity_JB.Value, (int)Angle_JB.Value, (int)Zoom_JB.Value, ChkInvert_JB.Checked, false, ChkSoften.Checked, this.CmbGradientStyle_JB.SelectedIndex, CmbGradient_JB.SelectedIndex);
                    }
                    if (Chk_YSDJ.Checked)
                    {
                        IM_FillWithColor(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_YS.SelectedIndex, (int)Opacity_YS.Value, PicColor_YS.BackColor.B, PicColor_YS.BackColor.G, PicColor_YS.BackColor.R);

                    }
                    if (Chk_GZ.Checked)
                    {
                        IM_GetCurveTable(CmbContour_GZ.SelectedIndex, curve);
                        // ChkInvert_GZ goes to the library as an int: 1 when ticked, 0 when not.
                        IM_Gloss(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_GZ.SelectedIndex, (int)Opacity_GZ.Value, PicColor_GZ.BackColor.B, PicColor_GZ.BackColor.G, PicColor_GZ.BackColor.R, (int)Angle_GZ.Value, (int)Distance_GZ.Value, (int)Size_GZ.Value, ChkInvert_GZ.Checked ? 1 : 0, curve);
                    }
                    if (Chk_NYY.Checked)
                    {
                        IM_GetCurveTable(CmbContour_NYY.SelectedIndex, curve);
                        IM_InnerShadow(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, CmbBlendMode_NYY.SelectedIndex, (int)Opacity_NYY.Value, PicColor_NYY.BackColor.B, PicColor_NYY.BackColor.G, PicColor_NYY.BackColor.R, (int)Angle_NYY.Value, (int)Distance_NYY.Value, (int)Choke_NYY.Value, (int)Size_NYY.Value, (int)Noise_NYY.Value, curve);
                    }
                    if (CHK_MB.Checked)
                    {
                        IM_GetCurveTable(CmbContour_MB.SelectedIndex, curve);
                        // The softness and noise are read from the track bars TB_Soft_MB and
                        // TB_Noise_MB, not from their numeric boxes, which the handlers below keep
                        // equal. The edge flag is 0 when Rad_Edge_MB is checked and 1 otherwise,
                        // so Rad_Center_MB matters only through Rad_Edge_MB being unchecked.
                        IM_Stroke(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, this.CmbBlendMode_MB.SelectedIndex, (int)Opacity_MB.Value, PicColor_MB.BackColor.B, PicColor_MB.BackColor.G, PicColor_MB.BackColor.R, (int)Size_MB.Value, CmbPos_MB.SelectedIndex, this.TB_Soft_MB.Value, Rad_Edge_MB.Checked ? 0 : 1, TB_Noise_MB.Value, curve);
                    }
                    if (Chk_XMFD.Checked)
                    {
                        // Unlike the int values elsewhere, angle and height are cast to float, so
                        // any fraction the boxes hold reaches the library. The highlight settings
                        // come before the shadow settings.
                        IM_BevelAndEmboss(ImageData, ImageData, Mask, PicSrc.Image.Width, PicSrc.Image.Height, PicSrc.Image.Width * 4, (int)Size_XMFD.Value, (int)SoftenSize_XMFD.Value, (float)Angle_XMFD.Value, (float)Height_XMFD.Value, (int)Depth_XMFD.Value, CmbBlendMode_XMFD_H.SelectedIndex, (int)Opacity_XMFD_H.Value, PicHighlight_XMFD.BackColor.B, PicHighlight_XMFD.BackColor.G, PicHighlight_XMFD.BackColor.R, CmbBlendMode_XMFD_S.SelectedIndex, (int)Opacity_XMFD_S.Value, PicShadow_XMFD.BackColor.B, PicShadow_XMFD.BackColor.G, PicShadow_XMFD.BackColor.R);
                    }
                    // Both buffers are released once all effects have run, and they are allocated
                    // anew on every update.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)curve);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal((System.IntPtr)Mask);
                    s.Stop();
                    // The form's title shows the elapsed milliseconds from the copy through the
                    // last effect.
                    this.Text = "更新用时" + s.ElapsedMilliseconds.ToString() + "ms";
                }
            }
            else
            {
                unsafe
                {
                    // Without effects, the preview shows the layer exactly as it is kept in Clone.
                    CopyMemory(ImageData, Clone, this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
                }
            }
            // Refresh repaints PicSrc at once, so the new ImageData is on screen before the
            // handler returns.
            this.PicSrc.Refresh();
        }
        #region Stroke  描边
        /// <summary>
        /// Every track bar and numeric box pair works this way. The Scroll handler copies the bar
        /// into the box, which raises the box's ValueChanged only if the value differs. That
        /// handler writes the bar back, which raises no Scroll, so the exchange stops after one
        /// round. Both setters throw ArgumentOutOfRangeException outside their control's
        /// Minimum..Maximum, so each pair must share one range.
        /// </summary>
        private void TB_Size_MB_Scroll(object sender, EventArgs e)
        {
            Size_MB.Value = TB_Size_MB.Value;
            UpdateImage();
        }

        private void Size_MB_ValueChanged(object sender, EventArgs e)
        {
            // (int) truncates the decimal, so a box value of 4.5 puts the bar at 4.
            TB_Size_MB.Value = (int)Size_MB.Value;
            UpdateImage();
        }

        private void CmbPos_MB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The edge and centre radios are enabled only when the position list is at index 1. At
            // other indices their checked state is still passed to IM_Stroke.
            Rad_Edge_MB.Enabled = Rad_Center_MB.Enabled = CmbPos_MB.SelectedIndex == 1;
            UpdateImage();
        }

        private void CmbBlendMode_MB_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void CmbFill_MB_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void TB_Opacity_MB_Scroll(object sender, EventArgs e)
        {
            Opacity_MB.Value = TB_Opacity_MB.Value;
            UpdateImage();
        }

        private void Opacity_MB_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_MB.Value = (int)Opacity_MB.Value;
            UpdateImage();
        }

        /// <summary>
        /// The chosen colour is kept only as the picture box's BackColor, which UpdateImage reads.
        /// Cancelling the dialog leaves the colour as it was.
        /// </summary>
        private void PicColor_MB_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicColor_MB.BackColor = CD.Color;
                UpdateImage();
            }
            UpdateImage();
        }

        #endregion

        private void ChkPreview_CheckedChanged(object sender, EventArgs e)
        {
            // Turning preview off sends UpdateImage down its else branch, which shows the plain
            // layer.
            UpdateImage();
        }
        #region
        /// <summary>
        /// These settings feed IM_Gloss, the fifth effect in UpdateImage's order. It reads
        /// CmbContour_GZ to rebuild its curve table on every call.
        /// </summary>
        private void CmbBlendMode_GZ_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void CmbContour_GZ_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void ChkInvert_GZ_CheckedChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        /// <summary>
        /// As in the other colour handlers, only OK stores a new colour and redraws.
        /// </summary>
        private void PicColor_GZ_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicColor_GZ.BackColor = CD.Color;
                UpdateImage();
            }
        }

        private void TB_Opacity_GZ_Scroll(object sender, EventArgs e)
        {
            Opacity_GZ.Value = TB_Opacity_GZ.Value;
            UpdateImage();
        }

        private void Opacity_GZ_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_GZ.Value = (int)Opacity_GZ.Value;
            UpdateImage();
        }

        /// <summary>
        /// Angle_GZ is what UpdateImage passes; this bar only mirrors it through the pair exchange.
        /// </summary>
        private void TB_Angle_GZ_Scroll(object sender, EventArgs e)
        {
            Angle_GZ.Value = TB_Angle_GZ.Value;
            UpdateImage();
        }

        private void Angle_GZ_ValueChanged(object sender, EventArgs e)
        {
            TB_Angle_GZ.Value = (int)Angle_GZ.Value;
            UpdateImage();
        }

        private void TB_Distance_GZ_Scroll(object sender, EventArgs e)
        {
            Distance_GZ.Value = TB_Distance_GZ.Value;
            UpdateImage();
        }

        private void Distance_GZ_ValueChanged(object sender, EventArgs e)
        {
            TB_Distance_GZ.Value = (int)Distance_GZ.Value;
            UpdateImage();
        }

        private void TB_Size_GZ_Scroll(object sender, EventArgs e)
        {
            Size_GZ.Value = TB_Size_GZ.Value;
            UpdateImage();
        }

        private void Size_GZ_ValueChanged(object sender, EventArgs e)
        {
            TB_Size_GZ.Value = (int)Size_GZ.Value;
            UpdateImage();
        }
        #endregion

        /// <summary>
        /// These settings feed IM_InnerShadow, which runs after the gloss and before the stroke.
        /// </summary>
        private void CmbBlendMode_NYY_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void PicColor_NYY_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicColor_NYY.BackColor = CD.Color;
                UpdateImage();
            }
        }

        /// <summary>
        /// A new contour takes effect because UpdateImage rebuilds the curve table from the
        /// selected index on every call.
        /// </summary>
        private void CmbContour_NYY_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void TB_Opacity_NYY_Scroll(object sender, EventArgs e)
        {
            Opacity_NYY.Value = TB_Opacity_NYY.Value;
            UpdateImage();
        }

        private void Opacity_NYY_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_NYY.Value = (int)Opacity_NYY.Value;
            UpdateImage();
        }

        private void TB_Angle_NYY_Scroll(object sender, EventArgs e)
        {
            Angle_NYY.Value = TB_Angle_NYY.Value;
            UpdateImage();
        }

        private void Angle_NYY_ValueChanged(object sender, EventArgs e)
        {
            TB_Angle_NYY.Value = (int)Angle_NYY.Value;
            UpdateImage();
        }

        private void TB_Distance_NYY_Scroll(object sender, EventArgs e)
        {
            Distance_NYY.Value = TB_Distance_NYY.Value;
            UpdateImage();
        }

        private void Distance_NYY_ValueChanged(object sender, EventArgs e)
        {
            TB_Distance_NYY.Value = (int)Distance_NYY.Value;
            UpdateImage();
        }

        /// <summary>
        /// The handlers in this pair are listed in the other order, but they work the same way as
        /// every other pair.
        /// </summary>
        private void Choke_NYY_ValueChanged(object sender, EventArgs e)
        {
            TB_Choke_NYY.Value = (int)Choke_NYY.Value;
            UpdateImage();
        }

        private void TB_Choke_NYY_Scroll(object sender, EventArgs e)
        {
            Choke_NYY.Value = TB_Choke_NYY.Value;
            UpdateImage();
        }

        private void Size_NYY_ValueChanged(object sender, EventArgs e)
        {
            TB_Size_NYY.Value = (int)Size_NYY.Value;
            UpdateImage();
        }

        private void TB_Size_NYY_Scroll(object sender, EventArgs e)
        {
            Size_NYY.Value = TB_Size_NYY.Value;
            UpdateImage();
        }

        /// <summary>
        /// These settings feed IM_DropShadow, the first effect to run, so every later effect is
        /// drawn over its result.
        /// </summary>
        private void CmbBlendMode_TY_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void PicColor_TY_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicColor_TY.BackColor = CD.Color;
                UpdateImage();
            }
        }

        private void TB_Opacity_TY_Scroll(object sender, EventArgs e)
        {
            Opacity_TY.Value = TB_Opacity_TY.Value;
            UpdateImage();
        }

        private void Opacity_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_TY.Value = (int)Opacity_TY.Value;
            UpdateImage();
        }

        private void TB_Angle_TY_Scroll(object sender, EventArgs e)
        {
            Angle_TY.Value = TB_Angle_TY.Value;
            UpdateImage();
        }

        private void Angle_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Angle_TY.Value = (int)Angle_TY.Value;
            UpdateImage();
        }

        private void TB_Distance_TY_Scroll(object sender, EventArgs e)
        {
            Distance_TY.Value = TB_Distance_TY.Value;
            UpdateImage();
        }

        private void Distance_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Distance_TY.Value = (int)Distance_TY.Value;
            UpdateImage();
        }

        /// <summary>
        /// Choke_TY, not the bar, is what IM_DropShadow receives.
        /// </summary>
        private void TB_Choke_TY_Scroll(object sender, EventArgs e)
        {
            Choke_TY.Value = TB_Choke_TY.Value;
            UpdateImage();
        }

        private void Choke_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Choke_TY.Value = (int)Choke_TY.Value;
            UpdateImage();
        }

        private void TB_Size_TY_Scroll(object sender, EventArgs e)
        {
            Size_TY.Value = TB_Size_TY.Value;
            UpdateImage();
        }

        private void Size_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Size_TY.Value = (int)Size_TY.Value;
            UpdateImage();
        }

        private void CmbContour_TY_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        /// <summary>
        /// These settings feed IM_FillWithColor, which takes a colour but no curve table or angle.
        /// </summary>
        private void CmbBlendMode_YS_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void PicColor_YS_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicColor_YS.BackColor = CD.Color;
                UpdateImage();
            }
        }

        private void TB_Opacity_YS_Scroll(object sender, EventArgs e)
        {
            Opacity_YS.Value = TB_Opacity_YS.Value;
            UpdateImage();
        }

        private void Opacity_YS_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_YS.Value = (int)Opacity_YS.Value;
            UpdateImage();
        }

        /// <summary>
        /// These settings feed IM_FillWithPattern, the second effect in UpdateImage's order.
        /// </summary>
        private void CmbBlendMode_TA_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void TB_Opacity_TA_Scroll(object sender, EventArgs e)
        {
            Opacity_TA.Value = TB_Opacity_TA.Value;
            UpdateImage();
        }

        private void Opacity_TA_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_TA.Value = (int)Opacity_TA.Value;
            UpdateImage();
        }

        private void GP_TA_Enter(object sender, EventArgs e)
        {

        }

        private void TB_Zoom_TA_Scroll(object sender, EventArgs e)
        {
            Zoom_TA.Value = TB_Zoom_TA.Value;
            UpdateImage();
        }

        /// <summary>
        /// Zoom_TA goes to IM_FillWithPattern as an int and is its last argument.
        /// </summary>
        private void Zoom_TA_ValueChanged(object sender, EventArgs e)
        {
            TB_Zoom_TA.Value = (int)Zoom_TA.Value;
            UpdateImage();
        }

        /// <summary>
        /// Loads a picture file as the pattern and stores it as 24-bit RGB, the form that
        /// UpdateImage locks and converts to 32-bit. A 24-bit file is kept as loaded. Any other
        /// format is copied into a new 24-bit bitmap, and the loaded one is disposed.
        /// </summary>
        private void PicPattern_TA_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog p = new OpenFileDialog();
            // All files is the first entry, so it is the filter selected when the dialog opens.
            p.Filter = "All files(*.*) |*.*|Bitmap files (*.Bitmap)|*.Bmp|Jpeg files (*.jpg)|*.jpg|Png files (*.png)|*.png";
            if (p.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Bitmap pattern = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(p.FileName);
                // The previous pattern is kept so it can be disposed only after the PictureBox
                // holds the new one. This assumes PicPattern_TA already has an image, because
                // Dispose is called on it without a check.
                System.Drawing.Image OldPattern = this.PicPattern_TA.Image;
                if (pattern.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                {
                    this.PicPattern_TA.Image = pattern;
                }
                else
                {
                    // Rows of a 24bpp bitmap are padded to a multiple of 4 bytes, so each row
                    // below is found through Stride. For example, width 10 gives 30 bytes of
                    // pixels in a 32-byte row.
                    System.Drawing.Bitmap NewPattern = new System.Drawing.Bitmap(pattern.Width, pattern.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    System.Drawing.Imaging.BitmapData NewData = NewPattern.LockBits(new System.Drawing.Rectangle(0, 0, NewPattern.Width, NewPattern.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    unsafe
                    {
                        if (pattern.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                        {
                            System.Drawing.Imaging.BitmapData oldData = pattern.LockBits(new System.Drawing.Rectangle(0, 0, pattern.Width, pattern.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            // Entries is read once before the loop because each access to
                            // Image.Palette builds a new copy.
                            System.Drawing.Color[] Palette = pattern.Palette.Entries;
                            for (int i = 0; i < pattern.Height; i++)
                            {
                                byte* Src = (byte*)oldData.Scan0.ToPointer() + i * oldData.Stride;
                                byte* Dst = (byte*)NewData.Scan0.ToPointer() + i * NewData.Stride;
                                // Each palette index byte becomes three bytes, B, G, R, taken from
                                // that palette entry.
                                for (int j = 0; j < pattern.Width; j++)
                                {
                                    *Dst++ = Palette[Src[j]].B;
                                    *Dst++ = Palette[Src[j]].G;
                                    *Dst++ = Palette[Src[j]].R;
                                }
                            }
                            pattern.UnlockBits(oldData);
                        }
                        else if (pattern.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                        {
                            System.Drawing.Imaging.BitmapData oldData = pattern.LockBits(new System.Drawing.Rectangle(0, 0, pattern.Width, pattern.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            for (int i = 0; i < pattern.Height; i++)
                            {
                                byte* Src = (byte*)oldData.Scan0.ToPointer() + i * oldData.Stride;
                                byte* Dst = (byte*)NewData.Scan0.ToPointer() + i * NewData.Stride;
                                // Each channel is scaled by alpha/255 and the alpha byte is
                                // dropped, so transparent areas turn black. B 200 with A 128 gives
                                // 200*128/255 = 100 after integer division, and A 0 gives 0.
                                for (int j = 0; j < pattern.Width; j++)
                                {

                                    *Dst = (byte)((*Src) * (*(Src + 3)) / 255);
                                    *(Dst + 1) = (byte)((*(Src + 1)) * (*(Src + 3)) / 255);
                                    *(Dst + 2) = (byte)((*(Src + 2)) * (*(Src + 3)) / 255);
                                    // The source advances 4 bytes per pixel and the destination 3,
                                    // matching the two formats.
                                    Src += 4;
                                    Dst += 3;
                                }
                            }
                            pattern.UnlockBits(oldData);
                        }
                        else
                        {
                            // Every other format is converted to 24 bits by LockBits itself.
                            System.Drawing.Imaging.BitmapData oldData = pattern.LockBits(new System.Drawing.Rectangle(0, 0, pattern.Width, pattern.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                            // Both bitmaps are 24-bit with the same width, so their strides match.
                            // The whole image therefore copies as one block of Stride*Height
                            // bytes, padding included.
                            CopyMemory((byte*)NewData.Scan0, (byte*)oldData.Scan0, NewData.Stride * pattern.Height);
                            pattern.UnlockBits(oldData);
                        }
                    }
                    // NewPattern is unlocked before it is shown, because a locked bitmap cannot be
                    // drawn.
                    NewPattern.UnlockBits(NewData);
                    this.PicPattern_TA.Image = NewPattern;
                    // The loaded bitmap is only a source here and is released once its pixels have
                    // been copied.
                    pattern.Dispose();
                }
                OldPattern.Dispose();
                // The redraw comes after the swap, so the pattern effect reads the new image.
                UpdateImage();
            }
        }

        /// <summary>
        /// These settings feed IM_FillWithGradient, the third effect in UpdateImage's order.
        /// </summary>
        private void CmbBlendMode_JB_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void TB_Opacity_JB_Scroll(object sender, EventArgs e)
        {
            Opacity_JB.Value = TB_Opacity_JB.Value;
            UpdateImage();
        }

        private void Opacity_JB_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_JB.Value = (int)Opacity_JB.Value;
            UpdateImage();
        }

        private void CmbGradient_JB_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        /// <summary>
        /// The invert flag goes to IM_FillWithGradient as a bool, unlike the gloss invert, which is
        /// sent as 0 or 1.
        /// </summary>
        private void ChkInvert_JB_CheckedChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void TB_Angle_JB_Scroll(object sender, EventArgs e)
        {
            Angle_JB.Value = TB_Angle_JB.Value;
            UpdateImage();
        }

        private void Angle_JB_ValueChanged(object sender, EventArgs e)
        {
            TB_Angle_JB.Value = (int)Angle_JB.Value;
            UpdateImage();
        }

        private void TB_Zoom_JB_Scroll(object sender, EventArgs e)
        {
            Zoom_JB.Value = TB_Zoom_JB.Value;
            UpdateImage();
        }

        private void Zoom_JB_ValueChanged(object sender, EventArgs e)
        {
            TB_Zoom_JB.Value = (int)Zoom_JB.Value;
            UpdateImage();
        }

        private void GP_Frame_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The style index and the gradient index are passed as separate arguments, the style
        /// first.
        /// </summary>
        private void CmbGradientStyle_JB_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        /// <summary>
        /// These settings feed IM_BevelAndEmboss, which runs last and so works on the output of
        /// every other ticked effect.
        /// </summary>
        private void PicHighlight_XMFD_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicHighlight_XMFD.BackColor = CD.Color;
                UpdateImage();
            }
        }

        private void PicShadow_XMFD_Click(object sender, EventArgs e)
        {
            ColorDialog CD = new ColorDialog();
            if (CD.ShowDialog() == DialogResult.OK)
            {
                PicShadow_XMFD.BackColor = CD.Color;
                UpdateImage();
            }
        }

        private void TB_Height_XMFD_Scroll(object sender, EventArgs e)
        {
            Height_XMFD.Value = TB_Height_XMFD.Value;
            UpdateImage();
        }

        private void Height_XMFD_ValueChanged(object sender, EventArgs e)
        {
            // (int) drops any fraction for the bar, while the box value itself goes to the library
            // as a float.
            TB_Height_XMFD.Value = (int)Height_XMFD.Value;
            UpdateImage();

        }

        private void Angle_XMFD_ValueChanged(object sender, EventArgs e)
        {
            TB_Angle_XMFD.Value = (int)Angle_XMFD.Value;
            UpdateImage();
        }

        private void TB_Angle_XMFD_Scroll(object sender, EventArgs e)
        {
            Angle_XMFD.Value = TB_Angle_XMFD.Value;
            UpdateImage();
        }

        /// <summary>
        /// The size and soften size are separate arguments to IM_BevelAndEmboss, with the size
        /// first.
        /// </summary>
        private void Size_XMFD_ValueChanged(object sender, EventArgs e)
        {
            TB_Size_XMFD.Value = (int)Size_XMFD.Value;
            UpdateImage();

        }

        private void TB_Size_XMFD_Scroll(object sender, EventArgs e)
        {
            Size_XMFD.Value = TB_Size_XMFD.Value;
            UpdateImage();
        }

        private void TB_Depth_XMFD_Scroll(object sender, EventArgs e)
        {
            Depth_XMFD.Value = TB_Depth_XMFD.Value;
            UpdateImage();
        }

        private void Depth_XMFD_ValueChanged(object sender, EventArgs e)
        {
            TB_Depth_XMFD.Value = (int)Depth_XMFD.Value;
            UpdateImage();
        }

        private void CmbBlendMode_XMFD_H_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void CmbBlendMode_XMFD_S_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        /// <summary>
        /// The highlight and shadow have their own opacity and blend settings, read separately by
        /// IM_BevelAndEmboss.
        /// </summary>
        private void TB_Opacity_XMFD_H_Scroll(object sender, EventArgs e)
        {
            Opacity_XMFD_H.Value = TB_Opacity_XMFD_H.Value;
            UpdateImage();
        }

        private void Opacity_XMFD_H_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_XMFD_H.Value = (int)Opacity_XMFD_H.Value;
            UpdateImage();
        }

        private void TB_Opacity_XMFD_S_Scroll(object sender, EventArgs e)
        {
            Opacity_XMFD_S.Value = TB_Opacity_XMFD_S.Value;
            UpdateImage();
        }

        private void Opacity_XMFD_S_ValueChanged(object sender, EventArgs e)
        {
            TB_Opacity_XMFD_S.Value = (int)Opacity_XMFD_S.Value;
            UpdateImage();
        }

        private void TB_SoftenSize_XMFD_Scroll(object sender, EventArgs e)
        {
            SoftenSize_XMFD.Value = TB_SoftenSize_XMFD.Value;
            UpdateImage();
        }

        private void SoftenSize_XMFD_ValueChanged(object sender, EventArgs e)
        {
            TB_SoftenSize_XMFD.Value = (int)SoftenSize_XMFD.Value;
            UpdateImage();
        }

        private void TB_Soft_MB_Scroll(object sender, EventArgs e)
        {
            Soft_MB.Value = TB_Soft_MB.Value;
            UpdateImage();
        }

        private void Soft_MB_ValueChanged(object sender, EventArgs e)
        {
            // The bar is set before UpdateImage because IM_Stroke reads TB_Soft_MB, not Soft_MB.
            // Swapping these two lines would draw the old softness.
            TB_Soft_MB.Value = (int)Soft_MB.Value;
            UpdateImage();
        }

        private void CmbContour_MB_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void GP_MB_JG_Enter(object sender, EventArgs e)
        {

        }

        private void Noise_MB_ValueChanged(object sender, EventArgs e)
        {
            // As with the softness, IM_Stroke reads TB_Noise_MB, so the bar must take the new
            // value before the redraw.
            TB_Noise_MB.Value = (int)Noise_MB.Value;
            UpdateImage();
        }

        private void TB_Noise_MB_Scroll(object sender, EventArgs e)
        {
            Noise_MB.Value = TB_Noise_MB.Value;
            UpdateImage();
        }

        /// <summary>
        /// Switching between the radios raises CheckedChanged on both, one losing the check and one
        /// gaining it, and each handler redraws.
        /// </summary>
        private void Rad_Edge_MB_CheckedChanged(object sender, EventArgs e)
        {
            UpdateImage();

        }

        private void Rad_Center_MB_CheckedChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        private void TB_Noise_TY_Scroll(object sender, EventArgs e)
        {
            // IM_DropShadow reads the noise from Noise_TY, which this bar sets.
            Noise_TY.Value = TB_Noise_TY.Value;
            UpdateImage();
        }

        private void Noise_TY_ValueChanged(object sender, EventArgs e)
        {
            TB_Noise_TY.Value = (int)Noise_TY.Value;
            UpdateImage();
        }

        private void ChkSoften_CheckedChanged(object sender, EventArgs e)
        {
            // ChkSoften is passed only to IM_FillWithGradient.
            UpdateImage();
        }

        private void Noise_NYY_ValueChanged(object sender, EventArgs e)
        {
            // IM_InnerShadow reads Noise_NYY, which this handler's bar mirrors.
            TB_Noise_NYY.Value = (int)Noise_NYY.Value;
            UpdateImage();
        }

        private void TB_Noise_NYY_Scroll(object sender, EventArgs e)
        {
            Noise_NYY.Value = TB_Noise_NYY.Value;
            UpdateImage();
        }
    }
}
