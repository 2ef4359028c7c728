/*
 * Checks that the GUI parameter wrappers tie WinForms controls to parameters served by a
 * ParameterServer. Each control first shows the provider's value and limits, then follows later
 * value and attribute changes, and sends user edits back when AcceptChanges is called. Bind
 * connects each wrapper after its control is attached and the form is shown: it subscribes on a
 * separate thread, then runs pending messages. The asserts show numeric values divided by 10 for
 * display unless scaleFactor is set, and multiplied by 10 on the way back.
 */
using System.Threading;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.Host.Stubs;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class GuiParameterTests
  {
    /// <summary>
    /// Every call site attaches the control before calling Bind, so the control is in place when
    /// the first value arrives here.
    /// </summary>
    private static T Bind<T>(T proxy, ParameterServer server, string path) where T : ParameterProxy
    {
      proxy.Server = server;
      proxy.DataSource = "Sonar";
      proxy.Path = path;
      // The first value arrives on the server's own thread, as the host's parameter server sends it.
      var serverThread = new Thread(proxy.Subscribe);
      serverThread.Start();
      // Join makes the subscription finish before the messages are run.
      serverThread.Join();
      // DoEvents runs pending window messages, so updates queued for the controls from the server
      // thread are applied before the asserts read them.
      Application.DoEvents();
      return proxy;
    }

    [Fact]
    public void GuiParametersShowProviderValuesAndSendEditsBack()
    {
      var server = new ParameterServer("Sonar");
      var range = new IntParameter(); range.Initialize("Range", "", 250, 0, 5000, 0); server.Add("Range", range);
      var gain = new DoubleParameter(); gain.Initialize("Gain", "", 20.0, 0.0, 100.0, 0.0); server.Add("Gain", gain);
      var tilt = new FloatParameter(); tilt.Initialize("Tilt", "", 10f, -90f, 90f, 0f); server.Add("Tilt", tilt);
      var count = new LongLongParameter(); count.Initialize("Count", "", 40UL); server.Add("Count", count);
      var mode = new StringParameter(); mode.Initialize("Mode", "", "low"); server.Add("Mode", mode);

      using (var form = new Form())
      {
        var rangeBox = new NumericUpDown { Maximum = 100000, DecimalPlaces = 1 };
        var gainBox = new NumericUpDown { DecimalPlaces = 2 };
        var tiltBox = new NumericUpDown { DecimalPlaces = 2 };
        var countBox = new NumericUpDown { Maximum = 1000, DecimalPlaces = 1 };
        var modeBox = new TextBox();
        form.Controls.AddRange(new Control[] { rangeBox, gainBox, tiltBox, countBox, modeBox });
        // The form is shown before binding, so the controls have window handles when the values
        // come in.
        form.Show();

        var rangeGui = new GUIIntParameter(); rangeGui.Attach(rangeBox); Bind(rangeGui, server, "Range");
        var gainGui = new GUIDoubleParameter(); gainGui.Attach(gainBox); Bind(gainGui, server, "Gain");
        var tiltGui = new GUIFloatParameter { scaleFactor = 1M }; tiltGui.Attach(tiltBox); Bind(tiltGui, server, "Tilt");
        var countGui = new GUILongLongParameter(); countGui.Attach(countBox); Bind(countGui, server, "Count");
        var modeGui = new GUIStringParameter(); modeGui.Attach(modeBox); Bind(modeGui, server, "Mode");

        // 250 shows as 25.0, and the maximum 5000 shows as 500, replacing the box's own 100000;
        // tilt, with scaleFactor 1, keeps 10 and -90 as they are.
        Assert.Equal(25.0M, rangeBox.Value);
        Assert.Equal(500M, rangeBox.Maximum);
        Assert.Equal(2.0M, gainBox.Value);
        Assert.Equal(10M, gainBox.Maximum);
        Assert.Equal(10M, tiltBox.Value);
        Assert.Equal(-90M, tiltBox.Minimum);
        Assert.Equal(4.0M, countBox.Value);
        Assert.Equal("low", modeBox.Text);

        // A provider change made on this thread reaches the box directly: 300 shows as 30.0, and a
        // new Maximum attribute of 180 becomes the box's maximum.
        range.Set(300);
        Assert.Equal(30.0M, rangeBox.Value);
        tilt.UpdateAttribute("Maximum", 180f);
        Assert.Equal(180M, tiltBox.Maximum);

        rangeBox.Focus();
        rangeBox.Value = 12.3M;
        countBox.Focus();
        countBox.Value = 9.9M;
        modeBox.Text = "high";
        gainBox.Focus();
        gainBox.Value = 3.5M;
        tiltBox.Focus();
        tiltBox.Value = 45M;
        // Each AcceptChanges scales back up, so 12.3 becomes 123, 9.9 becomes 99 and 3.5 becomes
        // 35.0, while tilt's 45 goes back unchanged.
        foreach (ParameterProxy proxy in new ParameterProxy[] { rangeGui, gainGui, tiltGui, countGui, modeGui })
          proxy.AcceptChanges();
        Assert.Equal(123, range.Value);
        Assert.Equal(35.0, gain.Value);
        Assert.Equal(45f, tilt.Value);
        Assert.Equal(99UL, count.Value);
        Assert.Equal("high", mode.Value);
      }
    }
  }
}
