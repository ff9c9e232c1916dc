/*
 * A Windows Forms dialog that runs layer-style effects over a caller's pixel buffer in place and
 * lets the user keep or revert the result. The constructor copies the caller's buffer, at width ×
 * height × 4 bytes, into an unmanaged snapshot. Eight check boxes each bring their own settings
 * group to the front, enable it to match the box, and call UpdateImage. Cancel, and any close
 * whose DialogResult is not OK, copy the snapshot back over the live buffer and repaint the
 * picture box, while OK leaves whatever the buffer holds. The effects come from entry points in
 * LayerStyle.dll declared at the top.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LayerStyle
{
  public partial class FrmLayerStyle : Form
  {
    /// <summary>
    /// RtlMoveMemory copies Length bytes and tolerates overlapping ranges. Here it only moves whole
    /// images between the live buffer and the snapshot. Length is an int byte count.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint="RtlMoveMemory", SetLastError=true)]
    public unsafe static extern void CopyMemory(void* Dest, void* Src, int Length);
    /// <summary>
    /// Every LayerStyle.dll import uses stdcall with ExactSpelling, so the runtime binds these
    /// exact export names and does not try A or W suffixes. No strings are passed, so CharSet has
    /// no effect on the arguments.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern void IM_GetCurveTable(int Contour, byte* Table);
    /// <summary>
    /// Takes a source and a destination buffer plus width, height and stride in bytes, and returns
    /// an int.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_GetAlphaChannel(byte* Src, byte* Dest, int Width, int Height, int Stride);
    /// <summary>
    /// The effect imports share a leading pattern: source, destination and alpha buffers, then
    /// width, height, stride, a blend-mode index and an opacity. Colours are passed as separate
    /// ints in the order the parameters name them, B then G then R.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_Stroke(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, int Size, int Position, int Soften, int Edge, int Noise, byte* Contour);
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_InnerShadow(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Choke, int Size, int Noise, byte* Contour);
    /// <summary>
    /// Same parameter list as IM_InnerShadow, down to the float angle and the contour pointer.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_DropShadow(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Choke, int Size, int Noise, byte* Contour);
    /// <summary>
    /// The pattern goes in as its own pointer with its own width, height and stride, separate from
    /// the target image's.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_FillWithPattern(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, byte* Pattern, int PatternW, int PatternH, int PatternS, int Zoom);
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_Gloss(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Size, int Invert, byte* Contour);
    /// <summary>
    /// Invert, Dither and Soften have no MarshalAs attribute, so each is marshalled by default as a
    /// four-byte Win32 BOOL.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_FillWithGradient(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, float Angle, int Zoom, bool Invert, bool Dither, bool Soften, int GradientStyle, int Color);
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_FillWithColor(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R);
    /// <summary>
    /// Highlight and shadow each get their own blend mode, opacity and B, G, R colour, in that
    /// order.
    /// </summary>
    [DllImport("LayerStyle.dll", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall, ExactSpelling=true)]
    private unsafe static extern int IM_BevelAndEmboss(byte* Src, byte* Dest, byte* Alpha, int Width, int Height, int Stride, int BevelHeight, int SoftenSize, float LightAngle, float LightElevation, int Depth, int BM_HighLight, int Opacity_HighLight, int HighLightB, int HighLightG, int HighLightR, int BM_Shadow, int Opacity_Shadow, int ShadowB, int ShadowG, int ShadowR);
    private PictureBox PicSrc;
    /// <summary>
    /// Unmanaged snapshot of the image taken at construction and owned by this form. FormClosing
    /// frees it and sets it back to null, and a null value means there is nothing to restore.
    /// </summary>
    private unsafe byte* Clone = null;
    /// <summary>
    /// The caller's live pixel buffer behind PicSrc's image. The form writes into it but never
    /// frees it. The constructor parameter of the same name hides this field, hence the this.
    /// qualification there.
    /// </summary>
    private unsafe byte* ImageData = null;
    private Panel panel1;
    private CheckBox Chk_TY;
    private CheckBox Chk_WFG;
    private CheckBox Chk_TADJ;
    private CheckBox Chk_JBDJ;
    private CheckBox Chk_YSDJ;
    private CheckBox Chk_NFG;
    private Label label1;
    private CheckBox Chk_XMFD;
    private CheckBox Chk_NYY;
    private CheckBox CHK_MB;
    private CheckBox Chk_GZ;
    private Button CmdOk;
    private Button CmdCancel;
    private CheckBox ChkPreview;
    private GroupBox GP_MB_JG;
    private Label label3;
    private TrackBar TB_Opacity_MB;
    private Label label2;
    private TrackBar TB_Size_MB;
    private ComboBox CmbPos_MB;
    private Label label15;
    private NumericUpDown Size_MB;
    private Label label16;
    private NumericUpDown Opacity_MB;
    private Label label19;
    private ComboBox CmbBlendMode_MB;
    private Label label20;
    private GroupBox GP_MB_TC;
    private PictureBox PicColor_MB;
    private Label label4;
    private ComboBox CmbFill_MB;
    private GroupBox GP_NYY_JG;
    private ComboBox CmbContour_NYY;
    private Label label27;
    private Label label25;
    private NumericUpDown Size_NYY;
    private TrackBar TB_Size_NYY;
    private Label label26;
    private Label label23;
    private NumericUpDown Choke_NYY;
    private TrackBar TB_Choke_NYY;
    private Label label24;
    private Label label22;
    private NumericUpDown Distance_NYY;
    private TrackBar TB_Distance_NYY;
    private Label label21;
    private Label label18;
    private NumericUpDown Angle_NYY;
    private TrackBar TB_Angle_NYY;
    private Label label17;
    private TrackBar TB_Opacity_NYY;
    private Label label6;
    private NumericUpDown Opacity_NYY;
    private Label label5;
    private PictureBox PicColor_NYY;
    private ComboBox CmbBlendMode_NYY;
    private Label label12;
    private GroupBox GP_GZ;
    private CheckBox ChkInvert_GZ;
    private ComboBox CmbContour_GZ;
    private Label label7;
    private Label label8;
    private NumericUpDown Size_GZ;
    private TrackBar TB_Size_GZ;
    private Label label9;
    private Label label13;
    private NumericUpDown Distance_GZ;
    private TrackBar TB_Distance_GZ;
    private Label label14;
    private Label label28;
    private NumericUpDown Angle_GZ;
    private TrackBar TB_Angle_GZ;
    private Label label29;
    private TrackBar TB_Opacity_GZ;
    private Label label30;
    private NumericUpDown Opacity_GZ;
    private Label label31;
    private PictureBox PicColor_GZ;
    private ComboBox CmbBlendMode_GZ;
    private Label label32;
    private GroupBox GP_Frame;
    private GroupBox GP_TY_JG;
    private ComboBox CmbContour_TY;
    private Label label10;
    private Label label11;
    private NumericUpDown Size_TY;
    private TrackBar TB_Size_TY;
    private Label label33;
    private Label label34;
    private NumericUpDown Choke_TY;
    private TrackBar TB_Choke_TY;
    private Label label35;
    private Label label36;
    private NumericUpDown Distance_TY;
    private TrackBar TB_Distance_TY;
    private Label label37;
    private Label label38;
    private NumericUpDown Angle_TY;
    private TrackBar TB_Angle_TY;
    private Label label39;
    private TrackBar TB_Opacity_TY;
    private Label label40;
    private NumericUpDown Opacity_TY;
    private Label label41;
    private PictureBox PicColor_TY;
    private ComboBox CmbBlendMode_TY;
    private Label label42;
    private GroupBox GP_YS;
    private TrackBar TB_Opacity_YS;
    private NumericUpDown Opacity_YS;
    private Label label43;
    private PictureBox PicColor_YS;
    private ComboBox CmbBlendMode_YS;
    private Label label44;
    private GroupBox GP_TA;
    private NumericUpDown Zoom_TA;
    private TrackBar TB_Zoom_TA;
    private Label label48;
    private Label label47;
    private TrackBar TB_Opacity_TA;
    private NumericUpDown Opacity_TA;
    private Label label45;
    private PictureBox PicPattern_TA;
    private ComboBox CmbBlendMode_TA;
    private Label label46;
    private GroupBox GP_JB;
    private Label label55;
    private Label label53;
    private NumericUpDown Angle_JB;
    private TrackBar TB_Angle_JB;
    private Label label54;
    private CheckBox ChkInvert_JB;
    private ComboBox CmbGradient_JB;
    private NumericUpDown Zoom_JB;
    private TrackBar TB_Zoom_JB;
    private Label label49;
    private Label label50;
    private TrackBar TB_Opacity_JB;
    private NumericUpDown Opacity_JB;
    private Label label51;
    private ComboBox CmbBlendMode_JB;
    private Label label52;
    private ComboBox CmbGradientStyle_JB;
    private Label label56;
    private GroupBox GP_XMFD;
    private PictureBox PicShadow_XMFD;
    private Label label64;
    private PictureBox PicHighlight_XMFD;
    private Label label63;
    private Label label57;
    private NumericUpDown Height_XMFD;
    private TrackBar TB_Height_XMFD;
    private Label label59;
    private Label label61;
    private NumericUpDown Angle_XMFD;
    private TrackBar TB_Angle_XMFD;
    private Label label62;
    private Label label58;
    private TrackBar TB_Size_XMFD;
    private NumericUpDown Size_XMFD;
    private Label label60;
    private Label label65;
    private NumericUpDown Depth_XMFD;
    private TrackBar TB_Depth_XMFD;
    private Label label66;
    private Label label69;
    private TrackBar TB_Opacity_XMFD_S;
    private NumericUpDown Opacity_XMFD_S;
    private Label label70;
    private ComboBox CmbBlendMode_XMFD_S;
    private Label label67;
    private TrackBar TB_Opacity_XMFD_H;
    private NumericUpDown Opacity_XMFD_H;
    private Label label68;
    private ComboBox CmbBlendMode_XMFD_H;
    private Label label72;
    private TrackBar TB_SoftenSize_XMFD;
    private NumericUpDown SoftenSize_XMFD;
    private Label label71;
    private NumericUpDown Noise_MB;
    private TrackBar TB_Noise_MB;
    private Label label73;
    private ComboBox CmbContour_MB;
    private Label label74;
    private Label label75;
    private TrackBar TB_Soft_MB;
    private NumericUpDown Soft_MB;
    private Label label76;
    private RadioButton Rad_Edge_MB;
    private RadioButton Rad_Center_MB;
    private NumericUpDown Noise_TY;
    private TrackBar TB_Noise_TY;
    private Label label77;
    private CheckBox ChkSoften;
    private NumericUpDown Noise_NYY;
    private TrackBar TB_Noise_NYY;
    private Label label78;
    /// <summary>
    /// Starts true. FrmLayerStyle_Load clears it only after every combo box default has been set.
    /// </summary>
    private bool Busy = true;
    /// <summary>
    /// PicSrc.Image must already be set, and ImageData must hold at least width × height × 4 bytes,
    /// because both are read immediately.
    /// </summary>
    public unsafe FrmLayerStyle(PictureBox Parent, byte* ImageData)
    {
      this.InitializeComponent();
      this.PicSrc = Parent;
      this.ImageData = ImageData;
      // The size assumes tightly packed pixels of four bytes each, taken from the Image's
      // dimensions. For example, a 200 × 100 image gives 200 × 100 × 4 = 80,000 bytes.
      // AllocHGlobal does not zero the memory, but the next copy overwrites every byte of it.
      this.Clone = (byte*)Marshal.AllocHGlobal(this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
      // The snapshot is taken before any effect runs, so it holds the pixels as the caller handed
      // them in.
      CopyMemory(this.Clone, ImageData, this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
      this.Busy = true;
      // The design size of 530 × 440 is scaled by the current scale dimensions against a 6 × 12
      // base, and the int cast truncates. At 6 × 12 the result is exactly 530 × 440; at 8 × 16 it
      // becomes 706 × 586 (706.67 and 586.67 truncated).
      this.Size = new System.Drawing.Size((int)(530 * this.CurrentAutoScaleDimensions.Width / 6F), (int)(440 * this.CurrentAutoScaleDimensions.Height / 12F));
    }
    /// <summary>
    /// Builds only the controls. No picture box or pixel buffers are attached.
    /// </summary>
    public FrmLayerStyle()
    {
      this.InitializeComponent();
    }
    private unsafe void CmdCancel_Click(object sender, EventArgs e)
    {
      // Cancel writes the snapshot back over the live buffer and refreshes, so the picture box
      // shows the untouched image again. This handler does not free Clone. Freeing happens only in
      // FormClosing, which under Mono runs first (the button's DialogResult closes the form before
      // Click is raised): it has then restored the pixels and freed Clone, and nothing is left to do.
      if ((IntPtr)this.Clone == IntPtr.Zero) return;
      // Copies the same byte count that was snapshotted, so the whole image returns to its state
      // at construction.
      CopyMemory(this.ImageData, this.Clone, this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
      // Refresh invalidates the picture box and repaints it at once, so the restored pixels appear
      // immediately.
      this.PicSrc.Refresh();
    }
    private void FrmLayerStyle_Load(object sender, EventArgs e)
    {
      // Set again here so every default assignment below, and the panel call, run with Busy true.
      this.Busy = true;
      // Each SelectedIndex set needs the list to hold more than that many items, otherwise it
      // throws ArgumentOutOfRangeException. The indices 3 and 6 below need at least four and seven
      // items respectively.
      this.CmbPos_MB.SelectedIndex = 0;
      this.CmbBlendMode_MB.SelectedIndex = 0;
      this.CmbContour_MB.SelectedIndex = 0;
      this.CmbFill_MB.SelectedIndex = 0;
      this.CmbBlendMode_NYY.SelectedIndex = 3;
      this.CmbContour_GZ.SelectedIndex = 0;
      this.CmbBlendMode_GZ.SelectedIndex = 3;
      this.CmbContour_NYY.SelectedIndex = 0;
      this.CmbBlendMode_TY.SelectedIndex = 0;
      this.CmbContour_TY.SelectedIndex = 0;
      this.CmbBlendMode_YS.SelectedIndex = 0;
      this.CmbBlendMode_TA.SelectedIndex = 0;
      this.CmbBlendMode_JB.SelectedIndex = 0;
      this.CmbGradient_JB.SelectedIndex = 6;
      this.CmbGradientStyle_JB.SelectedIndex = 0;
      this.CmbBlendMode_XMFD_H.SelectedIndex = 0;
      this.CmbBlendMode_XMFD_S.SelectedIndex = 0;
      // Called directly rather than through the event, so the Checked state is untouched. It shows
      // the group tied to Chk_XMFD as the first visible panel and enables it to match that box.
      // This call also reaches UpdateImage while Busy is still true.
      this.Chk_XMFD_CheckedChanged(sender, e);
      // From here on, the handlers see Busy as false.
      this.Busy = false;
      // Renders once with every default in place.
      this.UpdateImage();
    }
    private unsafe void FrmLayerStyle_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Any result other than OK, including closing with the window's close box, reverts the
      // image. An OK result keeps the modified buffer as it is.
      if (this.DialogResult != DialogResult.OK)
      {
        // Switches the Image to its first page before the pixels are restored.
        this.PicSrc.Image.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, 0);
        // Overwrites the live buffer with the snapshot taken in the constructor, using the same
        // byte count.
        CopyMemory(this.ImageData, this.Clone, this.PicSrc.Image.Height * this.PicSrc.Image.Width * 4);
        this.PicSrc.Refresh();
      }
      // Clone is null when the parameterless constructor was used, and once it is freed here (which
      // CmdCancel_Click checks). In that case there is nothing to free. PicSrc and ImageData are also unset on that path, so the restore above
      // would fail if it ran.
      if ((IntPtr)this.Clone != IntPtr.Zero)
      {
        // Releases the snapshot from AllocHGlobal. After this, neither Cancel nor a later close
        // can restore the image.
        Marshal.FreeHGlobal((IntPtr)this.Clone);
        // Nulling the pointer makes a second FormClosing, and CmdCancel_Click, see zero and skip
        // the buffer.
        this.Clone = null;
      }
    }
    /// <summary>
    /// Clicking a CheckBox flips its Checked state and raises this event, so a single click both
    /// toggles the effect and brings its settings to the front. The seven sibling handlers below
    /// follow the same steps for their own group.
    /// </summary>
    private void CHK_MB_CheckedChanged(object sender, EventArgs e)
    {
      // All settings groups are placed at the same spot, so every other group is hidden to leave
      // only this one showing.
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_XMFD.Visible = false;
      // The other boxes get the neutral background (240, 240, 240), and this one gets (51, 153,
      // 255), marking which panel is on show.
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.CHK_MB.BackColor = Color.FromArgb(51, 153, 255);
      // The first group sits at (6, 30), like every other group. This handler alone shows a second
      // group, placed at (6, 290) below it.
      this.GP_MB_JG.Location = new System.Drawing.Point(6, 30);
      this.GP_MB_TC.Location = new System.Drawing.Point(6, 290);
      this.GP_MB_JG.Visible = true;
      this.GP_MB_TC.Visible = true;
      // The controls stay visible even when the box is unchecked, but they are greyed out until
      // the effect is switched on.
      this.GP_MB_JG.Enabled = this.CHK_MB.Checked;
      this.GP_MB_TC.Enabled = this.CHK_MB.Checked;
      // The shared frame's caption names the panel currently shown.
      this.GP_Frame.Text = " 描边 ";
      // Renders after every check-state change, whether the box was turned on or off.
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps as CHK_MB_CheckedChanged, with one group instead of two.
    /// </summary>
    private void Chk_NYY_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(51, 153, 255);
      this.GP_NYY_JG.Location = new System.Drawing.Point(6, 30);
      this.GP_NYY_JG.Visible = true;
      // Enabled follows this box's Checked value, so the group's controls can only be edited while
      // the effect is on.
      this.GP_NYY_JG.Enabled = this.Chk_NYY.Checked;
      this.GP_Frame.Text = " 内阴影 ";
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps for the GP_GZ group. This group is laid out as a single panel at (6, 30).
    /// </summary>
    private void Chk_GZ_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(51, 153, 255);
      this.GP_GZ.Location = new System.Drawing.Point(6, 30);
      this.GP_GZ.Visible = true;
      this.GP_GZ.Enabled = this.Chk_GZ.Checked;
      this.GP_Frame.Text = " 光泽 ";
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps for the GP_TY_JG group and the Chk_TY box.
    /// </summary>
    private void Chk_TY_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(51, 153, 255);
      this.GP_TY_JG.Location = new System.Drawing.Point(6, 30);
      this.GP_TY_JG.Visible = true;
      this.GP_TY_JG.Enabled = this.Chk_TY.Checked;
      this.GP_Frame.Text = " 投影 ";
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps for the GP_YS group and the Chk_YSDJ box.
    /// </summary>
    private void Chk_YSDJ_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(51, 153, 255);
      this.GP_YS.Location = new System.Drawing.Point(6, 30);
      this.GP_YS.Visible = true;
      this.GP_YS.Enabled = this.Chk_YSDJ.Checked;
      this.GP_Frame.Text = " 颜色填充 ";
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps for the GP_TA group and the Chk_TADJ box.
    /// </summary>
    private void Chk_TADJ_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_JB.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(51, 153, 255);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.GP_TA.Location = new System.Drawing.Point(6, 30);
      this.GP_TA.Visible = true;
      this.GP_TA.Enabled = this.Chk_TADJ.Checked;
      this.GP_Frame.Text = " 图案填充 ";
      this.UpdateImage();
    }
    /// <summary>
    /// Same steps for the GP_JB group and the Chk_JBDJ box.
    /// </summary>
    private void Chk_JBDJ_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_XMFD.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(51, 153, 255);
      this.Chk_XMFD.BackColor = Color.FromArgb(240, 240, 240);
      this.GP_JB.Location = new System.Drawing.Point(6, 30);
      this.GP_JB.Visible = true;
      this.GP_JB.Enabled = this.Chk_JBDJ.Checked;
      this.GP_Frame.Text = " 渐变填充 ";
      this.UpdateImage();
    }
    /// <summary>
    /// FrmLayerStyle_Load also calls this handler directly, which makes GP_XMFD the panel shown
    /// first.
    /// </summary>
    private void Chk_XMFD_CheckedChanged(object sender, EventArgs e)
    {
      this.GP_MB_JG.Visible = false;
      this.GP_MB_TC.Visible = false;
      this.GP_NYY_JG.Visible = false;
      this.GP_GZ.Visible = false;
      this.GP_TY_JG.Visible = false;
      this.GP_TA.Visible = false;
      this.GP_YS.Visible = false;
      this.GP_JB.Visible = false;
      this.CHK_MB.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_NYY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_GZ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TY.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_YSDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_TADJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_JBDJ.BackColor = Color.FromArgb(240, 240, 240);
      this.Chk_XMFD.BackColor = Color.FromArgb(51, 153, 255);
      // Visible is set before Location here, unlike in the other handlers. Both assignments finish
      // before the method returns, so the group ends at (6, 30) either way.
      this.GP_XMFD.Visible = true;
      this.GP_XMFD.Location = new System.Drawing.Point(6, 30);
      this.GP_XMFD.Enabled = this.Chk_XMFD.Checked;
      this.GP_Frame.Text = " 斜面和浮雕 ";
      // While Busy is still true, the call made from Load also arrives here.
      this.UpdateImage();
    }
  }
}
