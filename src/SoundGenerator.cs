/*
 * Plays status message sound files through one WPF MediaPlayer, which is created with the object
 * and so belongs to the dispatcher of the constructing thread. Calls from any other thread are
 * passed to that dispatcher with a blocking Invoke before the player is touched. The interface
 * members forward to the public bool-returning versions and drop their results.
 */
using System;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using System.IO;
using System.Windows.Media;
using System.Threading;

namespace Lornevia.CommonAndInterfaces.Utility
{
    [ComVisible(true)]
    [Guid("3017AABB-1127-48a6-989A-471AA2407880")]
    public class SoundGenerator : IStatusMessageSoundGenerator
    {
        /// <summary>
        /// Because the player is created during construction, its Dispatcher is the constructing
        /// thread, and that thread must keep a dispatcher loop running or Invoke calls from other
        /// threads will block.
        /// </summary>
        private MediaPlayer player=new MediaPlayer();

        public SoundGenerator()
        {
            player.MediaEnded += new EventHandler(player_MediaEnded);
            player.MediaFailed += new EventHandler<ExceptionEventArgs>(player_MediaFailed);
            player.MediaOpened += new EventHandler(player_MediaOpened);
        }

        void player_MediaFailed(object sender, ExceptionEventArgs e)
        {
        }

        void player_MediaEnded(object sender, EventArgs e)
        {
        }

        void player_MediaOpened(object sender, EventArgs e)
        {
        }

        #region IStatusMessageSoundGenerator Members

        /// <summary>
        /// Returns false only when the file does not exist. Otherwise it returns true once Open and
        /// Play have run, even if playback later fails.
        /// </summary>
        public bool GenerateSound(string file)
        {
            if (!File.Exists(file))
                return false;
            if (player.Dispatcher.Thread != Thread.CurrentThread)
            {
                player.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                    delegate
                    {
                        // GetFullPath turns a relative path such as "beep.wav" into an absolute
                        // one using the current directory, because new Uri(string) needs an
                        // absolute URI.
                        player.Open(new Uri(Path.GetFullPath(file)));
                        player.Play();
                    }));
                return true;
            }
            player.Open(new Uri(Path.GetFullPath(file)));
            player.Play();
            return true;
        }

        /// <summary>
        /// Stops playback on the player's own thread and always returns true.
        /// </summary>
        public bool Reset()
        {
            if (player.Dispatcher.Thread!=Thread.CurrentThread)
            {
                player.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(
                    delegate 
                    {
                        player.Stop();
                    }));
                return true;
            }
            player.Stop();
            return true;
        }

        void IStatusMessageSoundGenerator.GenerateSound(string file)
        {
            this.GenerateSound(file);
        }

        void IStatusMessageSoundGenerator.Reset()
        {
            this.Reset();
        }

        #endregion
    }
}
