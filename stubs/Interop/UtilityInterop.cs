// Stand-in declarations for the larger system's COM interfaces that the library names as "Interop.X.Y" from inside
// namespace Lornevia.CommonAndInterfaces.Utility; that prefix binds to Lornevia.CommonAndInterfaces.Utility.Interop,
// so they are declared there. Only the members the library calls or implements explicitly are declared.
using System;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Interop.ComponentManagement
{
  public interface IComponentIntegrator
  {
    void QueryGlobalService(ref Guid serviceType, ref object service);
  }
}

namespace Lornevia.CommonAndInterfaces.Utility.Interop.Object
{
  public interface IObjectServiceProvider
  {
    void QueryService(ref Guid serviceType, ref object service);
  }
}

namespace Lornevia.CommonAndInterfaces.Utility.Interop.GlobalDisplay
{
  [Guid("6C1E4B92-3D5A-4F7B-8C20-9E4A1B7D3C03")]
  public interface IGlobalDisplayCtrl
  {
    void GetUnitPtr(string unitType, out object unit);
  }
}

namespace Lornevia.CommonAndInterfaces.Utility.Interop.EngineeringUnit
{
  public interface IEngUnit
  {
    void GetUnitType(out string pbstrUnitType);
    string DisplayUnitText();
    double InternalValue(double dDispValue);
    double DisplayValue(double dIntValue);
    string DisplayValuewoText(double dIntValue);
    string DisplayValuewText(double dIntValue);
    void ScanString(string bstrInput, out double pdValue, out int pbDefault);
    void SetUnit(short nNewUnit);
    void EnumUnits(out object ppunkUnits);
    void NiceValues(double dLowLimit, double dHighLimit, short nDesiredSplit, out short pnActualSplit, ref double[] psaValues);
    void GetCurrentMenuText(out string pbstrMenuText);
    void GetUnit(out short pnCurrentUnit);
    void SelectUnit(string bstrNewUnit);
  }

  public interface IPositionUnit
  {
    void InternalValue(double dDispXValue, double dDispYValue, out double pdIntXValue, out double pdIntYValue);
    void DisplayValue(double dIntXValue, double dIntYValue, out double pdDispXValue, out double pdDispYValue);
    void DisplayValuewText(double dIntXValue, double dIntYValue, out string pbstrDispXValue, out string pbstrDispYValue, out string pbstrDispXText, out string pbstrDispYText);
  }
}

namespace Lornevia.CommonAndInterfaces.Utility.Interop.Parameter
{
  public interface IParameterSubscriber
  {
    void Update(string bstrParameterName, object vPar);
  }

  public interface IParameterPublisher
  {
    void Subscribe(string name, object subscriber);
    void CloseSubscription(string name, object subscriber);
  }
}

namespace Lornevia.CommonAndInterfaces.Utility.Interop.StructuredParameterStorage
{
  public interface IXmlStorageControl : CommonAndInterfaces.Interop.StructuredParameterStorage.IXmlStorageControl { }

  public interface IStructuredParameterStorageXML : CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorageXML { }

  public interface IXmlStructuredStorage : IStructuredParameterStorageXML { }
  public interface IXmlStructuredStorage2 { }
  public interface IXmlStructuredStorage3 { }
  public interface IXmlStructuredStorage4 { }
}
