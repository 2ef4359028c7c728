/*
 * Shows a borderless splash form on its own STA background thread, which runs a separate message
 * loop, and fades it in and out with a timer. The static members are the interface for the rest of
 * the program. ShowSplashScreen starts the thread and blocks on formCreated until splashForm
 * exists. SetStatus, SetReferencePoint and CloseForm post themselves to the splash thread with
 * BeginInvoke when called from elsewhere. SetRegPath and the static properties must be set before
 * ShowSplashScreen, because the form reads them once while starting. Status text is only stored in
 * a static field and is drawn on each progress bar tick.
 */
#region namespaces

#region usingdirectives

using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

#endregion

#endregion

namespace Lornevia.CommonAndInterfaces.Utility
{
  /// <summary>
  /// Summary description for SplashScreen.
  /// </summary>
  public sealed class SplashScreen : System.Windows.Forms.Form
  {
    #region private fields

    /// <summary>
    /// The one live splash instance, created on the splash thread; CloseForm clears it so a later
    /// ShowSplashScreen can start a new one.
    /// </summary>
    private static SplashScreen splashForm;
    private static Thread thread;
    /// <summary>
    /// Set by ShowForm both after construction and when construction fails, so the caller of
    /// ShowSplashScreen is released in either case.
    /// </summary>
    private static ManualResetEvent formCreated = new ManualResetEvent(false);
    /// <summary>
    /// Positive while fading in: 0.05 per 50 ms tick reaches full opacity in about 20 ticks,
    /// roughly one second. CloseForm sets it to -0.08, which fades out in about 13 ticks.
    /// </summary>
    private double opacityIncrement = 0.05;
    private const double OpacityDecrement = 0.08;
    private const int TimerInterval = 50;
    /// <summary>
    /// Latest status key or text, written from any thread and read on the splash thread by the tick
    /// handler.
    /// </summary>
    private static string _status;
    /// <summary>
    /// Built by SetRegPath and ending in a backslash; prefixed to the "SystemInfo" and "Splash"
    /// registry keys.
    /// </summary>
    private static string _rootRegPath;
    private static string _registryPath;
    private static string _applicationName = "";
    private static string _applicationVersion = "";
    private static Bitmap _productBitmap;
    private System.Windows.Forms.Label _labelStatus;
    private System.Windows.Forms.Timer _timer1;
    private ProgressBarTimed _panelStatus;
    private System.Windows.Forms.Label _labelVersion;
    private System.Windows.Forms.Label _labelVersionInfo;
    private System.Windows.Forms.PictureBox _pictureBoxLorneviaLogo;
    private System.Windows.Forms.PictureBox _pictureBoxProduct;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label _labelTimeRemaining;
    private static Bitmap _lorneviaLogo;
    private delegate void EmptyMethodDelegate();
    private delegate void SetStatusDelegate(string newStateus, bool setReference);
    #endregion

    /// <summary>
    /// Runs on the splash thread inside ShowForm.
    /// </summary>
    public SplashScreen()
    {
      try
      {
        InitializeComponent();
        // Parts of the background painted LimeGreen are shown as see-through.
        TransparencyKey = Color.LimeGreen;
        _panelStatus.RegistryPath = _registryPath;
        BackgroundImage = Properties.Resources.Splash;
        _lorneviaLogo = Properties.Resources.Lornevia;
        _lorneviaLogo.MakeTransparent(System.Drawing.Color.White);
        _pictureBoxLorneviaLogo.Image = _lorneviaLogo;
        _pictureBoxLorneviaLogo.BackColor =System.Drawing.Color.FromArgb (0,255,255,255); 
        ShowInTaskbar = false;
        // Starts invisible; Timer1Tick raises the opacity step by step.
        Opacity = 0;
        _timer1.Interval = TimerInterval;
        _timer1.Start();
        // Labels are refreshed only from this tick, never directly by SetStatus.
        _panelStatus.OnProgressTimeTick += new ProgressBarTimed.ProgressTimeEventHandle(panelStatus_OnProgressTimeTick);
        _panelStatus.Start();
        ClientSize = BackgroundImage.Size;
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    private void panelStatus_OnProgressTimeTick(object sender, ProgressBarTimed.ProgressTimeArgs args)
    {
      // Resource prefix followed by the remaining time reported by the progress bar.
      _labelTimeRemaining.Text = string.Format("{0}{1}", Properties.Resources.TimeRemaining, _panelStatus.TimeRemaining);
      _labelStatus.Text = GetStatusText();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
      this._labelStatus = new System.Windows.Forms.Label();
      this._labelTimeRemaining = new System.Windows.Forms.Label();
      this._timer1 = new System.Windows.Forms.Timer(this.components);
      this._labelVersion = new System.Windows.Forms.Label();
      this._labelVersionInfo = new System.Windows.Forms.Label();
      this._pictureBoxLorneviaLogo = new System.Windows.Forms.PictureBox();
      this._pictureBoxProduct = new System.Windows.Forms.PictureBox();
      this._panelStatus = new ProgressBarTimed();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBoxLorneviaLogo)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBoxProduct)).BeginInit();
      this.SuspendLayout();
      // 
      // _labelStatus
      // 
      this._labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._labelStatus.BackColor = System.Drawing.Color.Transparent;
      this._labelStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._labelStatus.Location = new System.Drawing.Point(20, 396);
      this._labelStatus.Name = "_labelStatus";
      this._labelStatus.Size = new System.Drawing.Size(514, 14);
      this._labelStatus.TabIndex = 0;
      this._labelStatus.DoubleClick += new System.EventHandler(this.SplashScreenDoubleClick);
      // 
      // _labelTimeRemaining
      // 
      this._labelTimeRemaining.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._labelTimeRemaining.BackColor = System.Drawing.Color.Transparent;
      this._labelTimeRemaining.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._labelTimeRemaining.Location = new System.Drawing.Point(19, 452);
      this._labelTimeRemaining.Name = "_labelTimeRemaining";
      this._labelTimeRemaining.Size = new System.Drawing.Size(514, 16);
      this._labelTimeRemaining.TabIndex = 2;
      this._labelTimeRemaining.Text = "Time remaining";
      this._labelTimeRemaining.DoubleClick += new System.EventHandler(this.SplashScreenDoubleClick);
      // 
      // _timer1
      // 
      this._timer1.Tick += new System.EventHandler(this.Timer1Tick);
      // 
      // _labelVersion
      // 
      this._labelVersion.BackColor = System.Drawing.Color.Transparent;
      this._labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._labelVersion.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._labelVersion.Location = new System.Drawing.Point(19, 59);
      this._labelVersion.Name = "_labelVersion";
      this._labelVersion.Size = new System.Drawing.Size(505, 23);
      this._labelVersion.TabIndex = 4;
      this._labelVersion.Text = "Version";
      // 
      // _labelVersionInfo
      // 
      this._labelVersionInfo.BackColor = System.Drawing.Color.Transparent;
      this._labelVersionInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._labelVersionInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._labelVersionInfo.Location = new System.Drawing.Point(19, 86);
      this._labelVersionInfo.Name = "_labelVersionInfo";
      this._labelVersionInfo.Size = new System.Drawing.Size(505, 23);
      this._labelVersionInfo.TabIndex = 5;
      this._labelVersionInfo.Text = "Version Info";
      // 
      // _pictureBoxLorneviaLogo
      // 
      this._pictureBoxLorneviaLogo.BackColor = System.Drawing.Color.White;
      this._pictureBoxLorneviaLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLorneviaLogo.Image")));
      this._pictureBoxLorneviaLogo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._pictureBoxLorneviaLogo.Location = new System.Drawing.Point(18, 25);
      this._pictureBoxLorneviaLogo.Name = "_pictureBoxLorneviaLogo";
      this._pictureBoxLorneviaLogo.Size = new System.Drawing.Size(116, 23);
      this._pictureBoxLorneviaLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this._pictureBoxLorneviaLogo.TabIndex = 6;
      this._pictureBoxLorneviaLogo.TabStop = false;
      // 
      // _pictureBoxProduct
      // 
      this._pictureBoxProduct.BackColor = System.Drawing.Color.Transparent;
      this._pictureBoxProduct.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this._pictureBoxProduct.Location = new System.Drawing.Point(143, 25);
      this._pictureBoxProduct.Name = "_pictureBoxProduct";
      this._pictureBoxProduct.Size = new System.Drawing.Size(62, 21);
      this._pictureBoxProduct.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
      this._pictureBoxProduct.TabIndex = 7;
      this._pictureBoxProduct.TabStop = false;
      // 
      // _panelStatus
      // 
      this._panelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._panelStatus.BackColor = System.Drawing.Color.Transparent;
      this._panelStatus.Location = new System.Drawing.Point(19, 421);
      this._panelStatus.Name = "_panelStatus";
      this._panelStatus.Size = new System.Drawing.Size(514, 24);
      this._panelStatus.TabIndex = 1;
      this._panelStatus.DoubleClick += new System.EventHandler(this.SplashScreenDoubleClick);
      // 
      // SplashScreen
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.LightGray;
      this.ClientSize = new System.Drawing.Size(552, 489);
      this.Controls.Add(this._pictureBoxProduct);
      this.Controls.Add(this._pictureBoxLorneviaLogo);
      this.Controls.Add(this._labelVersionInfo);
      this.Controls.Add(this._labelVersion);
      this.Controls.Add(this._labelTimeRemaining);
      this.Controls.Add(this._panelStatus);
      this.Controls.Add(this._labelStatus);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.Name = "SplashScreen";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "SplashScreen";
      this.DoubleClick += new System.EventHandler(this.SplashScreenDoubleClick);
      ((System.ComponentModel.ISupportInitialize)(this._pictureBoxLorneviaLogo)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBoxProduct)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Show splashscreen
    /// </summary>
    public static void ShowSplashScreen()
    {
      try
      {
        // Only one splash can run at a time; a second call while one exists does nothing.
        if ((splashForm != null))
        {
          return;
        }

        // Background thread, so it never keeps the process alive; WinForms needs STA.
        thread = new Thread(ShowForm) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        // Reset before starting, so a signal left over from an earlier run cannot release the wait
        // early.
        formCreated.Reset();
        thread.Start();
        // Waits until the splash thread has set splashForm, so the check above and CloseForm see it.
        formCreated.WaitOne();
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    /// <summary>
    /// Returns current splashform object
    /// </summary>
    public static SplashScreen SplashForm
    {
      get
      {
        return splashForm;
      }
    }

    /// <summary>
    /// Sets adn returns applcition name.
    /// </summary>
    public static string ApplicationName
    {
      get
      {
        return _applicationName;
      }
      set
      {
        _applicationName = value;
      }
    }

    /// <summary>
    /// Sets and returns Application version
    /// </summary>
    public static string ApplicationVersion
    {
      get
      {
        return _applicationVersion;
      }
      set
      {
        _applicationVersion = value;
      }
    }

    /// <summary>
    /// Set and return productlogo bitmap
    /// </summary>
    public static Bitmap ProductBitmap
    {
      get
      {
        return _productBitmap;
      }
      set
      {
        _productBitmap = value;
        // MakeTransparent turns red pixels transparent on the assigned bitmap itself.
        if (_productBitmap != null)
        {
          _productBitmap.MakeTransparent(System.Drawing.Color.Red);
        }
      }
    }


    /// <summary>
    /// Set and return spashform background bitmap
    /// </summary>
    public static Bitmap SplashBitmap
    {
      // ShowSplashForm uses this as the background and sizes the form to it, replacing the image
      // set in the constructor.
      set;
      get;
    }

    private static void ShowForm()
    {
      try
      {
        splashForm = new SplashScreen();
        // Signalled before the message loop starts, so the waiting caller continues while the form
        // is being laid out.
        formCreated.Set();
        ShowSplashForm();
      }
      catch (System.Exception)
      {
        //Dont log the exception
        formCreated.Set();
      }
    }

    private static void ShowSplashForm()
    {

      if (splashForm == null) return;

      // When called from another thread it reposts itself to the splash thread.
      if (splashForm.InvokeRequired)
      {
        splashForm.BeginInvoke(new EmptyMethodDelegate(ShowSplashForm));
        return;
      }

      // The stored name under SystemInfo wins; the current ApplicationName is the default.
      _applicationName = RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _rootRegPath + @"SystemInfo", @"Name", _applicationName);
      splashForm._panelStatus.RegistryPath = _registryPath;

      if (_productBitmap != null)
      {
        splashForm._pictureBoxProduct.Image = _productBitmap;
      }
      else
      {
        splashForm._pictureBoxProduct.Visible = false;
      }

      String version = RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _rootRegPath + @"SystemInfo", @"Version", "");
      // A null or empty stored version falls back to ApplicationVersion.
      if (version != null)
      {
        if (version.Length == 0)
        {
          version = _applicationVersion;
        }
      }
      else
      {
        version = _applicationVersion;
      }
      splashForm._labelVersion.Text = Properties.Resources.Version + version;
      splashForm._labelVersionInfo.Text = GetVersionInfo();
      splashForm.BackgroundImage = SplashBitmap;
      splashForm.Width = splashForm.BackgroundImage.Width;
      splashForm.Height = splashForm.BackgroundImage.Height;

      // Positions come from the Splash registry key. The status defaults here are 100 pixels lower
      // than the designer layout.
      SetPosition(splashForm._pictureBoxLorneviaLogo, "PosLorneviaLogo", "18;25");
      SetPosition(splashForm._pictureBoxProduct, "PosProductLogo", "143;25");
      SetPosition(splashForm._labelVersion, "PosVersion", "19;59");
      SetPosition(splashForm._labelVersionInfo, "PosVersionInfo", "19;86");
      SetPosition(splashForm._labelStatus, "PosStatus", "20;496");
      SetPosition(splashForm._panelStatus, "PosStatusBar", "19;521");
      SetPosition(splashForm._labelTimeRemaining, "PosTimeRemaining", "19;552");
      // Blocks this thread in the form's message loop until the form closes, and then the thread
      // ends.
      Application.Run(splashForm);
    }

    private static string GetVersionInfo()
    {
      // The stored text is a kind, optionally followed by ':' and a value.
      string VersionInfoText = RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _rootRegPath + "SystemInfo", "VersionInfo", "Daily Build");

      string value = "";
      string[] result = VersionInfoText.Split(':');
      // For "Release:2.3" value becomes "2.3". With no colon, as in the default "Daily Build", or
      // with more than one colon, value stays empty and only the resource label is shown.
      if (result.Length == 2) value = result[1];
      // Only the first five letters are compared, case-insensitively. Unknown kinds, shorter
      // texts among them, return the stored text unchanged.
      switch (VersionInfoText.Substring(0, Math.Min(5, VersionInfoText.Length)).ToLower())
      {
        case "daily":
          VersionInfoText = Properties.Resources.DailyBuild + value;
          break;
        case "relea":
          VersionInfoText = Properties.Resources.ReleaseDate + value;
          break;
        case "preli":
          VersionInfoText = Properties.Resources.PreliminaryReleaseDate + value;
          break;
      }
      return VersionInfoText;
    }

    private static void SetPosition(Control control, string name, string defaultValue)
    {
      string position = defaultValue;
      try
      {
        position = RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, _rootRegPath + "Splash", name, defaultValue);
      }
      catch (System.ArgumentNullException nullEx)
      {
        // Only this exception is logged; the finally block still applies the default.
        Logging.MsgLog.LogExMessage("Could not find splash position registry value", nullEx, ManagedInterfaces.MessageType.Error, true);
      }
      finally
      {
        // The position is "left;top" in pixels, e.g. "143;25" gives Left 143 and Top 25. In
        // finally, so the default still applies when the lookup throws ArgumentNullException.
        // A stored value without the separator falls back to the default.
        string[] leftTop = position.Split(';');
        if (leftTop.Length < 2) leftTop = defaultValue.Split(';');
        control.Left = Convert.ToInt32(leftTop[0]);
        control.Top = Convert.ToInt32(leftTop[1]);
      }
    }

    /// <summary>
    /// Method to close SplashForm.
    /// The customer Application MUST invoke this method before is exits, otherwise the splashform can lay on top
    /// of the application.
    /// </summary>
    public static void CloseForm()
    {
      try
      {
        // The IsDisposed check skips a form that has already closed itself after fading out.
        if (splashForm != null && !splashForm.IsDisposed)
        {
          if (splashForm.InvokeRequired)
          {
            splashForm.BeginInvoke(new EmptyMethodDelegate(CloseForm));
            return;
          }
          // Does not close at once: reversing the step makes Timer1Tick fade the form out and
          // close it.
          splashForm.opacityIncrement = -OpacityDecrement;
          thread = null;
          // Clearing the statics lets ShowSplashScreen start again while the old form is still
          // fading.
          splashForm = null;
        }
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    /// <summary>
    /// Method to specify the status for the load process.
    /// </summary>
    /// <param name="newStatus">Load status description</param>
    public static void SetStatus(string newStatus)
    {
      // The one-argument form always moves the progress reference point.
      SetStatus(newStatus, true);
    }

    public static void SetRegPath(string newRegPath)
    {
      try
      {
        char[] splitChar = { '\\', '/' };

        // Both slash kinds separate segments.
        string[] regPath = newRegPath.Split(splitChar);

        // Starts at 1, dropping the first segment. "Root/Software/App" gives "Software\App\", and
        // a registry path of "Software\App\Splash". Segments are appended to the current value, so
        // a second call extends the path instead of replacing it.
        for (int i = 1; i < regPath.Length; i++)
        {
          _rootRegPath += regPath[i];
          _rootRegPath += @"\";
        }

        _registryPath = _rootRegPath + @"Splash";
      }
      catch (System.Exception)
      {

      }
    }

    /// <summary>
    /// Method to specify the status for the load process.
    /// Prior to version 1.2.0 all calls to SetStatus() resulted in a reset of the progress bar, setting it
    /// to the beginning of the progressreference. From version 1.2.0 all calls, expect one, will have normal
    /// status behaviour. One call (the start of loading of plugins) needs to reset the progressreference, hence a
    /// boolean parameter is added to the call interface.
    /// </summary>
    /// <param name="newStatus">Load status description</param>
    /// <param name="setReference">If true the progress reference will be updated</param>
    public static void SetStatus(string newStatus, bool setReference)
    {
      try
      {
        // Stored before the null check, so a status set before the form exists is shown once it
        // appears.
        _status = newStatus;

        if (splashForm == null) return;

        if (splashForm.InvokeRequired)
        {
          // Reposts with the same arguments; on the splash thread the else branch runs.
          splashForm.BeginInvoke(new SetStatusDelegate(SetStatus), newStatus, setReference);
        }
        else
        {
          // Only the reference point changes here; the label picks up _status on the next bar
          // tick.
          if (setReference)
            splashForm._panelStatus.SetReferencePoint();
        }
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    /// <summary>
    /// Method to specify the reference point for the load process.
    /// </summary>
    public static void SetReferencePoint()
    {
      try
      {
        // Without a form there is no progress bar to update, so the call is ignored.
        if (splashForm == null) return;

        if (splashForm.InvokeRequired)
        {
          splashForm.BeginInvoke(new EmptyMethodDelegate(SetReferencePoint));
        }
        else
        {
          splashForm._panelStatus.SetReferencePoint();
        }
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    private void Timer1Tick(object sender, EventArgs e)
    {
      try
      {
        // While fading in, the step stops once opacity reaches 1, but the timer keeps running so a
        // later CloseForm can fade out.
        if (opacityIncrement > 0)
        {
          if (Opacity < 1)
          {
            Opacity += opacityIncrement;
          }

        }
        else
        {
          if (Opacity > 0)
          {
            Opacity += opacityIncrement;
          }
          else
          {
            // At zero opacity the bar is stopped and the form closed, which ends Application.Run
            // on the splash thread.
            _panelStatus.Stop(true);
            Close();
          }
        }
      }
      catch (System.Exception)
      {
        //Dont log the exception
      }
    }

    private string GetStatusText()
    {
      string statusText = _status;

      // Known keys map to localized resources; any other text is shown as given, and before any
      // SetStatus the result is null.
      switch (_status)
      {
        case "ApplicationStarted":
          statusText = Properties.Resources.ApplicationStarted;
          break;
        case "LoadConfiguration":
          statusText = Properties.Resources.LoadConfiguration;
          break;
        case "LoadState":
          statusText = Properties.Resources.LoadState;
          break;
        case "AcquireServices":
          statusText = Properties.Resources.AcquireServices;
          break;
        case "Start":
          statusText = Properties.Resources.Start;
          break;
      }
      return statusText;
    }

    private void SplashScreenDoubleClick(object sender, EventArgs e)
    {
      // Double-clicking the form, the status labels or the bar starts the fade-out early.
      CloseForm();
    }

  }
}
