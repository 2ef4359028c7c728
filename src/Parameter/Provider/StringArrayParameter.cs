namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using Lornevia.CommonAndInterfaces.Utility.Logging;
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;

  /// <summary>
  /// The multi value parameter implements all the basic operations on a multi value parameter
  /// It is possible via methods and properties to get and modify the parameter value
  /// You can also subscribe to event that is thrown when the value changes
  /// </summary>
  public class StringArrayParameter : ParameterBase, IEnumerable
  {
    /// <summary>
    /// Member holding the value
    /// </summary>
    private string[] parameterValue;

    /// <summary>
    /// Event that is thrown when the value changes
    /// </summary>
    public event ParameterValueChangedEventHandler<StringArrayParameter, string[]> ParameterValueChanged;

    /// <summary>
    /// Default constructor
    ///</summary>
    public StringArrayParameter()
    {
      parameterValue = null;
      // The value is a COM SAFEARRAY of BSTR, so the type combines the element flag with the array
      // flag.
      parameterType = VarEnum.VT_BSTR | VarEnum.VT_ARRAY;

      // ElementCount starts at 0 to match the null value and is kept equal to the array length on
      // every reallocation.
      AddAttribute("ElementCount", 0);
    }

    /// <summary>
    /// Initialize is used to set the initial value of a parameter
    /// </summary>
    /// <param name="name">Name of the parameter</param>
    /// <param name="description">Description of the parameter</param>
    /// <param name="initialValue">The initial values</param>
    /// <returns>The parameter itself</returns>
    public ParameterBase Initialize(string name, string description, string[] initialValue)
    {
      doInit(name, description);
      Set(initialValue);

      return this;
    }

    /// <summary>
    /// NotifyChanged is used to notify subscribers of the parameter value has changed
    /// </summary>
    public void NotifyChanged()
    {
      NotifyValueChanged(parameterValue);
    }

    /// <summary>
    /// Set is used to set the value of a parameter if a subscriber of a parameter value changes need to be notified use NotifyChanged to 
    /// do that.
    /// </summary>
    /// <param name="val">The new value</param>
    /// <returns>The current value of the parameter</returns>
    public string[] Set(string[] val)
    {
      return handleValueUpdate(val, false);
    }

    /// <summary>
    /// Set is used to set the parameter value, this will cause notification is the parameter value changes
    /// </summary>
    /// <param name="val">The new value</param>
    /// <returns>The current parameter value</returns>
    public string[] Set(Object val)
    {
      // Exact type match only, so a subclass of StringArrayParameter falls through to the log
      // branch; a null val throws here.
      if (val.GetType() == typeof(string[]))
      {
        Set(((string[])val));
      }
      else if (val.GetType() == typeof(StringArrayParameter))
      {
        // Copies the other parameter's current array into this one, so the two never share
        // storage.
        Set(((StringArrayParameter)val).GetValue());
      }
      else
      {
        MsgLog.LogDebugMessage("Unexpected data type, " + name);
      }

      // Returns the current value even when the input was rejected and nothing changed.
      return parameterValue;
    }

    /// <summary>
    /// This will update the parameter value and send notifications even though the value doesn't actually change
    /// externally this has the same effect as the NotifyChanged method
    /// </summary>
    /// <param name="val">the new value</param>
    /// <returns>Returns the parameter value</returns>
    public string[] Update(string[] val)
    {
      return handleValueUpdate(val, true);
    }

    /// <summary>
    /// This will update the parameter value and time stamp, and send notifications even though the value doesn't actually change
    /// externally.
    /// </summary>
    /// <param name="val">the new value</param>
    /// <param name="time">the new time</param>
    public void TimedUpdate(string[] val, ulong time)
    {
      // The time stamp is stored before Update so subscribers notified inside Update see the new
      // time.
      this.timeStamp = time;
      Update(val);
    }

    public override object GetValue()
    {
      return parameterValue;
    }

    protected override void NotifyEventSubscribers()
    {
      if (ParameterValueChanged != null)
      {
        ParameterValueChanged(this, new ParameterValueChangedEventArgs<string[]>(parameterValue, name));
      }
    }

    protected override void CopyTo(out object val)
    {
      val = parameterValue;
    }

    protected override void CopyFrom(object val, out int result, out string additionalInfo)
    {
      result = 0;
      additionalInfo = "";

      // A string is taken as a comma separated list, so "a,b,c" becomes three elements; Split
      // never returns an empty array, so the length check always passes.
      if (val.GetType() == typeof(string[]))
      {
        Set((string[])val);
      }
      else if (val.GetType() == typeof(string))
      {
        //do the StringList format
        var newList = (string)val;

        var resultArray = newList.Split(',');
        if (resultArray.Length > 0)
        {
          Set(resultArray);
        }
      }
      else
      {
        // A result of -8 with the info text reports the rejected type to the caller instead of
        // throwing.
        result = -8;
        additionalInfo = "Unexpected data type";
      }

    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (this.GetType() != obj.GetType())
        return false;

      var compObj = (StringArrayParameter)obj;

      // Compares the elements; two unset values are equal.
      if (StructuralComparisons.StructuralEqualityComparer.Equals(this.parameterValue, compObj.parameterValue) == false)
        return false;

      if (String.Equals(this.name, compObj.name) == false)
        return false;

      // Return true if the fields match.
      if (this.parameterType.Equals(compObj.parameterType) == false)
        return false;

      return true;
    }

    /// <summary>
    /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> 
    /// is suitable for use in hashing algorithms and data structures like a hash table.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      return StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.parameterValue);
    }

    /// <summary>
    /// Returns a string that represents the current <see cref="T:System.Object"/>.
    /// </summary>
    /// <returns>
    /// A string that represents the current <see cref="T:System.Object"/>.
    /// </returns>
    public override string ToString()
    {
      return this.parameterValue == null ? "" : String.Join(",", this.parameterValue);
    }


    //**************************************
    //* Begin new array paramater features *
    //**************************************
    public IEnumerator GetEnumerator()
    {

      // Enumerates nothing while unset.
      if (parameterValue != null)
        return parameterValue.GetEnumerator();
      else
        return new string[0].GetEnumerator();
    }

    //Propery to set/get array element
    public string this[int index]
    {
      get
      {
        // Reads on an unset or out of range index return an empty string instead of throwing.
        if (parameterValue == null)
        {
          MsgLog.LogDebugMessage("parameterValue == null, " + name);
          return "";
        }

        if (parameterValue.GetLowerBound(0) <= index &&
             parameterValue.GetUpperBound(0) >= index)
          return parameterValue[index];

        return "";
      }
      set
      {
        if (parameterValue == null)
        {
          MsgLog.LogDebugMessage("parameterValue == null, " + name);
          return;
        }

        // Out of range writes are dropped silently; writes change the array in place and send no
        // notification.
        if (parameterValue.GetLowerBound(0) <= index &&
             parameterValue.GetUpperBound(0) >= index)
          parameterValue[index] = value;
      }
    }

    //Propery to get the length of the array
    public int Length
    {
      get
      {
        if (parameterValue != null)
          return parameterValue.Length;

        return 0;
      }
    }


    //Method to re-size the array
    public void Resize(int length)
    {
      // A resize to the same length keeps the contents; any other length discards them and fills
      // with empty strings, e.g. Resize(3) gives three "" entries.
      if (parameterValue == null || length != parameterValue.Length)
      {
        parameterValue = new string[length];

        for (int i = 0; i < length; ++i)
          parameterValue[i] = "";

        UpdateAttribute("ElementCount", parameterValue.Length);
        NotifyValueChanged(parameterValue);
      }
    }

    /// <summary>
    /// A length change always reallocates and notifies; a same length value notifies only when
    /// forced or when an element differs. A null val throws.
    /// </summary>
    private string[] handleValueUpdate(string[] val, bool bForceUpdateNotification)
    {
      if (IsLengthDifferent(val.Length))
      {
        // A fresh array is allocated and the input copied, so later changes to the caller's array
        // do not reach the parameter.
        parameterValue = new string[val.Length];
        val.CopyTo(parameterValue, 0);
        UpdateAttribute("ElementCount", parameterValue.Length);
        NotifyValueChanged(parameterValue);
      }
      else if (bForceUpdateNotification || IsValueDifferent(val))
      {
        // Same length, so the existing array is overwritten in place and keeps its identity.
        val.CopyTo(parameterValue, 0);
        NotifyValueChanged(parameterValue);
      }
      return parameterValue;
    }

    private bool IsValueDifferent(string[] val)
    {
      // Assumes val and parameterValue have the same length, which handleValueUpdate checks first.
      for (int i = 0; i < val.Length; ++i)
      {
        if (val[i] != parameterValue[i])
          return true;
      }

      return false;
    }

    private bool IsLengthDifferent(int nLength)
    {
      if (parameterValue == null)
        return true;

      if (parameterValue.Length != nLength)
        return true;

      return false;
    }
  }
}
