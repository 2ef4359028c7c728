// Stand-in for the host program's global display control (IGlobalDisplayCtrl) and its engineering-unit COM objects:
// an engineering unit per unit type with its units and factors (IEngUnit, telling IParameterPublisher subscribers
// when the unit changes), and the "Position" unit (IPositionUnit) with degree texts and hemisphere letters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornevia.CommonAndInterfaces.Utility.Interop.EngineeringUnit;
using Lornevia.CommonAndInterfaces.Utility.Interop.GlobalDisplay;
using Lornevia.CommonAndInterfaces.Utility.Interop.Parameter;

namespace Lornevia.Host.Stubs
{
  public class DisplayControl : IGlobalDisplayCtrl
  {
    private readonly Dictionary<string, object> units = new Dictionary<string, object> { { "Position", new PositionUnit() } };

    public void Add(EngUnit unit)
    {
      string unitType;
      unit.GetUnitType(out unitType);
      units[unitType] = unit;
    }

    /// <summary>The unit object for a unit type, or null for an unknown one.</summary>
    public void GetUnitPtr(string unitType, out object unit)
    {
      units.TryGetValue(unitType, out unit);
    }
  }

  /// <summary>A unit of an engineering unit: its text and the factor from the internal value to the display value.</summary>
  public class UnitDefinition
  {
    public UnitDefinition(string text, double factor)
    {
      Text = text;
      Factor = factor;
    }

    public string Text { get; private set; }
    public double Factor { get; private set; }
  }

  public class EngUnit : IEngUnit, IParameterPublisher
  {
    private readonly string unitType;
    private readonly UnitDefinition[] units;
    private readonly List<object> subscribers = new List<object>();
    private short current;

    public EngUnit(string unitType, params UnitDefinition[] units)
    {
      this.unitType = unitType;
      this.units = units;
    }

    private UnitDefinition Current { get { return units[current]; } }

    public void GetUnitType(out string pbstrUnitType) { pbstrUnitType = unitType; }
    public string DisplayUnitText() { return Current.Text; }
    public double InternalValue(double dDispValue) { return dDispValue / Current.Factor; }
    public double DisplayValue(double dIntValue) { return dIntValue * Current.Factor; }
    public string DisplayValuewoText(double dIntValue) { return DisplayValue(dIntValue).ToString("0.##", CultureInfo.InvariantCulture); }
    public string DisplayValuewText(double dIntValue) { return DisplayValuewoText(dIntValue) + " " + Current.Text; }
    public void GetCurrentMenuText(out string pbstrMenuText) { pbstrMenuText = Current.Text; }
    public void GetUnit(out short pnCurrentUnit) { pnCurrentUnit = current; }
    public void EnumUnits(out object ppunkUnits) { ppunkUnits = units.Select(u => u.Text).ToArray(); }

    /// <summary>Reads a display value, with or without the unit text; pbDefault is 1 when the input is empty.</summary>
    public void ScanString(string bstrInput, out double pdValue, out int pbDefault)
    {
      string text = (bstrInput ?? string.Empty).Trim();
      pbDefault = text.Length == 0 ? 1 : 0;
      if (text.EndsWith(Current.Text))
        text = text.Substring(0, text.Length - Current.Text.Length);
      pdValue = pbDefault == 1 ? 0.0 : InternalValue(double.Parse(text, CultureInfo.InvariantCulture));
    }

    public void SetUnit(short nNewUnit)
    {
      if (nNewUnit < 0 || nNewUnit >= units.Length)
        throw new ArgumentOutOfRangeException("nNewUnit");
      current = nNewUnit;
      foreach (IParameterSubscriber subscriber in subscribers.ToArray())
        subscriber.Update(unitType, (int)current);
    }

    public void SelectUnit(string bstrNewUnit)
    {
      SetUnit((short)Array.FindIndex(units, u => u.Text == bstrNewUnit));
    }

    /// <summary>
    /// Splits low..high (internal values) into at most nDesiredSplit steps of 1, 2 or 5 times a power of ten in display
    /// units; psaValues holds, for each of the pnActualSplit + 1 marks, its display value and its internal value.
    /// </summary>
    public void NiceValues(double dLowLimit, double dHighLimit, short nDesiredSplit, out short pnActualSplit, ref double[] psaValues)
    {
      double low = DisplayValue(dLowLimit), high = DisplayValue(dHighLimit);
      double magnitude = Math.Pow(10, Math.Floor(Math.Log10((high - low) / nDesiredSplit)));
      double step = new[] { 1.0, 2.0, 5.0, 10.0 }.Select(m => m * magnitude).First(s => Math.Floor(low / s) * s + s * nDesiredSplit >= high);
      double start = Math.Floor(low / step) * step;
      pnActualSplit = (short)Math.Ceiling((high - start) / step - 1e-9);
      for (int i = 0; i <= pnActualSplit; i++)
      {
        psaValues[2 * i] = start + i * step;
        psaValues[2 * i + 1] = InternalValue(start + i * step);
      }
    }

    public void Subscribe(string name, object subscriber) { subscribers.Add(subscriber); }
    public void CloseSubscription(string name, object subscriber) { subscribers.Remove(subscriber); }
  }

  /// <summary>The "Position" unit: x is the longitude and y the latitude, in degrees.</summary>
  public class PositionUnit : IPositionUnit
  {
    void IPositionUnit.InternalValue(double dDispXValue, double dDispYValue, out double pdIntXValue, out double pdIntYValue)
    {
      pdIntXValue = dDispXValue;
      pdIntYValue = dDispYValue;
    }

    void IPositionUnit.DisplayValue(double dIntXValue, double dIntYValue, out double pdDispXValue, out double pdDispYValue)
    {
      pdDispXValue = dIntXValue;
      pdDispYValue = dIntYValue;
    }

    /// <summary>Degrees and decimal minutes, e.g. "59°30.000'", with the hemisphere letter as the text.</summary>
    public void DisplayValuewText(double dIntXValue, double dIntYValue, out string pbstrDispXValue, out string pbstrDispYValue, out string pbstrDispXText, out string pbstrDispYText)
    {
      pbstrDispXValue = Degrees(dIntXValue, "000");
      pbstrDispYValue = Degrees(dIntYValue, "00");
      pbstrDispXText = dIntXValue < 0 ? "W" : "E";
      pbstrDispYText = dIntYValue < 0 ? "S" : "N";
    }

    private static string Degrees(double value, string degreeFormat)
    {
      double abs = Math.Abs(value);
      return ((int)abs).ToString(degreeFormat, CultureInfo.InvariantCulture) + "°" + ((abs - (int)abs) * 60).ToString("00.000", CultureInfo.InvariantCulture) + "'";
    }
  }
}
