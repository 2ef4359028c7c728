/*
 * Holds the picture, the progress rectangle and the transparency color passed to its constructor;
 * the private setters keep all three fixed after construction.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Lornevia.ApplicationManagement.LorneviaApplication
{
    public class SplashData
    {
        public System.Drawing.Rectangle ProgressRectangle { get; private set; }
        public Bitmap Picture { get; private set; }
        public Color TransparencyColor { get; private set; }

        public SplashData(Bitmap picture, Rectangle progressRectangle, Color transparencyColor)
        {
            ProgressRectangle = progressRectangle;
            Picture = picture;
            TransparencyColor = transparencyColor;
        }
    }
}
