/*
 * Draws a gauge: a dial image scaled to fit and centred, with a needle image over it rotated in
 * proportion to Value. Setting Value or MaximumAngle repaints, and the Paint handler wired in the
 * constructor does all drawing from the four fields.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace prireDex
{
    public partial class SpeedMeter : UserControl
    {
        private Image imgSpeedMeter;
        private Image imgNeedle;
        /// <summary>
        /// Needle position as a percentage of the sweep; it is not clamped, so values outside 0 to
        /// 100 turn past the ends.
        /// </summary>
        private float fPercentage;
        /// <summary>
        /// Sweep in degrees at Value 100; the constructor sets 290.
        /// </summary>
        private float fMaximumAngle;

        public float Value
        {
            get { return fPercentage; }
            set 
            {
                if (fPercentage != value)
                {
                    fPercentage = value;
                    Refresh();
                }
            }
        }

        public float MaximumAngle
        {
            get { return fMaximumAngle; }
            set { fMaximumAngle = value; Refresh(); }
        }

        public Image NeedleImage
        {
            get { return imgNeedle; }
            // Image setters do not repaint; a new image appears at the next paint.
            set { imgNeedle = value; }
        }

        public Image SpeedMeterImage
        {
            get { return imgSpeedMeter; }
            set { imgSpeedMeter = value; }
        }

        public SpeedMeter()
        {
            InitializeComponent();
            this.BackColor = Color.Black;
            DoubleBuffered = true;
            // Resizing repaints, so the dial is refitted to the new size.
            ResizeRedraw = true;
            fMaximumAngle = 290f;
            imgSpeedMeter = prireDex.Properties.Resources.SpeedMeter;
            imgNeedle = prireDex.Properties.Resources.Needle;
            this.Paint += new PaintEventHandler(SpeedMeter_Paint);
        }

        
        private void SpeedMeter_Paint(object sender, PaintEventArgs e)
        {
            if (Width > 0 & Height > 0)
            {
                int iWidth = imgSpeedMeter.Width;
                int iHeight = imgSpeedMeter.Height;
                int iMiddleX = Width / 2;
                int iMiddleY = Height / 2;
                // resize images
                if (Width * iHeight < Height * iWidth)
                {
                    // When the control is proportionally narrower than the image, width limits the
                    // fit. The image is only shrunk, never enlarged, and keeps its aspect ratio.
                    // E.g. a 400x400 image in a 200x300 control: 200*400 < 300*400, so width
                    // becomes 200 and height 400/(400/200)=200.
                    if (Width < iWidth)
                    {
                        iWidth = Width;
                        iHeight = (int)(iHeight / ((float)imgSpeedMeter.Width / Width));
                    }
                }
                else
                {
                    if (Height < iHeight)
                    {
                        iHeight = Height;
                        iWidth = (int)(iWidth / ((float)imgSpeedMeter.Height / Height));
                    }
                }
                // draw meter
                Graphics grfx = e.Graphics;
                // The saved state lets Restore undo the rotation at the end.
                GraphicsState gs = grfx.Save();
                grfx.DrawImage(imgSpeedMeter,
                new Rectangle(iMiddleX - iWidth / 2, iMiddleY - iHeight / 2, iWidth, iHeight),
                new Rectangle(0, 0, imgSpeedMeter.Width, imgSpeedMeter.Height), GraphicsUnit.Pixel);
                // rotate and draw needle
                Matrix rotation = new Matrix();
                // Rotates about the control centre; e.g. Value 50 with 290 gives 145 degrees.
                rotation.RotateAt(fMaximumAngle * fPercentage / 100F, new PointF(iMiddleX, iMiddleY));
                grfx.Transform = rotation;
                // The Graphics keeps its own copy of the matrix.
                rotation.Dispose();
                // Using the dial's rectangle scales and centres the needle exactly like the dial.
                grfx.DrawImage(imgNeedle,
                new Rectangle(iMiddleX-iWidth/2, iMiddleY-iHeight/2, iWidth, iHeight),
                new Rectangle(0, 0, imgNeedle.Width, imgNeedle.Height), GraphicsUnit.Pixel);
                grfx.Restore(gs);
            }
        }
          
    }
}
