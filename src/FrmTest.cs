/*
 * A Windows Forms test window that opens an image, turns it into 32-bit ARGB pixels, shows it over
 * a checkerboard, saves it, and opens a layer style dialog on it. CmdOpen_Click converts the
 * loaded file by pixel format and hands the result to ShowPicture. ShowPicture copies the pixels
 * into unmanaged memory kept in ImageData and wraps PicImage.Image around that same memory.
 * CmdLayerStyle_Click passes both the PictureBox and that pointer to FrmLayerStyle. Load runs
 * ShowPicture on the designer image first, so ImageData and PicImage.Image share one buffer before
 * any button is used.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System;


namespace LayerStyle
{
    public class FrmTest : Form
    {

        /// <summary>
        /// Each native routine takes a raw pixel pointer with Width, Height and Stride, so it can
        /// walk the rows of a 32-bit buffer such as the one ImageData holds.
        /// </summary>
        [DllImport("LayerStyle.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "IM_LinearGradient")]
        unsafe extern static int IM_LinearGradient(byte* Src, int Width, int Height, int Stride, int X1, int Y1, int X2, int Y2, int* ColorArray, float* PosArray, int Amount, int Invert, bool Dither);

        [DllImport("LayerStyle.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "IM_BlendImage")]
        unsafe extern static int IM_BlendImage(byte* Src1, byte* Src2, byte* Dest, int Width, int Height, int Stride, int BlendOp, int Opacity);

        [DllImport("LayerStyle.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, EntryPoint = "IM_Emboss")]
        unsafe extern static int IM_Emboss(byte* Src1, byte* Dest, int Width, int Height, int Stride, int Distance, float LightAngle, float LightElevation,
            int BM_HighLight, int Opacity_HighLight, int HighLightB, int HighLightG, int HighLightR,
            int BM_Shadow, int Opacity_Shadow, int ShadowB, int ShadowG, int ShadowR);


        /// <summary>
        /// RtlMoveMemory copies Length bytes from Src to Dest; here it copies whole images whose
        /// source and destination use the same stride.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = true)]
        public unsafe static extern void CopyMemory(void* Dest, void* Src, int Length);


        private IContainer components = null;
        private Button CmdOpen;
        private Button CmdSave;
        private Button CmdLayerStyle;
        private Panel Canvas;
        private PictureBox PicImage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// PicImage uses AutoSize inside the AutoScroll panel, so an image larger than Canvas gets
        /// scrollbars instead of being clipped.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmTest));
            this.CmdOpen = new Button();
            this.CmdSave = new Button();
            this.CmdLayerStyle = new Button();
            this.Canvas = new Panel();
            this.PicImage = new PictureBox();
            this.Canvas.SuspendLayout();
            ((ISupportInitialize)(this.PicImage)).BeginInit();
            this.SuspendLayout();
            // 
            // CmdOpen
            // 
            this.CmdOpen.Location = new Point(4, 6);
            this.CmdOpen.Name = "CmdOpen";
            this.CmdOpen.Size = new Size(75, 29);
            this.CmdOpen.TabIndex = 21;
            this.CmdOpen.Text = "打开图像";
            this.CmdOpen.UseVisualStyleBackColor = true;
            this.CmdOpen.Click += new EventHandler(this.CmdOpen_Click);
            // 
            // CmdSave
            // 
            this.CmdSave.Location = new Point(93, 6);
            this.CmdSave.Name = "CmdSave";
            this.CmdSave.Size = new Size(75, 29);
            this.CmdSave.TabIndex = 35;
            this.CmdSave.Text = "保存图像";
            this.CmdSave.UseVisualStyleBackColor = true;
            this.CmdSave.Click += new EventHandler(this.CmdSave_Click);
            // 
            // CmdLayerStyle
            // 
            this.CmdLayerStyle.Location = new Point(181, 6);
            this.CmdLayerStyle.Name = "CmdLayerStyle";
            this.CmdLayerStyle.Size = new Size(75, 29);
            this.CmdLayerStyle.TabIndex = 42;
            this.CmdLayerStyle.Text = "图层样式";
            this.CmdLayerStyle.UseVisualStyleBackColor = true;
            this.CmdLayerStyle.Click += new EventHandler(this.CmdLayerStyle_Click);
            // 
            // Canvas
            // 
            this.Canvas.AutoScroll = true;
            this.Canvas.BorderStyle = BorderStyle.FixedSingle;
            this.Canvas.Controls.Add(this.PicImage);
            this.Canvas.Location = new Point(4, 41);
            this.Canvas.Name = "Canvas";
            this.Canvas.Size = new Size(1385, 711);
            this.Canvas.TabIndex = 48;
            // 
            // PicImage
            // 
            this.PicImage.Image = ((Image)(resources.GetObject("PicImage.Image")));
            this.PicImage.Location = new Point(0, 0);
            this.PicImage.Name = "PicImage";
            this.PicImage.Size = new Size(450, 300);
            this.PicImage.SizeMode = PictureBoxSizeMode.AutoSize;
            this.PicImage.TabIndex = 51;
            this.PicImage.TabStop = false;
            // 
            // FrmTest
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1277, 700);
            this.Controls.Add(this.Canvas);
            this.Controls.Add(this.CmdLayerStyle);
            this.Controls.Add(this.CmdSave);
            this.Controls.Add(this.CmdOpen);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmTest";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "图层样式";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosed += new FormClosedEventHandler(this.FrmTest_FormClosed);
            this.Load += new EventHandler(this.FrmTest_Load);
            this.Resize += new EventHandler(this.FrmTest_Resize);
            this.Canvas.ResumeLayout(false);
            this.Canvas.PerformLayout();
            ((ISupportInitialize)(this.PicImage)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A 16x16 tile that Load paints as four 8x8 squares and sets as PicImage's background, so
        /// transparent pixels show a checkerboard.
        /// </summary>
        Bitmap buffer = new Bitmap(16, 16);

        /// <summary>
        /// Unmanaged block from AllocHGlobal that PicImage.Image is built over; each ShowPicture
        /// call replaces it and frees the previous one.
        /// </summary>
        unsafe byte* ImageData = null;

        public FrmTest()
        {
            InitializeComponent();
        }

        private unsafe void CmdOpen_Click(object sender, EventArgs e)
        {
            //打开图像
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "All files(*.*) |*.*|Bitmap files (*.Bitmap)|*.Bmp|Jpeg files (*.jpg)|*.jpg|Png files (*.png)|*.png";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                // The Bitmap from Image.FromFile keeps the file open until it is disposed.
                Bitmap src = (Bitmap)Image.FromFile(dialog.FileName);


                // A 32-bit ARGB image is shown as it is, without converting.
                if (src.PixelFormat == PixelFormat.Format32bppArgb)
                {
                    //32位图覆盖面板
                    ShowPicture(src);
                    src.Dispose();
                }
                else
                {
                    // The destination is always 32bppArgb, so ShowPicture gets 4 bytes per pixel,
                    // e.g. a 450-pixel row is 1800 bytes.
                    Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);


                    BitmapData bmpdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                       ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);


                    // For 8-bit indexed images, each source byte is an index into the palette, not
                    // a colour.
                    if (src.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        BitmapData srcdata = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), 
                            ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                        Color[] palette = src.Palette.Entries;

                        for (int y = 0; y < src.Height; y++)
                        {
                            // Row starts come from Stride, not Width, because rows can be padded:
                            // an 8-bit image 450 pixels wide has a stride of 452.
                            byte* src_p = (byte*)srcdata.Scan0 + y * srcdata.Stride;
                            byte* dest_p = (byte*)bmpdata.Scan0 + y * bmpdata.Stride;

                            for (int x = 0; x < src.Width; x++)
                            {
                                //转换为32位图

                                // The palette index byte picks the colour. Alpha is set fully opaque.
                                dest_p[0] = palette[src_p[x]].B;
                                dest_p[1] = palette[src_p[x]].G;
                                dest_p[2] = palette[src_p[x]].R;
                                dest_p[3] = 255;

                                // The destination advances 4 bytes per pixel, while the source is
                                // read at x because it has one byte per pixel.
                                dest_p += 4;
                            }
                        }

                        src.UnlockBits(srcdata);

                    }
                    else if (src.PixelFormat == PixelFormat.Format24bppRgb)
                    {
                        //加速24位图的转换
                        BitmapData srcdata = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), 
                            ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

                        // 24-bit pixels are stored B, G, R, the same order as the first three
                        // bytes of a 32-bit pixel, so bytes copy straight across.
                        for (int y = 0; y < src.Height; y++)
                        {
                            byte* src_p = (byte*)srcdata.Scan0 + y * srcdata.Stride;
                            byte* dest_p = (byte*)bmpdata.Scan0 + y * bmpdata.Stride;

                            for (int x = 0; x < src.Width; x++)
                            {
                                //转换为32位图

                                dest_p[0] = src_p[0];
                                dest_p[1] = src_p[1];
                                dest_p[2] = src_p[2];
                                dest_p[3] = 255;

                                // Source steps 3 bytes and destination 4; a 450-pixel 24-bit row
                                // uses 1350 bytes inside a 1352-byte stride.
                                src_p += 3;
                                dest_p += 4;
                            }
                        }

                        src.UnlockBits(srcdata);

                    }
                    else
                    {
                        // Every other format (32-bit RGB, premultiplied, 1- or 4-bit indexed) is
                        // converted by LockBits itself.
                        BitmapData srcdata = src.LockBits(new Rectangle(0, 0, src.Width, src.Height),
                            ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                        // Both locks use 32bppArgb at the same size, so both strides equal Width*4
                        // and one copy covers every row.
                        CopyMemory((void*)bmpdata.Scan0, (void*)srcdata.Scan0, bmpdata.Stride * bmp.Height);
                        src.UnlockBits(srcdata);
                    }

                    // bmp must be unlocked before ShowPicture locks it again.
                    bmp.UnlockBits(bmpdata);


                    ShowPicture(bmp);
                    // ShowPicture has copied the pixels, so this temporary bitmap is no longer
                    // needed.
                    bmp.Dispose();

                    // The pixels now live in the shown copy, so src can be released. This also frees the file
                    // handle that Image.FromFile keeps open.
                    src.Dispose();
                } 
            }
            // Reached whether or not the user confirmed the dialog.
            dialog.Dispose();
        }

        private void CmdSave_Click(object sender, EventArgs e)
        {
            //保存图像
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Bitmap files (*.Bitmap)|*.Bmp|Jpeg files (*.jpg)|*.jpg|Png files (*.png)|*.png";
            // FilterIndex is 1-based, so 3 selects PNG, which keeps the alpha channel.
            dialog.FilterIndex = 3;
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The encoder is chosen from the filter the user picked, not from the extension
                // typed in the file name.
                if (dialog.FilterIndex == 1) PicImage.Image.Save(dialog.FileName, ImageFormat.Bmp);
                else if (dialog.FilterIndex == 2) PicImage.Image.Save(dialog.FileName, ImageFormat.Jpeg);
                else if (dialog.FilterIndex == 3) PicImage.Image.Save(dialog.FileName, ImageFormat.Png);
            }
            dialog.Dispose();
        }

        private void FrmTest_Load(object sender, EventArgs e)
        {
            //绘制缓存
            Graphics g = Graphics.FromImage(buffer);
            // Light grey and white squares alternate, forming a 2x2 checkerboard that tiles across
            // the background.
            SolidBrush BrushLight = new SolidBrush(Color.FromArgb(255, 223, 223, 223)), BrushWhite = new SolidBrush(Color.White);
            g.FillRectangle(BrushLight, 0, 0, 8, 8);
            g.FillRectangle(BrushWhite, 8, 0, 8, 8);
            g.FillRectangle(BrushWhite, 0, 8, 8, 8);
            g.FillRectangle(BrushLight, 8, 8, 8, 8);
            g.Dispose();
            BrushLight.Dispose();
            BrushWhite.Dispose();

            PicImage.BackgroundImage = buffer;



            // The image set in the designer is shown through ShowPicture. This gives ImageData a
            // value before any file has been opened.
            ShowPicture((Bitmap)PicImage.Image);

        }

        /// <summary>
        /// Shows a 32-bit ARGB copy of bmp in a bitmap built over memory that this form owns, so ImageData
        /// stays the shown pixels after every lock is released. The picture and memory it replaces are freed.
        /// </summary>
        private unsafe void ShowPicture(Bitmap bmp)
        {
            Image old = PicImage.Image;
            // The old pointer is saved before ImageData is overwritten, so it can be freed after
            // the new image is in place.
            IntPtr oldData = (IntPtr)ImageData;
            BitmapData bmpdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // The size is Stride times Height, e.g. 1800 * 300 = 540000 bytes for a 450x300 image.
            ImageData = (byte*)Marshal.AllocHGlobal(bmpdata.Stride * bmp.Height);
            // The copy finishes before old is disposed, which matters when Load passes the current
            // PicImage.Image in as bmp.
            CopyMemory(ImageData, (void*)bmpdata.Scan0, bmpdata.Stride * bmp.Height);
            bmp.UnlockBits(bmpdata);

            // This constructor draws straight from ImageData, so that memory must stay allocated
            // as long as the bitmap is shown.
            PicImage.Image = new Bitmap(bmp.Width, bmp.Height, bmpdata.Stride, PixelFormat.Format32bppArgb, (IntPtr)ImageData);
            // The old bitmap is disposed before its memory is freed, so it never points into
            // released memory.
            old.Dispose();
            Marshal.FreeHGlobal(oldData);
        }

        private void FrmTest_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The checkerboard tile was created with the form and is released when the form
            // closes.
            buffer.Dispose();
        }

        private unsafe void CmdLayerStyle_Click(object sender, EventArgs e)
        {
            //打开图层样式
            FrmLayerStyle dialog = new FrmLayerStyle(PicImage, ImageData);
            // ShowDialog is modal, so ShowPicture cannot replace ImageData while the dialog is
            // open.
            dialog.ShowDialog();
            dialog.Dispose();
        }

        private void FrmTest_Resize(object sender, EventArgs e)
        {
            // Canvas keeps fixed margins from the form's outer size, e.g. a form 1293 wide gives a
            // canvas 1273 wide.
            Canvas.Location = new Point(1, 45);
            Canvas.Width = Width - 20;
            Canvas.Height = Height - 126;
        }
    }
}
