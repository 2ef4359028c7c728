using System.Windows.Forms;

namespace Lornevia.ApplicationManagement.LorneviaApplication
{
    /// <summary>
    /// Borderless splash window showing the SplashData picture, with its transparency colour and a marquee
    /// progress bar in the progress rectangle. SplashLauncher runs it on its own thread.
    /// </summary>
    public class SplashForm : Form
    {
        public SplashForm(SplashData data)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            BackgroundImage = data.Picture;
            ClientSize = data.Picture.Size;
            TransparencyKey = data.TransparencyColor;

            ProgressBar = new ProgressBarMarquee();
            ProgressBar.Bounds = data.ProgressRectangle;
            Controls.Add(ProgressBar);
        }

        /// <summary>The marquee bar in the progress rectangle.</summary>
        public ProgressBarMarquee ProgressBar { get; private set; }

        /// <summary>Closes the form, which ends the splash thread's message loop.</summary>
        public void Stop()
        {
            Close();
        }
    }
}
