// Stand-in declarations for the larger system's parameter interfaces (interop assemblies that are not available
// here). Only the members the library calls or implements, and the ones the parameter-server stand-in calls on
// provider parameters, are declared.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lornevia.CommonAndInterfaces.Interop.Parameter
{
  public interface IParameterProvider
  {
    object GetParameter(string name);
    void SetParameter(string name, object value);
  }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
  /// <summary>Error codes of the parameter service; 0 is success, failures are negative.</summary>
  public enum ParameterServiceError
  {
    NO_ERROR = 0,
    ERROR = -1,
    INCORRECT_TYPE = -8,
    VALUE_OUT_OF_RANGE = -9,
    VALIDATION_FAILED = -10,
    ATTRIBUTE_NOT_FOUND = -11,
    PARAMETER_LOCKED = -12,
    INDEX_OUT_OF_RANGE = -13,
  }

  public interface IParameter
  {
    void GetFirstAttribute(out string attribName);
    void GetAttribute(string attribName, out object attrib);
    void GetNextAttribute(out string attribName);
  }

  public interface IParameterDN
  {
    void GetFirstAttribute_r(out string attributeName, out int result, out string additionalInfo);
    void GetAttribute_r(string attributeName, out object attributeValue, out int result, out string additionalInfo);
    void GetNextAttribute_r(out string attributeName, out int result, out string additionalInfo);
    void Subscribe_r(int cookie, object notificationCallback, out int result, out string additionalInfo);
    void CloseSubscription_r(int cookie, object notificationCallback, out int result, out string additionalInfo);
    void SetValue_r(object parameterValue, ulong time, out int result, out string additionalInfo);
    void GetValue_r(out object parameterValue, out ulong time, out int result, out string additionalInfo);
  }

  public interface IParameter2 : IParameterDN, IParameter
  {
  }

  public interface IParameterSubscriber2
  {
    void NotifyValueChanged(int cookie, object value, ulong time, object param);
    void NotifyAttributeChanged(int cookie, string attributeName, object attributeValue, object param);
  }

  public interface IParameterServerDN
  {
    void Subscribe_r(string path, object subscriber, ref int cookie, ref int hResult);
    void CloseSubscriptionNC_r(string path, int cookie, ref int hResult);
    void SetParameterNC_r(string path, object value, ref int hResult);
    void SetParameterByTimeNC_r(string path, object value, ulong time, ref int hResult);
    void GetParameter_r(string path, object subscriber, ref int cookie, ref int hResult);
  }

  public interface IParameterPublisher3
  {
    void SubscribeEx1(string path, IParameterSubscriber2 subscriber, ref int cookie, ref object additionalInfo);
    void CloseSubscriptionEx(string path, int cookie);
  }

  public interface IAsyncOperationCompletionSink { }
  public interface IParameterProxy { }
  public interface IBoolParameterProxy { }
  public interface IIntParameterProxy { }
  public interface ILongLongParameterProxy { }
  public interface IFloatParameterProxy { }
  public interface IDoubleParameterProxy { }
  public interface IStringParameterProxy { }
  public interface IObjectParameterProxy { }
  public interface IIntArrayParameterProxy { }
  public interface IFloatArrayParameterProxy { }
  public interface IDoubleArrayParameterProxy { }
}

namespace ParameterInterfaces2
{
}

namespace Lornevia.Utility
{
}
