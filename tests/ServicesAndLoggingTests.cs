/*
 * Tests the service and logging helpers. EngineeringUnit looks up a unit type in the display
 * control found through a ServiceLocator, converts and formats values, translates unit names
 * through the language manager and tells subscribers of unit changes. Latitude and longitude
 * format as degrees and minutes. ServiceLocator asks the integrator first, then the object service
 * provider, then falls back to the host object itself. MsgLog, MsgLogFiltered and the NLog target
 * MsgLogTarget are checked by capturing Trace output, and the geographic helpers format radian
 * positions and clamp values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.GeographicalHelpers;
using Lornevia.CommonAndInterfaces.Utility.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Utility.Interop.GlobalDisplay;
using Lornevia.CommonAndInterfaces.Utility.Interop.Object;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.Host.Stubs;
using NLog;
using NLog.Config;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class ServicesAndLoggingTests
  {
    /// <summary>
    /// Builds the host that the unit tests use: a Length type in metres (factor 1) and feet (factor
    /// 3.28084), plus English names for ft and for N in the Position namespace.
    /// </summary>
    private static ServiceHost Host(out EngUnit length, out LanguageManager languages)
    {
      var host = new ServiceHost();
      var display = new DisplayControl();
      length = new EngUnit("Length", new UnitDefinition("m", 1.0), new UnitDefinition("ft", 3.28084));
      display.Add(length);
      languages = new LanguageManager();
      languages.Add("en", "Length", "ft", "feet");
      languages.Add("en", "Position", "N", "North");
      host.Add<IGlobalDisplayCtrl>(display);
      host.Add<ILanguageManager>(languages);
      return host;
    }

    [Fact]
    public void EngineeringUnitConvertsFormatsAndFollowsUnitChanges()
    {
      EngUnit length;
      LanguageManager languages;
      ServiceHost host = Host(out length, out languages);
      var unit = new EngineeringUnit("Length", new ServiceLocator(host));
      Assert.Equal("Length", unit.UnitType);
      // The default format prints no decimals.
      Assert.Equal("10 m", unit.DisplayValueWithUnit(10.0));

      int changes = 0;
      SubscriptionDataChanged client = (s, e) => { Assert.Equal("UnitChange", e.Name); changes++; };
      // The same delegate is subscribed twice, and one SetUnit then counts four UnitChange calls.
      unit.Subscribe(client);
      unit.Subscribe(client);
      // Index 1 picks feet: 10 m shows as 10 × 3.28084 = 32.8084, InternalValue divides back to
      // 10, and the default format with the translated name prints 33 feet.
      unit.SetUnit(1);
      Assert.Equal(4, changes);
      Assert.Equal("ft", unit.Unit);
      Assert.Equal("feet", unit.DisplayUnit("ft"));
      Assert.Equal(32.8084, unit.DisplayValue(10.0), 6);
      Assert.Equal(10.0, unit.InternalValue(32.8084), 6);
      Assert.Equal("33 feet", unit.DisplayValueWithUnit(10.0));
      // F1 gives one decimal, so 32.8084 prints as 32.8.
      unit.Format = "F1";
      Assert.Equal("32.8", unit.DisplayValueWithoutUnit((object)10));
      // Setting IsRange leaves the converted value the same for this unit.
      unit.IsRange = true;
      Assert.Equal(32.8084, unit.DisplayValue(10.0), 6);

      double[] values;
      // For 0 to 10 with 5 requested, NiceValues returns 4, and the even entries of values run
      // from 0 to 40 in steps of 10.
      Assert.Equal(4, unit.NiceValues(0.0, 10.0, 5, out values));
      Assert.Equal(new[] { 0.0, 10.0, 20.0, 30.0, 40.0 }, new[] { values[0], values[2], values[4], values[6], values[8] });

      // Closing both subscriptions stops the calls, so switching the unit back to metres leaves
      // the count at 4.
      unit.CloseSubscription(client);
      unit.CloseSubscription(client);
      length.SetUnit(0);
      Assert.Equal(4, changes);

      // Built from an IServiceProvider with format F2; the unit is metres again after the switch
      // above.
      var viaProvider = new EngineeringUnit("Length", (IServiceProvider)host, "F2");
      Assert.Equal("10.00 m", viaProvider.DisplayValueWithUnit(10.0));
      // An unknown unit type converts to 0 and formats as an empty string.
      var unknown = new EngineeringUnit("Nope", new ServiceLocator(host));
      Assert.Equal(0.0, unknown.DisplayValue(10.0));
      Assert.Equal("", unknown.DisplayValueWithUnit(10.0));
    }

    [Fact]
    public void LatitudeAndLongitudeUseThePositionUnit()
    {
      EngUnit length;
      LanguageManager languages;
      var locator = new ServiceLocator(Host(out length, out languages));
      var latitude = new EngineeringUnit("Latitude", locator);
      var longitude = new EngineeringUnit("Longitude", locator);
      // 59.5 degrees becomes 59 degrees and 0.5 × 60 = 30 minutes; latitude takes its unit, North,
      // from the Position translations, and DisplayValue gives 0 for it.
      Assert.Equal("59°30.000'North", latitude.DisplayValueWithUnit(59.5));
      Assert.Equal("59°30.000'", latitude.DisplayValueWithoutUnit(59.5));
      Assert.Equal("North", latitude.Unit);
      // Longitude pads the degrees to three digits and marks the negative value W, which has no
      // translation.
      Assert.Equal("010°45.000'W", longitude.DisplayValueWithUnit(-10.75));
      Assert.Equal(0.0, latitude.DisplayValue(59.5));
    }

    /// <summary>
    /// Answers every query, whatever Guid is asked, with Global from QueryGlobalService and Local
    /// from QueryService, so the test can empty either source.
    /// </summary>
    private class TwoWayHost : IComponentIntegrator, IObjectServiceProvider
    {
      public object Global, Local;
      public void QueryGlobalService(ref Guid serviceType, ref object service) { service = Global; }
      public void QueryService(ref Guid serviceType, ref object service) { service = Local; }
    }

    [Fact]
    public void ServiceLocatorAsksTheIntegratorThenTheProviderThenGivesTheObject()
    {
      var languages = new LanguageManager();
      var host = new TwoWayHost { Global = languages, Local = "local" };
      Assert.Same(languages, new ServiceLocator(host).LocateService(typeof(ILanguageManager)));
      Assert.Same(languages, ServiceLocator.LocateService(host, typeof(ILanguageManager)));
      Assert.Same(languages, ServiceLocator.LocateService<ILanguageManager>(host));
      host.Global = null;
      // With no global service, the provider's answer is returned as it is, even a string that is
      // not the requested type.
      Assert.Equal("local", new ServiceLocator(host).LocateService(typeof(ILanguageManager)));
      Assert.Equal("local", ServiceLocator.LocateService(host, typeof(ILanguageManager)));
      host.Local = null;
      // With both sources empty, the untyped lookup returns the host itself; the generic one
      // returns the host when it is of the requested type, and null otherwise.
      Assert.Same(host, new ServiceLocator(host).LocateService(typeof(ILanguageManager)));
      Assert.Same(host, ServiceLocator.LocateService<TwoWayHost>(host));
      Assert.Null(ServiceLocator.LocateService<ILanguageManager>(host));
      var server = new ParameterServer("Sonar");
      server.Add<ILanguageManager>(languages);
      // A ParameterServer also works as a host for the locator.
      Assert.Same(languages, ServiceLocator.LocateService<ILanguageManager>(server));
    }

    /// <summary>
    /// Keeps each WriteLine message and drops Write calls.
    /// </summary>
    private class Recorder : TraceListener
    {
      public readonly List<string> Lines = new List<string>();
      public override void Write(string message) { }
      public override void WriteLine(string message) { Lines.Add(message); }
    }

    private static List<string> Traced(Action log)
    {
      var recorder = new Recorder();
      Trace.Listeners.Add(recorder);
      try
      {
        log();
      }
      finally
      {
        // Removing the listener in finally takes it off even when the logging throws, so it does
        // not capture trace from later tests.
        Trace.Listeners.Remove(recorder);
      }
      return recorder.Lines;
    }

    [Fact]
    public void MsgLogWritesEachTypeToTrace()
    {
      List<string> lines = Traced(() =>
      {
        // Each call writes one line: the type, an id in parentheses, the text, an object in
        // brackets and, for exceptions, the exception message after a colon.
        MsgLog.LogDebugMessage("d", 7);
        MsgLog.LogInfoMessage("i");
        MsgLog.LogWarningMessage("w", 1, "obj");
        MsgLog.LogErrorMessage("e");
        MsgLog.LogMaintenanceMessage("m");
        MsgLog.LogExMessage("x", new InvalidOperationException("boom"), MessageType.Warning, false);
        // LogMessage puts the module before the text; LogMessageByID writes the assembly, the
        // bracketed id, then the fixed and variable text joined together.
        MsgLog.LogMessage("Module", (int)MessageType.StatusMessageInformation, "text", 0);
        MsgLog.LogMessageByID("ID1", "Asm", (int)MessageType.StatusMessageSystemAlarm, "fixed ", "var", 0);
      });
      Assert.Equal(8, lines.Count);
      Assert.Equal("StatusMessageDebug: (7) d", lines[0]);
      Assert.Equal("StatusMessageInformation: i", lines[1]);
      Assert.Matches("Warning: \\(1\\) w \\[obj\\]$", lines[2]);
      Assert.Matches("Error: e$", lines[3]);
      Assert.Equal("StatusMessageMaintenance: m", lines[4]);
      Assert.Matches("Warning: x: boom$", lines[5]);
      Assert.Equal("StatusMessageInformation: Module: text", lines[6]);
      Assert.Equal("StatusMessageSystemAlarm: Asm [ID1] fixed var", lines[7]);
    }

    [Fact]
    public void MsgLogFilteredPassesATextOncePerTypeUntilFreed()
    {
      var logger = new StatusMessageLogger();
      var host = new ServiceHost();
      host.Add<IStatusMessageLogger>(logger);
      var filtered = new MsgLogFiltered(new ServiceLocator(host));
      // Four calls give two lines: the second error, and the exception logged as an error, repeat
      // a text already passed for that type, while the warning is a new type.
      Assert.Equal(2, Traced(() =>
      {
        filtered.LogErrorMessage("disk full");
        filtered.LogErrorMessage("disk full");
        filtered.LogExMessage("disk full", null, MessageType.Error, false);
        filtered.LogWarningMessage("disk full");
      }).Count);

      // Reset frees the error type, so the same text passes once more.
      filtered.Reset(MessageType.StatusMessageError);
      Assert.Single(Traced(() => filtered.LogErrorMessage("disk full")));

      // Deleting the status message that has this text also frees it.
      StatusMessage message = logger.Add((int)MessageType.StatusMessageError, "disk full");
      logger.Delete(message);
      Assert.Single(Traced(() => filtered.LogErrorMessage("disk full")));

      logger.Add((int)MessageType.StatusMessageWarning, "pending");
      // After Delete(null) the error text passes again, while the same text as a warning stays
      // held back.
      logger.Delete(null);
      Assert.Equal(new[] { "StatusMessageError: disk full" }, Traced(() =>
      {
        filtered.LogErrorMessage("disk full");
        filtered.LogWarningMessage("disk full");
      }));

      filtered.ResetAll();
      // After ReleaseServices, deleting from the logger no longer frees a text: "once" passes a
      // single time, and the second call writes nothing.
      filtered.ReleaseServices();
      logger.Add((int)MessageType.StatusMessageInformation, "once");
      filtered.LogInfoMessage("once");
      logger.Delete(null);
      Assert.Empty(Traced(() => filtered.LogInfoMessage("once")));
    }

    [Fact]
    public void MsgLogTargetForwardsNLogEvents()
    {
      // Registered by type: scanning the whole library would make Mono fail on its WPF types afterwards.
      ConfigurationItemFactory.Default.Targets.RegisterDefinition("MsgLog", typeof(MsgLogTarget));
      // Sends every logger, from Trace level up, to the MsgLog target, writing only the message.
      LogManager.Configuration = XmlLoggingConfiguration.CreateFromXmlString(
        "<nlog><targets><target name='msg' type='MsgLog' layout='${message}'/></targets>"
        + "<rules><logger name='*' minlevel='Trace' writeTo='msg'/></rules></nlog>");
      Logger log = LogManager.GetLogger("test");
      List<string> lines = Traced(() =>
      {
        log.Trace("t");
        log.Debug("d");
        log.Info("i");
        log.Warn("w");
        log.Error("e");
        log.Fatal("f");
      });
      // Cleared so that later tests run without this target.
      LogManager.Configuration = null;
      Assert.Equal(6, lines.Count);
      // Levels map to message types: Trace to maintenance, Debug, Info and Warn to their own
      // types, and both Error and Fatal to error.
      Assert.Equal("StatusMessageMaintenance: t", lines[0]);
      Assert.Equal("StatusMessageDebug: d", lines[1]);
      Assert.Equal("StatusMessageInformation: i", lines[2]);
      Assert.Matches("Warning: w$", lines[3]);
      Assert.Matches("Error: e$", lines[4]);
      Assert.Matches("Error: f$", lines[5]);
    }

    [Fact]
    public void GeographicHelpersFormatPositionsAndClamp()
    {
      // Angles are in radians: 0.2 rad = 11.45916°, 0.45916 × 60 = 27.5494' and 0.5494 × 60 =
      // 32.96"; passing false prints decimal minutes instead of seconds.
      Assert.Equal("E 11° 27' 32.9612\"", Helper.Longitude2Text(0.2));
      Assert.Equal("E 11° 27.5494'", Helper.Longitude2Text(0.2, false));
      Assert.Equal("S 11° 27' 32.9612\"", Helper.Latitude2Text(-0.2));
      // A latitude of exactly 0 is marked S.
      Assert.Equal("S 0° 0.0000'", Helper.Latitude2Text(0.0, false));
      Assert.Equal("N 60° 0' 0.0000\"", Helper.Latitude2Text(Math.PI / 3));
      var languages = new LanguageManager();
      languages.Add("no", null, "PositionE", "Ø");
      languages.Add("no", null, "PositionN", "N");
      languages.Language = "no";
      // The hemisphere letters come from the PositionE and PositionN texts in the current
      // language.
      Assert.Equal("Ø 11° 27.5494'", Helper.Longitude2Text(0.2, languages, false));
      Assert.Equal("N 11° 27' 32.9612\"", Helper.Latitude2Text(0.2, languages, true));
      Assert.Equal(Math.PI, Helper.ToRadians(180.0), 12);
      Assert.Equal(90f, Helper.ToDegrees((float)(Math.PI / 2)), 4);
      // Clamp limits a value to the given bounds, for both int and double.
      Assert.Equal(3, Helper.Clamp(5, 0, 3));
      Assert.Equal(0, Helper.Clamp(-1, 0, 3));
      Assert.Equal(2.5, Helper.Clamp(2.5, 0.0, 3.0));
    }
  }
}
