/*
 * Holds a boolean parameter value and exposes it to the parameter framework as a 32-bit integer, 0
 * or 1. Changes made through Set, the Value property or CopyFrom pass the new integer to
 * NotifyValueChanged, while Update and TimedUpdate notify even when the value is unchanged.
 * NotifyEventSubscribers raises the typed ParameterValueChanged event with the bool value and the
 * parameter name.
 */
using System;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter;
using Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter.Base;
using Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter.Provider;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
   public class BoolParameter : ParameterBase
   {
      private bool parameterValue;
      public event ParameterValueChangedEventHandler<BoolParameter, bool> ParameterValueChanged;

      public BoolParameter()
      {
         this.parameterValue = false;
         // Declared as VT_I4 because GetValue and CopyTo hand out the value as an int, 0 or 1, not
         // as a bool.
         this.parameterType = VarEnum.VT_I4;
      }

      public ParameterBase Initialize(string name, string description, bool initialValue)
      {
         doInit(name, description);
         this.Set(initialValue);
         // These attributes describe the integer range 0 to 1, with a default of 0 (false),
         // whatever initialValue is.
         AddAttribute("Minimum", 0);
         AddAttribute("Maximum", 1);
         AddAttribute("Default", 0);
         return this;
      }

      /// <summary>
      /// Notifies only on a real change, passing 1 or 0; calling Set(true) twice notifies once.
      /// </summary>
      public bool Set(bool val) { if (val != parameterValue) { parameterValue = val; NotifyValueChanged(Convert.ToInt32(parameterValue)); } return parameterValue; }

      /// <summary>
      /// Any nonzero int counts as true: Set(5) stores true, Set(0) stores false.
      /// </summary>
      public bool Set(int val) { return Set(val == 0 ? false : true); }

      public bool Set(object val) { return parameterValue; }

      public bool Update(bool val) { this.parameterValue = val; NotifyValueChanged(Convert.ToInt32(parameterValue)); return this.parameterValue; }

      public void TimedUpdate(bool val, ulong time)
      {
         // The timestamp is written before Update runs, so it is already in place when Update
         // notifies.
         this.timeStamp = time;
         Update(val);
      }

      public bool Value
      {
         get { return parameterValue; }
         set { Set(value); }
      }
      public override object GetValue() { return Convert.ToInt32(parameterValue); }
      protected override void NotifyEventSubscribers()
      {
         // Without subscribers the event is skipped.
         if (ParameterValueChanged != null)
         {
            ParameterValueChanged(this,
                new ParameterValueChangedEventArgs<bool>(parameterValue, this.name));
         }
      }
      protected override void CopyTo(out object val)
      {
         val = Convert.ToInt32(parameterValue);
      }

      protected override void CopyFrom(object val, out int result, out string additionalInfo)
      {
         result = 0;
         additionalInfo = "";

         // val must not be null, since GetType is called on it. Exact int and bool types use their
         // Set overloads, and anything else, such as the string "true", goes through
         // Convert.ToBoolean.
         if (val.GetType() == typeof(int))
         {
            Set((int)val);
         }
         else if (val.GetType() == typeof(bool))
         {
            Set((bool)val);
         }
         else
         {
            try
            {
               Set(Convert.ToBoolean(val));
            }
            catch (InvalidCastException e)
            {
               // On failure the stored value stays unchanged and result is -8 for a bad cast, -9
               // for out of range, or -1 for any other exception, such as a FormatException from
               // "abc"; 0 means success.
               result = -8;
               additionalInfo = e.Message;
               return;
            }
            catch (ArgumentOutOfRangeException e)
            {
               result = -9;
               additionalInfo = e.Message;
               return;
            }
            catch (Exception e)
            {
               result = -1;
               additionalInfo = e.Message;
               return;
            }
         }
      }
      public static implicit operator int(BoolParameter p) { return Convert.ToInt32(p.parameterValue); }

      public static implicit operator bool(BoolParameter p) { return p.parameterValue; }

      public static bool operator ==(BoolParameter p, bool i) { return p.parameterValue == i; }

      public static bool operator !=(BoolParameter p, bool i) { return !(p == i); }

      /// <summary>
      /// Equal when the runtime type, value and name match.
      /// </summary>
      public override bool Equals(object obj)
      {
         // Check for null and compare run-time types.
         if ((obj == null) || (this.GetType() != obj.GetType())) return false;

         BoolParameter p = (BoolParameter)obj;
         if (!parameterValue.Equals(p.parameterValue)) return false;
         if (!name.Equals(p.name)) return false;
         if (!parameterType.Equals(parameterType)) return false;
         return true;
      }
      public override int GetHashCode()
      {
         // Hashes only the value, so objects that are equal share a hash.
         return parameterValue.GetHashCode();
      }
      public override string ToString()
      {
         return parameterValue.ToString();
      }

   }
}
