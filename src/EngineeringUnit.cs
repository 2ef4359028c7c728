using System;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using IServiceProvider = System.IServiceProvider;

namespace Lornevia.CommonAndInterfaces.Utility
{
  /// <summary>
  /// Wrapper class for all operations and support for the engineering unit library in SolidX.
  /// </summary>
  public class EngineeringUnit : IEngineeringUnit, IEngineeringUnitDisplayValue, ISubscriptionServer, Interop.Parameter.IParameterSubscriber
  {
    #region Format
    private const string DefaultFormat = "F0";
    private string _format = DefaultFormat;
    /// <summary>
    /// The format is the number format where: 
    /// F0 means decimals
    /// N3 means 000-format
    /// N means 123456-format, i.e. seperator ("123 456" or "123.456" depending on locale, presently always default format).
    /// Default format is <see cref="DefaultFormat"/>.
    /// Format cannot be used along with latitude or longitude.
    /// </summary>
    public string Format
    {
      get { return _format; }
      set { _format = value; }
    }
    #endregion
    
    #region Members
    private string _unitType = "";
    private readonly Interop.GlobalDisplay.IGlobalDisplayCtrl _displayControl;
    private BaseEngUnit _unit;
    private BasePosUnit _unitLatitude;
    private BasePosUnit _unitLongitude;
    private readonly ILanguageManager _languageManager;
    private double _lastLatitudeInternal;
    private double _lastLongitudeInternal;
    #endregion
    #region Constructor(s)
    /// <summary>
    /// Refer to the unit, i.e. the PulseLenght.
    /// For unit types, see the EngUnitDefLib interface.
    /// </summary>
    /// <param name="unitType">The type desired, see the Unit types display group.</param>
    /// <param name="locator">A <see cref="IServiceLocator"/> which can locate the display service and the language manager.</param>
    public EngineeringUnit(string unitType, IServiceLocator locator)
    {
      _displayControl = locator.LocateService(typeof(Interop.GlobalDisplay.IGlobalDisplayCtrl)) as Interop.GlobalDisplay.IGlobalDisplayCtrl;
      _languageManager = locator.LocateService(typeof(ILanguageManager)) as ILanguageManager;
      InitEngineeringUnit(unitType);
    }

    /// <summary>
    /// Sets up the engineering unit wrapper.
    /// </summary>
    /// <param name="unitType">The engineering unit that is to be wrapped.</param>
    private void InitEngineeringUnit(string unitType)
    {
      // IsRange always starts false and is only set by the caller afterwards.
      IsRange = false;
      try
      {
        _unitType = unitType;
        object unitAny;
        switch (unitType)
        {
          // Latitude and longitude share the "Position" unit, and each keeps its own wrapper. Any
          // other name is looked up as given.
          case "Latitude":
            _displayControl.GetUnitPtr("Position", out unitAny);
            _unitLatitude = new BasePosUnit(unitAny as Interop.EngineeringUnit.IPositionUnit, _languageManager);
            break;
          case "Longitude":
            _displayControl.GetUnitPtr("Position", out unitAny);
            _unitLongitude = new BasePosUnit(unitAny as Interop.EngineeringUnit.IPositionUnit, _languageManager);
            break;
          default:
            _displayControl.GetUnitPtr(unitType, out unitAny);
            _unit = new BaseEngUnit(unitAny as Interop.EngineeringUnit.IEngUnit, _languageManager);
            break;
        }
      }
      catch (Exception fault)
      {
        // After any failure, including a missing display service, the unit fields stay null. Every
        // conversion then returns 0.0 or an empty string.
        MsgLog.LogExMessage("EngineeringUnit: Could not init unit type: " + unitType, fault, MessageType.Error, true);
      }
    }

    /// <summary>
    /// Constructor used when a service provider is available. <see cref="IEngineeringUnit.SetServiceProvider(IServiceProvider)"/>.
    /// </summary>
    /// <param name="unitType">The engineering unit that is to be wrapped.</param>
    /// <param name="serviceProvider">A service provider that can create OLE-interfaces.</param>
    public EngineeringUnit(string unitType, IServiceProvider serviceProvider)
    {
      _displayControl = serviceProvider.GetService(typeof(Interop.GlobalDisplay.IGlobalDisplayCtrl)) as Interop.GlobalDisplay.IGlobalDisplayCtrl;
      _languageManager = serviceProvider.GetService(typeof(ILanguageManager)) as ILanguageManager;
      InitEngineeringUnit(unitType);
    }

    /// <summary>
    /// Constructor used when a service provider is available, with specified numeric format. 
    /// <seealso cref="IEngineeringUnit.SetServiceProvider(IServiceProvider)"/>
    /// </summary>
    /// <param name="unitType">The engineering unit that is to be wrapped.</param>
    /// <param name="locator">A <see cref="IServiceLocator"/> which can locate the display service and the language manager.</param>
    /// <param name="format">Numeric format.</param>
    public EngineeringUnit(string unitType, IServiceLocator locator, string format)
      : this(unitType, locator)
    {
      // Format is set after the chained constructor has built the unit. A null format is allowed,
      // because formatting falls back to the default.
      Format = format;
    }

    /// <summary>
    /// Constructor used when a service provider is available, with specified numeric format. <see cref="IEngineeringUnit.SetServiceProvider(IServiceProvider)"/>.
    /// </summary>
    /// <param name="unitType">The engineering unit that is to be wrapped.</param>
    /// <param name="serviceProvider">A service provider that can create OLE-interfaces.</param>
    /// <param name="format">Numeric format.</param>
    public EngineeringUnit(string unitType, IServiceProvider serviceProvider, string format)
      : this(unitType, serviceProvider)
    {
      Format = format;
    }
    #endregion

    #region IEngineeringUnit Members

    #region Unit
    /// <summary>
    /// Gets the presently selected unit.
    /// </summary>
    public string Unit
    {
      get
      {
        if (_unit != null)
        {
          return _unit.DisplayUnitText();
        }
        string x, y, xu, yu;
        if (_unitLatitude != null)
        {
          // The unit text comes from the last values passed through DisplayValueString, both 0.0
          // before any call. Latitude takes the Y text and longitude the X text.
          _unitLatitude.DisplayValuewText(_lastLongitudeInternal, _lastLatitudeInternal, out x, out y, out xu, out yu);
          return yu;
        }
        if (_unitLongitude != null)
        {
          _unitLongitude.DisplayValuewText(_lastLongitudeInternal, _lastLatitudeInternal, out x, out y, out xu, out yu);
          return xu;
        }
        // Reached only when initialization failed.
        return "";
      }
    }

    /// <summary>
    /// Returns the localized text of the internal unit based on number or text.
    /// </summary>
    /// <param name="internalValue">The enum number, or the id (the text), of the internal enum.</param>
    /// <returns>The display unit if the language manager has been obtained, otherwise returns the passed in value.</returns>
    public string DisplayUnit(string internalValue)
    {
      if (_languageManager != null)
      {
        // The text is looked up in the group named by the unit type given to the constructor.
        return _languageManager.GetString(_unitType, internalValue);
      }
      return internalValue;
    }
    #endregion

    #region UnitType
    /// <summary>
    /// Gets the presently selected unit type, the same as passed to the construtor.
    /// </summary>
    public string UnitType {get {  
      // The type is read back from the wrapped unit, so latitude and longitude wrappers return an
      // empty string here.
      string unitType = "";
      if (_unit != null)
        _unit.GetUnitType(out unitType);
      return unitType;
    }}
    #endregion

    #region IsRange
    /// <summary>
    /// Should be used to set zero values to actually be a 'range' where relevant.
    /// Example: StartTvg2
    /// </summary>
    public bool IsRange { get; set; }
    #endregion

    #region SetUnit
    /// <summary>
    /// Changes the selected unit.
    /// If subscribed to events from this object, a event should be raised as well. <seealso cref="IEngineeringUnit.SetUnit"/>
    /// </summary>
    /// <param name="unitId">The unitId, the same as queried from GetAllUnitConversions.</param>
    public void SetUnit(short unitId)
    {
      if (_unit != null)
      {
        _unit.SetUnit(unitId);
        // Clients are told directly, as well as through any publisher callback. A latitude or
        // longitude wrapper ignores SetUnit and raises no event.
        if (DataChanged != null)
          DataChanged(this, new EventSubscriptionArgs("UnitChange", null));
      }
    }
    #endregion

    #region InternalValue/DisplayValue
    /// <summary>
    /// The internal value for the given display value.
    /// </summary>
    /// <param name="displayValue">The display value.</param>
    /// <returns>The internal value.</returns>
    public double InternalValue(double displayValue)
    {
      if (_unit != null)
      {
        return _unit.InternalValue(displayValue);
      }
      // Returns 0.0 for latitude and longitude wrappers, and when initialization failed.
      return 0.0;
    }

    /// <summary>
    /// The display value for the given internal value.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <returns>The display value.</returns>
    public double DisplayValue(double internalValue)
    {
      if (_unit != null)
      {
        if (IsRange)
          return _unit.DisplayValue(internalValue) - _unit.DisplayValue(0.0);
        return _unit.DisplayValue(internalValue);
      }
      // Returns 0.0 for latitude and longitude wrappers, and when initialization failed.
      return 0.0;
    }
    #endregion

    #region DisplayValueWithUnit
    /// <summary>
    /// The display value for the given internal value including text.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <returns>The display value as a double, including formatting and text.</returns>
    public string DisplayValueWithUnit(double internalValue)
    {
      return DisplayValueString(internalValue, true);
    }
    #endregion

    #region string DisplayValueString
    /// <summary>
    /// Creates a display value.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <param name="useUnit">whether or not to include units.</param>
    /// <returns>a display string</returns>
    private string DisplayValueString(double internalValue, bool useUnit)
    {
      string x;

      string xx, yy, xu, yu;
      string latLongText="";
      if (_unit != null)
      {
        string effFormat = Format ?? DefaultFormat;
        // Invariant culture keeps the decimal separator as '.' whatever the locale. A null Format
        // falls back to "F0". The IsRange rule here matches DisplayValue.
        x = (IsRange ? _unit.DisplayValue(internalValue) - _unit.DisplayValue(0.0) : _unit.DisplayValue(internalValue)).ToString(effFormat, System.Globalization.NumberFormatInfo.InvariantInfo);
        latLongText = x;

        if (useUnit)
        { 
          string unit = _unit.DisplayUnitText();
          // The unit text is localized under the unit type group. Without a language manager the
          // raw unit text is shown.
          if (_languageManager != null)
                   unit = _languageManager.GetString(_unitType, unit);

          latLongText = x+ " " + unit;
        }
      }
      else if(_unitLatitude!=null)
      {
        // The latitude is stored so the Unit property can later ask for unit text with the same
        // value. It stays 0.0 until the first call.
        _lastLatitudeInternal = internalValue;
        // Latitude is the Y coordinate, so X is passed as 0.0 and only the Y outputs are used.
        _unitLatitude.DisplayValuewText(0.0, internalValue, out xx, out yy, out xu, out yu);
        latLongText = useUnit ? (yy + yu) : yy;
      }
      else if (_unitLongitude != null)
      {
        _lastLongitudeInternal = internalValue;
        // Longitude is the X coordinate, so Y is passed as 0.0 and only the X outputs are used.
        _unitLongitude.DisplayValuewText(internalValue, 0.0, out xx, out yy, out xu, out yu);
        latLongText = useUnit ? (xx + xu) : xx;
      }
      return latLongText;
    }

    /// <summary>
    /// The display value for the given internal value including text.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <returns>The display value as a double, including formatting and text.</returns>
    /// <remarks>This version takes an object as a parameter instead of a double. It will try to
    /// extract the double value from the object.</remarks>
    public string DisplayValueWithUnit(object internalValue)
    {
      return DisplayValueWithUnit(Convert.ToDouble(internalValue));
    }
    #endregion

    #region string DisplayValueWithoutUnit
    /// <summary>
    /// The display value for the given internal value excluding text.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <returns>The display value as a double, including formatting but excluding text.</returns>
    public string DisplayValueWithoutUnit(double internalValue)
    {
      return DisplayValueString(internalValue, false);
    }

    /// <summary>
    /// The display value for the given internal value excluding text.
    /// </summary>
    /// <param name="internalValue">The internal value.</param>
    /// <returns>The display value as a double, including formatting but excluding text.</returns>
    /// <remarks>This version takes an object as a parameter instead of a double. It will try to
    /// extract the double value from the object.</remarks>
    public string DisplayValueWithoutUnit(object internalValue)
    {
      return DisplayValueWithoutUnit(Convert.ToDouble(internalValue));
    }
    #endregion

    #region NiceValues
    /// <summary>
    /// A optimal rounder for creating nice range steps in a vertical axis.
    /// </summary>
    /// <param name="dLowLimit">Lower Limit for range.</param>
    /// <param name="dHighLimit">Upper Limit for range.</param>
    /// <param name="nDesiredSplit">Preferred number of splits.</param>
    /// <param name="psaValues">The values between and including the low and high values. Array length is twice the number of "rows".</param>
    /// <returns>The actual number of splits.</returns>
    public short NiceValues(double dLowLimit, double dHighLimit, short nDesiredSplit, out double[] psaValues)
    {
      psaValues = null;
      short unit = 0;
      if (_unit != null)
      {
        // Latitude and longitude wrappers return 0 splits and a null array.
        _unit.NiceValues(dLowLimit, dHighLimit, nDesiredSplit, out unit, ref psaValues);
      }
      return unit;
    }

    #endregion
    #endregion
    #region Implementation of IParameterSubscriber
    public void Update(string bstrParameterName, object vPar)
    {
      // Every parameter update is reported as "UnitChange", whatever the parameter name or value.
      if (DataChanged != null)
        DataChanged(this, new EventSubscriptionArgs("UnitChange",null));
    }
    #endregion
    #region Event and subscription
    event SubscriptionDataChanged DataChanged;
    private bool _ppSubscribed;

    public void Subscribe(SubscriptionDataChanged subscriptionClient)
    {
      DataChanged += subscriptionClient;
      // The COM publisher is subscribed only once, when the first client arrives, and only for a
      // plain unit that exposes IParameterPublisher. A null client leaves DataChanged null, so no
      // publisher subscription is made.
      if (DataChanged != null && !_ppSubscribed && _unit!=null)
      {
        var publisher = _unit.UnitCom as Interop.Parameter.IParameterPublisher;
        if (publisher != null)
        {
          publisher.Subscribe(_unitType, this);
          _ppSubscribed = true;
        }
      }
    }

    public void CloseSubscription(SubscriptionDataChanged subscriptionClient)
    {
      DataChanged -= subscriptionClient;
      // The publisher subscription is dropped only when the last client has been removed. This
      // keeps one publisher subscription for any number of local clients.
      if (DataChanged == null && _ppSubscribed && _unit != null)
      {
        var publisher = _unit.UnitCom as Interop.Parameter.IParameterPublisher;
        if (publisher != null)
        {
          publisher.CloseSubscription(_unitType, this);
          _ppSubscribed = false;
        }
      }
    }
    #endregion

    #region Utility classes
    /// <summary>
    /// Utility class for EngUnit
    /// </summary>
    private class BaseEngUnit : Interop.EngineeringUnit.IEngUnit
    {
      private readonly Interop.EngineeringUnit.IEngUnit _unit;
      internal Interop.EngineeringUnit.IEngUnit UnitCom { get { return _unit; } }
      private readonly string _unitType="";

      public BaseEngUnit(Interop.EngineeringUnit.IEngUnit unit, ILanguageManager languageManager)
      {
        _unit = unit;
        // This call is not guarded, so a null object from the display control throws here.
        // InitEngineeringUnit catches and logs that, and _unit stays null.
        unit.GetUnitType(out _unitType);

      }

      #region Forwards to wrapped com-object
      public string DisplayUnitText()
      {
        // Each forward returns a neutral default ("", 0.0, 0 or null) when the wrapped object is
        // null or the call throws. Callers never see an exception from these members.
        try
        {
          if (_unit != null)
            return _unit.DisplayUnitText();
        }
        catch (Exception)
        {
        }
        return "";
      }

      public double InternalValue(double dDispValue)
      {
        try
        {
          if (_unit != null)
            return _unit.InternalValue(dDispValue);
        }
        catch (Exception)
        {
        }
        return 0.0;
      }

      public double DisplayValue(double dIntValue)
      {
        try
        {
          if (_unit != null)
            return _unit.DisplayValue(dIntValue);
        }
        catch (Exception)
        {
        }
        return 0.0;
      }

      public string DisplayValuewoText(double dIntValue)
      {
        try
        {
          if (_unit != null)
            return _unit.DisplayValuewoText(dIntValue);
        }
        catch (Exception)
        {
        }
        return "";
      }

      public void ScanString(string bstrInput, out double pdValue, out int pbDefault)
      {
        pdValue = 0.0;
        pbDefault = 0;
        try
        {
          if (_unit != null)
            _unit.ScanString(bstrInput, out pdValue, out pbDefault);
        }
        catch (Exception)
        {
        }
      }

      public void SetUnit(short nNewUnit)
      {
        try
        {
          if (_unit != null)
            _unit.SetUnit(nNewUnit);
        }
        catch (Exception)
        {
        }
      }

      public string DisplayValuewText(double dIntValue)
      {
        try
        {
          if (_unit != null)
            return _unit.DisplayValuewText(dIntValue);
        }
        catch (Exception)
        {
        }
        return "";
      }

      public void EnumUnits(out object ppunkUnits)
      {
        ppunkUnits = null;
        try
        {
          if (_unit != null)
            _unit.EnumUnits(out ppunkUnits);
        }
        catch (Exception)
        {
        }
      }

      public void NiceValues(double dLowLimit, double dHighLimit, short nDesiredSplit, out short pnActualSplit, ref double[] psaValues)
      {
        // The array is sized before the call and handed to the COM method by ref. For
        // nDesiredSplit 5 it has 2 * 5 + 2 = 12 elements. A split below -1 gives a negative size
        // and throws before the try block.
        psaValues = new double[2 * nDesiredSplit + 2];
        pnActualSplit = 0;
        try
        {
          if (_unit != null)
            _unit.NiceValues(dLowLimit, dHighLimit, nDesiredSplit, out pnActualSplit, ref psaValues);
        }
        catch (Exception)
        {
        }
      }

      public void GetCurrentMenuText(out string pbstrMenuText)
      {
        pbstrMenuText = "";
        try
        {
          if (_unit != null)
            _unit.GetCurrentMenuText(out pbstrMenuText);
        }
        catch (Exception)
        {
        }
      }

      public void GetUnit(out short pnCurrentUnit)
      {
        pnCurrentUnit = 0;
        try
        {
          if (_unit != null)
            _unit.GetUnit(out pnCurrentUnit);
        }
        catch (Exception)
        {
        }
      }

      public void GetUnitType(out string pbstrUnitType)
      {
        pbstrUnitType = "";
        try
        {
          if (_unit != null)
            _unit.GetUnitType(out pbstrUnitType);
        }
        catch (Exception)
        {
        }
      }

      public void SelectUnit(string bstrNewUnit)
      {
        try
        {
          if (_unit != null)
            _unit.SelectUnit(bstrNewUnit);
        }
        catch (Exception)
        {
        }
      }
      #endregion
    }

    /// <summary>
    /// Utility class for EngUnit PositionUnit
    /// </summary>
    private class BasePosUnit : Interop.EngineeringUnit.IPositionUnit
    {
      private readonly Interop.EngineeringUnit.IPositionUnit _unit;
      private readonly ILanguageManager _languageManager;

      public BasePosUnit(Interop.EngineeringUnit.IPositionUnit unit, ILanguageManager languageManager)
      {
        _unit = unit;
        _languageManager = languageManager;
      }

      #region Forwards to wrapped com-object
      void Interop.EngineeringUnit.IPositionUnit.InternalValue(double dDispXValue, double dDispYValue, out double pdIntXValue, out double pdIntYValue)
      {
        pdIntXValue = 0.0;
        pdIntYValue = 0.0;
      }

      void Interop.EngineeringUnit.IPositionUnit.DisplayValue(double dIntXValue, double dIntYValue, out double pdDispXValue, out double pdDispYValue)
      {
        pdDispXValue = 0.0;
        pdDispYValue = 0.0;
      }

      public void ScanString(string bstrXInput, string bstrYInput, out double pdXValue, out double pdYValue)
      {
        pdXValue = 0.0;
        pdYValue = 0.0;
      }

      public void DisplayValuewText(double dIntXValue, double dIntYValue, out string pbstrDispXValue, out string pbstrDispYValue, out string pbstrDispXText, out string pbstrDispYText)
      {
        pbstrDispXValue = null;
        pbstrDispYValue = null;
        pbstrDispXText = null;
        pbstrDispYText = null;
        if (_unit != null)
        {
          _unit.DisplayValuewText(dIntXValue, dIntYValue, out pbstrDispXValue, out pbstrDispYValue, out pbstrDispXText, out pbstrDispYText);
          if (_languageManager != null)
          {
            // Both axis texts are localized under the "Position" group, whether the wrapper is for
            // latitude or longitude.
            pbstrDispXText = _languageManager.GetString("Position", pbstrDispXText);
            pbstrDispYText = _languageManager.GetString("Position", pbstrDispYText);
          }
        }
      }

      public void NiceValues(double dLowXLimit, double dHighXLimit, short nDesiredXSplit, double dLowYLimit, double dHighYLimit, short nDesiredYSplit, out short pnActualXSplit, out double[] psaXValues, out short pnActualYSplit, out double[] psaYValues)
      {
        pnActualXSplit = 0;
        psaXValues = null;
        pnActualYSplit = 0;
        psaYValues = null;
      }
      #endregion
    }
    #endregion
  }
}
