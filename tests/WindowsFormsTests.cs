/*
 * Checks the Windows Forms helpers (the two splash screens, the timed progress bar, the IP address
 * control and registry access) by driving their public APIs and reading private fields through
 * reflection to see what each control shows. Field reads a non-public field from an instance, or a
 * static field when it is handed a Type. WaitFor polls a condition for up to ten seconds and can
 * pump messages while it waits. OnFormThread runs a read on the form's own thread. The tests write
 * shared registry keys under Software\LorneviaTests.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lornevia.ApplicationManagement.LorneviaApplication;
using Microsoft.Win32;
using Xunit;

// Windows Forms under Mono keeps one X connection: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class WindowsFormsTests
  {
    private static object Field(object owner, string name)
    {
      // When owner is itself a Type, the field is looked up on that type and read with a null
      // target, which is how SplashLauncher's static fields are reached.
      Type type = owner as Type ?? owner.GetType();
      // GetField returns null for an unknown name, so a misspelled field ends in a
      // NullReferenceException rather than an assertion message.
      return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner is Type ? null : owner);
    }

    /// <summary>
    /// Checks the condition every 20 ms until it holds or 10 000 ms pass; it returns false on
    /// timeout so the caller's Assert.True fails instead of hanging.
    /// </summary>
    private static bool WaitFor(Func<bool> condition, bool pump = false)
    {
      var watch = Stopwatch.StartNew();
      while (watch.ElapsedMilliseconds < 10000)
      {
        if (condition())
          return true;
        // Pumping is needed when the control lives on the test thread, because its timer ticks
        // only run while messages are processed. Forms that run on their own thread need no
        // pumping.
        if (pump)
          Application.DoEvents();
        Thread.Sleep(20);
      }
      return false;
    }

    private static string OnFormThread(Control form, Func<string> read)
    {
      // Invoke marshals the read onto the thread that owns the form's handle, so labels can be
      // read while the splash runs elsewhere.
      return (string)form.Invoke(read);
    }

    [Fact]
    public void SplashScreenShowsVersionStatusAndProgressAndStoresIncrements()
    {
      // Seeds the Configuration values under the subpath that SetRegPath names next: the
      // VersionInfo text and a PosVersion pair whose second entry, 70, reappears as the version
      // label's Top.
      RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Splash\SystemInfo", "VersionInfo", "Release:2026-12-01");
      RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Splash\Splash", "PosVersion", "30;70");
      SplashScreen.SetRegPath(@"HKEY_LOCAL_MACHINE\Software\LorneviaTests\Splash");
      SplashScreen.ApplicationVersion = "2.1";
      SplashScreen.ProductBitmap = new Bitmap(40, 20);
      SplashScreen.SplashBitmap = new Bitmap(560, 600);
      SplashScreen.ShowSplashScreen();
      // ShowSplashScreen returns before the form exists, so the test waits for SplashForm and its
      // handle before touching any control.
      Assert.True(WaitFor(() => SplashScreen.SplashForm != null && SplashScreen.SplashForm.IsHandleCreated));
      SplashScreen form = SplashScreen.SplashForm;
      // Opacity rises over time, so the form is read only once it is past half visible.
      Assert.True(WaitFor(() => form.Opacity > 0.5));

      // A VersionInfo value with the Release: prefix is shown as "Release date: …", while the
      // later value Beta is shown as it stands.
      Assert.Equal("Version: 2.1", OnFormThread(form, () => ((Label)Field(form, "_labelVersion")).Text));
      Assert.Equal("Release date: 2026-12-01", OnFormThread(form, () => ((Label)Field(form, "_labelVersionInfo")).Text));
      Assert.Equal("70", OnFormThread(form, () => ((Label)Field(form, "_labelVersion")).Top.ToString()));
      Assert.Equal("552", OnFormThread(form, () => ((Label)Field(form, "_labelTimeRemaining")).Top.ToString()));
      Assert.NotNull(OnFormThread(form, () => ((PictureBox)Field(form, "_pictureBoxLorneviaLogo")).Image == null ? null : "logo"));

      // With true the status string is treated as a key and shown as its text; with false it is
      // shown verbatim.
      SplashScreen.SetStatus("LoadConfiguration", true);
      Assert.True(WaitFor(() => OnFormThread(form, () => ((Label)Field(form, "_labelStatus")).Text) == "Loading configuration..."));
      SplashScreen.SetStatus("Reading sonar settings", false);
      // A reference point after the status makes the remaining-time label read "Time remaining: N
      // s".
      SplashScreen.SetReferencePoint();
      Assert.True(WaitFor(() => OnFormThread(form, () => ((Label)Field(form, "_labelStatus")).Text) == "Reading sonar settings"));
      Assert.Matches(@"^Time remaining: \d+ s$", OnFormThread(form, () => ((Label)Field(form, "_labelTimeRemaining")).Text));

      // Closing disposes the form, clears SplashForm and stores the Increment value that the next
      // run uses.
      SplashScreen.CloseForm();
      Assert.True(WaitFor(() => form.IsDisposed));
      Assert.Null(SplashScreen.SplashForm);
      Assert.NotNull(RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Splash\Splash", "Increment", null));

      // Showing the splash again re-reads the registry, so the new VersionInfo value appears.
      RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Splash\SystemInfo", "VersionInfo", "Beta");
      SplashScreen.ShowSplashScreen();
      Assert.True(WaitFor(() => SplashScreen.SplashForm != null && SplashScreen.SplashForm.IsHandleCreated));
      form = SplashScreen.SplashForm;
      Assert.Equal("Beta", OnFormThread(form, () => ((Label)Field(form, "_labelVersionInfo")).Text));
      SplashScreen.CloseForm();
      Assert.True(WaitFor(() => form.IsDisposed));
    }

    [Fact]
    public void SplashLauncherRunsTheSplashFormOnItsOwnThread()
    {
      // SplashData holds the bitmap, the progress bar rectangle and the transparency colour. The
      // form is expected to be borderless, sized to the 300x200 bitmap and to place its bar at
      // that rectangle.
      var data = new SplashData(new Bitmap(300, 200), new Rectangle(10, 180, 280, 8), Color.Magenta);
      SplashLauncher.ShowSplashScreen(data);
      Assert.True(WaitFor(() => Field(typeof(SplashLauncher), "splashForm") is SplashForm f && f.IsHandleCreated));
      var form = (SplashForm)Field(typeof(SplashLauncher), "splashForm");
      var thread = (Thread)Field(typeof(SplashLauncher), "thread");
      // Windows Forms needs a single-threaded apartment, so the launcher's thread is checked for
      // STA.
      Assert.Equal(ApartmentState.STA, thread.GetApartmentState());
      Assert.Equal("None 300x200 Magenta 10,180,280,8", OnFormThread(form, () => form.FormBorderStyle + " " + form.ClientSize.Width + "x" + form.ClientSize.Height
        + " " + form.TransparencyKey.Name + " " + form.ProgressBar.Left + "," + form.ProgressBar.Top + "," + form.ProgressBar.Width + "," + form.ProgressBar.Height));
      SplashLauncher.CloseForm();
      // A timed Join proves the thread's message loop ends after CloseForm.
      Assert.True(thread.Join(10000));
      Assert.True(form.IsDisposed);

      // Closed right after it is shown, the splash still closes.
      SplashLauncher.ShowSplashScreen(data);
      // The thread is captured right after the show, before the form may exist, to check that an
      // early close still ends it.
      thread = (Thread)Field(typeof(SplashLauncher), "thread");
      SplashLauncher.CloseForm();
      Assert.True(thread.Join(10000));
    }

    [Fact]
    public void ProgressBarTimedLearnsFromThePreviousRun()
    {
      var stg = new ParamStg(XmlStructuredStorage.CreateEmpty());
      var bar = new ProgressBarTimed { Size = new Size(200, 10) };
      bar.SetStorage(stg, "0.01", null);
      bar.Start();
      // The bar's timer ticks on this thread, so WaitFor must pump messages for actualTicks to
      // grow.
      Assert.True(WaitFor(() => (int)Field(bar, "actualTicks") > 5, true));
      bar.SetReferencePoint();
      // Stop(true) records the run in the storage. With one reference point, Percents holds a
      // single "0.xxx " entry, and Increment holds a six-digit fraction.
      bar.Stop(true);
      string percents = stg.GetStrValue("Percents", null);
      Assert.Matches(@"^0\.\d+ $", percents);
      Assert.Matches(@"^\.\d{6}$", stg.GetStrValue("Increment", null));

      int remaining = -1, events = 0;
      // The second run uses the learned values, so a time left is known as soon as a reference
      // point is set.
      bar.OnProgressTimeTick += (s, e) => { remaining = e.TimeLeft; events++; };
      bar.Start();
      bar.SetReferencePoint();
      Assert.True(WaitFor(() => remaining > 0, true));
      Assert.Matches(@"^\d+ s$", bar.TimeRemaining);
      Assert.True(WaitFor(() => (int)Field(bar, "actualTicks") >= 40, true));
      // Between one and three events over at least 40 ticks means the event is not raised on every
      // tick.
      Assert.InRange(events, 1, 3);
      bar.ClearBar();
      // ClearBar reports zero time left through the event.
      Assert.Equal(0, remaining);

      var firstRun = new ProgressBarTimed { Size = new Size(200, 10) };
      // A fresh storage gives a first run with no history; two reference points taken at once
      // yield "1 s".
      firstRun.SetStorage(new ParamStg(XmlStructuredStorage.CreateEmpty()), "0.0015", "");
      firstRun.Start();
      firstRun.SetReferencePoint();
      firstRun.SetReferencePoint();
      Assert.Equal("1 s", firstRun.TimeRemaining);
      firstRun.ClearBar();

      // With only RegistryPath set, Stop(true) writes Percents to the registry instead of a
      // storage.
      var registryBar = new ProgressBarTimed { RegistryPath = @"Software\LorneviaTests\Bar" };
      registryBar.Start();
      registryBar.Stop(true);
      Assert.NotNull(RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Bar", "Percents", null));
    }

    [Fact]
    public void IpAddressControlShowsTheFixedFormAndReportsTypedAddresses()
    {
      var control = new IpAddressUserControl();
      var box = (MaskedTextBox)Field(control, "maskedTextBoxIP");
      // Setting the address pads each octet to three digits in the mask, and the getter strips the
      // padding again.
      control.IpAddress = "192.168.1.10";
      Assert.Equal("192.168.001.010", box.Text);
      Assert.Equal("192.168.1.10", control.IpAddress);

      int changes = 0;
      control.AddressChanged += (s, e) => changes++;
      // Mono's MaskedTextBox does not validate types, so the control's handler of the event the box raises on
      // leaving is called here.
      MethodInfo handler = typeof(IpAddressUserControl).GetMethod("maskedTextBoxIP_TypeValidationCompleted", BindingFlags.NonPublic | BindingFlags.Instance);
      // Calls the private handler by reflection, passing the masked box as sender and the given
      // event args.
      Action<object[]> raise = args => handler.Invoke(control, new object[] { box, args[0] });
      // The text mimics typed input, with spaces filling each octet of the mask; IPv5.Parse reads
      // it.
      box.Text = "10 .0  .0  .5  ";
      raise(new object[] { new TypeValidationEventArgs(typeof(IPv5), true, IPv5.Parse(box.Text), "") });
      Assert.Equal(1, changes);
      Assert.Equal("10.0.0.5", control.IpAddress);
      box.Text = "10 .0  .0  .";
      // A failed validation still raises AddressChanged and leaves the address empty.
      raise(new object[] { new TypeValidationEventArgs(typeof(IPv5), false, null, "") });
      Assert.Equal(2, changes);
      Assert.Equal("", control.IpAddress);

      // An octet above 255 is refused: the address reads empty and the box holds no digits.
      control.IpAddress = "300.1.1.1";
      Assert.Equal("", control.IpAddress);
      Assert.Equal("", box.Text.Replace(".", "").Trim());
      control.IpAddress = "";
      Assert.Equal("", control.IpAddress);
      // Parse requires four parts, so three throw ArgumentException.
      Assert.Throws<ArgumentException>(() => IPv5.Parse("1.2.3"));
    }

    [Fact]
    public void RegistryAccessReadsBackWhatItWrites()
    {
      // Configuration and State keep separate values for the same subpath, and the State value is
      // found under HKEY_CURRENT_USER.
      RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Access", "Name", "config");
      RegistryAccess.SetStringRegistryValue(RegistryAccess.RegistryType.State, @"Software\LorneviaTests\Access", "Name", "state");
      Assert.Equal("config", RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.Configuration, @"Software\LorneviaTests\Access", "Name", null));
      Assert.Equal("state", RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.State, @"Software\LorneviaTests\Access", "Name", null));
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LorneviaTests\Access"))
        Assert.Equal("state", key.GetValue("Name"));
      // A missing value or missing key returns the default, but a null path or value name throws.
      Assert.Equal("d", RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.State, @"Software\LorneviaTests\Access", "Missing", "d"));
      Assert.Equal("d", RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.State, @"Software\LorneviaTests\NoKey", "Name", "d"));
      Assert.Throws<ArgumentNullException>(() => RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.State, null, "Name", "d"));
      Assert.Throws<ArgumentNullException>(() => RegistryAccess.GetStringRegistryValue(RegistryAccess.RegistryType.State, "Software", null, "d"));
    }
  }
}
