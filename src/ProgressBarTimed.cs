/*
 * Shows a progress bar whose speed is learned from earlier runs. Start reads a per-tick increment
 * and a list of completion fractions from a ParamStg or the configuration registry. A 50 ms timer
 * moves the drawn fraction toward the current target, and each SetReferencePoint call snaps the
 * bar to that target and takes the next stored fraction as the new one. Once a second,
 * OnProgressTimeTick listeners get an estimate of the seconds left. Stop(true) stores each
 * reference point's time as a fraction of the whole run, plus an increment that fills the bar in
 * the run's tick count.
 */
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Utility.Properties;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public class ProgressBarTimed : Panel
    {
        public delegate void ProgressTimeEventHandle(object sender, ProgressTimeArgs args);
        public event ProgressTimeEventHandle OnProgressTimeTick;
        #region Registry keys

        const string REGVALUE_PB_MILISECOND_INCREMENT = "Increment";
        const string REGVALUE_PB_PERCENTS = "Percents";

        #endregion

        const int TIMER_INTERVAL = 50;

        #region Private data

        /// <summary>
        /// Counts ticks down to the next once-a-second notification; 20 ticks of 50 ms make one
        /// second. Start does not reset it.
        /// </summary>
        private int secondTicks = 20;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        private int actualTicks;
        /// <summary>
        /// Fraction of the bar width added per tick; Start replaces it with the stored or default
        /// value, or with 0.0015 when that text does not parse.
        /// </summary>
        private double incrementPerTimerInterval = 0.015; // Default 
        private string _defaultIncrement = "0.0015";
        private string _defaultPercent = "";
        /// <summary>
        /// Makes OnPaint draw the bar regardless of the first-launch and tick checks; set by Stop,
        /// cleared only by the next Start.
        /// </summary>
        private bool forcePaint;
        private bool isRunning = false;
        private double lastCompletionFraction;
        private string _registryPath;
        /// <summary>
        /// Position in previousCompletionFraction of the next target; it starts at 1, so element 0
        /// is never used as a target.
        /// </summary>
        private int index=1;
        private ParamStg _storage;
        private double completionFraction;
        /// <summary>
        /// Targets loaded from the last stored run, while actualTimes collects the elapsed
        /// milliseconds at each reference point of this run.
        /// </summary>
        private List<double> previousCompletionFraction = new List<double>(10);
        private List<double> actualTimes = new List<double>(10);
        private Rectangle progress;
        private bool eraseBackground;
        private int _timeRemaining = -1;
        /// <summary>
        /// True when storage returned null for the stored percents; the bar then neither animates
        /// nor jumps, and draws only when Stop forces a paint.
        /// </summary>
        private bool firstLaunch;        
        DateTime dateStart;

        #endregion

        #region Private methods

        public class ProgressTimeArgs : EventArgs
        {
            private int _timeLeft;

            public int TimeLeft
            {
                get { return _timeLeft; }
            }


            /// <summary>
            /// Zero gives an empty string, so the 0 sent by Stop clears the shown text, unlike
            /// TimeRemaining, which shows 0 with the unit.
            /// </summary>
            public string TimeLeftFormatted
            {
                get
                {
                    if (_timeLeft > 0)
                        return _timeLeft.ToString() + " " + Properties.Resources.SecondsUnit;
                    else
                        return "";
                }
            }

            public ProgressTimeArgs(int timeLeft)
            {
                _timeLeft = timeLeft;
            }
        }

        #endregion

        public ProgressBarTimed()
        {
            DoubleBuffered = true;
            timer.Interval = TIMER_INTERVAL;
            timer.Tick += new EventHandler(timer_Tick);
        }

        /// <summary>
        /// Resets the per-run state and restarts the clock that reference points are measured from.
        /// The target stays 0 until the first SetReferencePoint, so until then the bar stays empty.
        /// </summary>
        private void Initialize()
        {
            actualTimes.Clear();
            previousCompletionFraction.Clear();
            completionFraction = 0;
            firstLaunch = false;
            forcePaint = false;
            _timeRemaining = -1;
            index = 1;
            actualTicks = 0;
            eraseBackground = true;
            this.Invalidate();
            dateStart = System.DateTime.Now;
            ReadIncrements();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            CalculatePercent();

            // Counts 20 ticks down to 0, then notifies listeners once and starts again: once a second.
            secondTicks--;
            if (secondTicks <= 0)
            {
                // Notify clients
                NotifyTimeRemaining(_timeRemaining);
                secondTicks = 20;
            }
        }

        private void NotifyTimeRemaining(int timeRemaining)
        {
            if (OnProgressTimeTick != null)
                OnProgressTimeTick(this, new ProgressTimeArgs(timeRemaining));
        }

        #region Public interface

        /// <summary>
        /// Start the progress
        /// </summary>
        public void Start()
        {
            if (!isRunning)
            {
                // isRunning must be true before Initialize, because ReadIncrements returns at once
                // when the bar is not running.
                isRunning = true;
                Initialize(); // Note: This needs to be made _before_ timer starts
                timer.Start();
            }
        }

        public void Stop(bool store)
        {
            Stop(store, false);
        }

        public void ClearBar()
        {
            Stop(false, true);
        }

        /// <summary>
        /// The timer stop, the final 0 notification and the optional store happen only for a
        /// running bar, but the bar size is always set: empty for ClearBar, the whole client area
        /// otherwise. isRunning is cleared last because StoreIncrements does nothing once it is
        /// false.
        /// </summary>
        private void Stop(bool store, bool clear)
        {
            if (isRunning)
            {
                timer.Stop(); 
                NotifyTimeRemaining(0);

                if (store)
                {
                    StoreIncrements();
                }
            }
            if (clear) 
                progress.Size = new Size(0, 0);
            else
                progress.Size = this.ClientRectangle.Size;

            forcePaint = true;
            this.Invalidate();
            isRunning = false;
        }

        /// <summary>
        /// Time between interval in miliseconds as string!
        /// </summary>
        public string DefaultIncrement
        {
            get { return _defaultIncrement; }
            set { _defaultIncrement = value; }
        }

        /// <summary>
        /// Default percent value
        /// </summary>
        public string DefaultPercent
        {
            get { return _defaultPercent; }
            set { _defaultPercent = value; }
        }

        /// <summary>
        /// Set subapplication's Paramstorage object and default values.
        /// </summary>
        /// <param name="defaultIncrement">Miliseconds between time interval as a string</param>
        /// <param name="defaultPercent">Default completion styles (list of percents)</param>
        public void SetStorage(ParamStg storage, string defaultIncrement, string defaultPercent)
        {
            _storage = storage;
            _defaultIncrement = defaultIncrement;
            _defaultPercent = defaultPercent;
        }

        /// <summary>
        /// Use this to set registry path
        /// </summary>
        public string RegistryPath
        {
            get { return _registryPath; }
            set { _registryPath = value; }
        }

        /// <summary>
        ///  Gets the timer interval from the registry. If not found, use the default.
        /// </summary>
        private void ReadIncrements()
        {
            if (isRunning == false)
            {
                return;
            }
            try
            {
                string val;
                double dval;
                string[] parts;

                // Parsed with invariant culture, so a stored ".005000" reads as 0.005.
                val = GetRegistryString(REGVALUE_PB_MILISECOND_INCREMENT, _defaultIncrement);
                if (double.TryParse(val, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dval))
                    incrementPerTimerInterval = dval;
                else
                    incrementPerTimerInterval = 0.0015;


                val = GetRegistryString(REGVALUE_PB_PERCENTS, _defaultPercent);
                if (val != null)
                {
                    // Split with no arguments splits on white space and keeps empty entries, which
                    // become 1: the stored "0.2 0.5 " gives 0.2, 0.5 and 1. An empty default gives
                    // a single 1.
                    parts = val.Split();
                    previousCompletionFraction.Clear();
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (double.TryParse(parts[i], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dval))
                            previousCompletionFraction.Add(dval);
                        else previousCompletionFraction.Add(1);
                    }
                }
                else
                {
                    firstLaunch = true;
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// A ParamStg set through SetStorage takes precedence; otherwise the configuration registry
        /// under RegistryPath is used.
        /// </summary>
        private string GetRegistryString(string name, string defaultValue)
        {
            if (_storage != null)
                return _storage.GetStrValue(name, defaultValue);
            else
                return RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _registryPath, name, defaultValue);
        }

        private void SetRegistryString(string name, string value)
        {
            if (_storage != null)
                _storage.SetStrValue(name, value);
            else
                RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _registryPath, name, value);
            
        }

        /// <summary>
        ///  Store current values to the registry.
        /// </summary>
        private void StoreIncrements()
        {
            if (isRunning == false)
            {
                return;
            }
            try
            {
                string val = "";
                double elapsedMilliSec = ElapsedMilliSeconds();

                // Each reference time is divided by the whole run's length: points at 2000 and
                // 5000 ms and a stop at 10000 ms store "0.2 0.5 ", with a trailing space.
                for (int i = 0; i < actualTimes.Count; i++)
                    val += (actualTimes[i] / elapsedMilliSec).ToString("0.####", NumberFormatInfo.InvariantInfo) + " ";

                SetRegistryString(REGVALUE_PB_PERCENTS, val);

                if (actualTicks > 0)
                {
                    // Chosen so that the bar would go from 0 to 1 in this run's tick count: 200
                    // ticks (10 s) give 0.005, written as ".005000" by the format.
                    incrementPerTimerInterval = 1d / actualTicks;
                    SetRegistryString(REGVALUE_PB_MILISECOND_INCREMENT, incrementPerTimerInterval.ToString("#.000000", NumberFormatInfo.InvariantInfo));
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void SetReferencePoint()
        {
            if (isRunning == false)
            {
                return;
            }
            try
            {
                double time = ElapsedMilliSeconds();
                actualTimes.Add(time);

                // The bar snaps to the target it was moving toward, then aims at the next stored
                // fraction, or at 1 once the list is used up or empty. With the stored 0.2, 0.5
                // and 1, the first call targets 0.5 and the second 1.
                lastCompletionFraction = completionFraction;
                if ((previousCompletionFraction != null) && (index < previousCompletionFraction.Count))
                {
                    completionFraction = previousCompletionFraction[index++];
                }
                else
                    completionFraction = index > 0 ? 1 : 0;
                // The jump shows at once, also when the new target equals the snapped fraction.
                if (firstLaunch == false)
                    ShowFraction();
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        private void CalculatePercent()
        {
            actualTicks++;
            
            // If it's not paint process - do percentage calculations
            if (firstLaunch == false && lastCompletionFraction < completionFraction)
            {
                // A whole increment is added per tick, so the drawn fraction can pass the target
                // slightly before the check stops it.
                lastCompletionFraction += incrementPerTimerInterval;
                ShowFraction();
            }
        }

        /// <summary>
        /// Redraws the bar and recalculates the time remaining at lastCompletionFraction.
        /// </summary>
        private void ShowFraction()
        {
            int width, height;
            int x, y;
            // Floored, so fractions too small for one pixel draw nothing and leave both progress
            // and the estimate unchanged.
            width = (int)Math.Floor(this.ClientRectangle.Width * lastCompletionFraction);
            height = this.ClientRectangle.Height;
            x = this.ClientRectangle.X;
            y = this.ClientRectangle.Y;
            if ((width > 0) && (height > 0))
            {
                progress = new Rectangle(x, y, width, height);
                this.Invalidate(progress);
                // Ticks needed to fill the rest at the current increment, times 50 ms, cut to
                // whole seconds after the cast, plus 1. Example: fraction 0.5 and increment 0.005
                // give 100 ticks, 5000 ms, 5, so 6.
                _timeRemaining = 1 + (int)(TIMER_INTERVAL * ((1 - lastCompletionFraction) / incrementPerTimerInterval))/1000;
            }
        }

        public string TimeRemaining
        {
            get 
            {
                if (_timeRemaining > -1)
                    return _timeRemaining.ToString() + " " + Properties.Resources.SecondsUnit;
                else
                    return "";
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clears to BackColor only on the first paint after Start.
            if (eraseBackground)
            {
                // Do a background paint process
                using (SolidBrush background = new SolidBrush(this.BackColor))
                    e.Graphics.FillRectangle(background, this.ClientRectangle);
                eraseBackground = false;
            }

            // Outside a forced paint, the bar is drawn only when firstLaunch is not set, the area
            // to repaint is not empty and more than one tick has passed.
            if ((forcePaint) || ((!firstLaunch) && (e.ClipRectangle.Width > 0) && (actualTicks > 1)))
            {
                // Do a default paint process + force paint
                if (progress.Width > 0)
                {
                    using (LinearGradientBrush brush = new LinearGradientBrush(
                        progress,
                        Color.FromArgb(58, 96, 151),
                        Color.FromArgb(181, 237, 254),
                        LinearGradientMode.Horizontal))
                        e.Graphics.FillRectangle(brush, progress);
                }
            }

            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }

        private double ElapsedMilliSeconds()
        {
            return (DateTime.Now - dateStart).TotalMilliseconds;
        }
    }
}
