/*
 * Runs a console demo behind a splash screen: it reads the Sonar range from settings.xml beside
 * the program, serves that value through a ParameterServer, reads it back through a subscribed
 * proxy and prints it converted to feet. The splash status steps follow that work, and the proxy
 * is terminated only after the splash form has closed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Interop.GlobalDisplay;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.Host.Stubs;

namespace SonarSettings
{
  /// <summary>
  /// Shows the splash screen while it reads a setting from an XML storage, serves it as a provider parameter that a
  /// proxy subscribes to, and shows it in feet through an engineering unit.
  /// </summary>
  internal static class Program
  {
    private static int Main()
    {
      SplashScreen.SetRegPath(@"HKEY_LOCAL_MACHINE\Software\Lornevia\SonarSettings");
      SplashScreen.ApplicationVersion = "1.0";
      SplashScreen.SplashBitmap = new Bitmap(560, 600);
      SplashScreen.ShowSplashScreen();
      SplashScreen.SetStatus("LoadConfiguration");

      // The path is built from the application's base directory, so the file is found there
      // whatever the current directory is.
      XmlStructuredStorage settings = XmlStructuredStorage.CreateFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"));
      settings.EnterKey("Sonar");
      // 100 is the fallback the storage is asked to return when the Sonar key has no Range value.
      int range = settings.GetLongValue("Range", 100);
      Console.WriteLine("{0}: range {1} m from settings.xml", settings.GetStrValue("Name", "?"), range);

      SplashScreen.SetStatus("AcquireServices");
      var server = new ParameterServer("Sonar");
      var provider = new IntParameter();
      provider.Initialize("Range", "Range in metres", range, 10, 1000, 100);
      server.Add("Settings/Range", provider);
      // DataSource and Path repeat the name the server was created with and the path the provider
      // was added under, so the proxy reaches that same provider.
      var proxy = new IntParameterProxy { Server = server, DataSource = "Sonar", Path = "Settings/Range" };
      proxy.Subscribe();
      Console.WriteLine("Proxy received range {0} m", proxy.GetValue());

      var display = new DisplayControl();
      // Unit 0 is metres and unit 1 is feet. The EngUnit stub multiplies by the selected factor
      // and formats with "0.##", so after SetUnit(1) a range of 100 becomes 328.084, printed as
      // "328.08 ft".
      display.Add(new EngUnit("Length", new UnitDefinition("m", 1.0), new UnitDefinition("ft", 3.28084)));
      // The display control is registered on the server, which is the ServiceLocator that
      // EngineeringUnit is given below.
      server.Add<IGlobalDisplayCtrl>(display);
      var length = new EngineeringUnit("Length", new ServiceLocator(server));
      length.SetUnit(1);
      Console.WriteLine("Displayed range: {0}", length.DisplayValueWithUnit(proxy.GetValue()));

      SplashScreen.SetStatus("Start");
      Thread.Sleep(1000);
      SplashScreen.CloseForm();
      Thread.Sleep(1500);
      proxy.Terminate();
      return 0;
    }
  }
}
