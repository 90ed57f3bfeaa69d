/*
 * Checks that the speed meter's two images follow the control's size. It also checks that the red
 * needle turns with Value. At 0 the needle covers (150, 270); at 50 it leaves that point and
 * covers (200, 100), straight above the centre (200, 200).
 */
using System.Drawing;
using Xunit;

namespace prireDex.Tests
{
    public class SpeedMeterTests
    {
        [Fact]
        public void NeedleTurnsWithValue()
        {
            SpeedMeter smMeter = new SpeedMeter();
            smMeter.Size = new Size(400, 400);
            // Both images are resized along with the control.
            Assert.Equal(new Size(400, 400), smMeter.SpeedMeterImage.Size);
            Assert.Equal(new Size(400, 400), smMeter.NeedleImage.Size);

            Bitmap bmAtZero = new Bitmap(400, 400);
            smMeter.DrawToBitmap(bmAtZero, new Rectangle(0, 0, 400, 400));
            smMeter.Value = 50;
            Bitmap bmAtHalf = new Bitmap(400, 400);
            smMeter.DrawToBitmap(bmAtHalf, new Rectangle(0, 0, 400, 400));

            // The needle starts toward the lower left; at 50 it has turned 145 degrees, straight up.
            Assert.Equal(Color.Red.ToArgb(), bmAtZero.GetPixel(150, 270).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bmAtHalf.GetPixel(150, 270).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bmAtHalf.GetPixel(200, 100).ToArgb());
        }
    }
}
