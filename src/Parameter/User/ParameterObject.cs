using System;
using System.Collections;
using System.Windows;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.EngineeringUnit;
using Lornevia.CommonAndInterfaces.Utility.Interop;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    /// <summary>
    /// Represents an attribute to a parameter in the MMI query/set system.
    /// </summary>
    public class ParameterAttribute
    {
        private string attributeName;
        private object attributeValue;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="val"></param>
        internal ParameterAttribute(string name, object val)
        {
            attributeName = name;
            attributeValue = val;
        }

        /// <summary>
        /// Get name of attribute
        /// </summary>
        public string Name
        {
            get { return attributeName; }
        }

        /// <summary>
        /// Get value of attribute
        /// </summary>
        public Object Value
        {
            get { return attributeValue; }
        }
    }

    /// <summary>
    /// Represents a collection of parameter attributes in the MMI query/set system.
    /// </summary>
    public class AttributeCollection : IEnumerable
    {
        /// <summary>
        /// SortedList keeps attributes ordered by name, so the integer indexer, IndexOf and
        /// enumeration all follow key order, not the order the parameter reported them.
        /// </summary>
        private SortedList attributes = new SortedList();

        /// <summary>
        /// Get number of attributes in collection
        /// </summary>
        public int Count 
        {
            get { return attributes.Count; }
        }

        /// <summary>
        /// Get a attribute based on its name
        /// </summary>
        public ParameterAttribute this[string attributeName]
        {
            // An unknown name returns null instead of throwing.
            get { return (ParameterAttribute)attributes[attributeName]; }
        }

        /// <summary>
        /// Get a attribute based on index
        /// </summary>
        public ParameterAttribute this[int attributeIndex]
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException.
            get { return (ParameterAttribute)attributes.GetByIndex(attributeIndex); }
        }

        private void ReadParameterDNAttributes(IParameterDN param)
        {
            string name, err;
            int errCode;

            param.GetFirstAttribute_r(out name, out errCode, out err);
            // Iteration stops at a null or empty name or at the first nonzero error code from the
            // first or next call.
            while (name != null && name.Length > 0 && errCode == 0)
            {
                object value;
                param.GetAttribute_r(name, out value, out errCode, out err);

                // An attribute whose value read fails is skipped, but the walk still moves on to
                // the next name.
                if (errCode == 0)
                {
                    // Assigning by key means a name reported twice keeps only its last value.
                    attributes[name] = new ParameterAttribute(name, value);
                }
                
                param.GetNextAttribute_r(out name, out errCode, out err);
            }
        }

        private void ReadParameterAttributes(IParameter param)
        {
            string name;
            param.GetFirstAttribute(out name);
            while (name != null && name.Length > 0)
            {
                object value;
                param.GetAttribute(name, out value);

                attributes[name] = new ParameterAttribute(name, value);

                param.GetNextAttribute(out name);
            }
        }

        /// <summary>
        /// The object is tested for IParameterDN first; only when that fails is IParameter tried.
        /// Any other type leaves the collection empty.
        /// </summary>
        internal AttributeCollection(object o)
        {

            try
            {
                IParameterDN param = o as IParameterDN;
                if (param != null)
                {
                    ReadParameterDNAttributes(param);
                    return;
                }

                IParameter p = o as IParameter;
                if (p != null)
                    ReadParameterAttributes(p);
            }
            catch (COMException)
            {
            }
        }

        /// <summary>
        /// Check if a attribute is contained in the attributecollection based on its name
        /// </summary>
        /// <returns>true if the attribute is conatined in the attribute collection</returns>
        public bool Contains(string attributeName)
        {
            return attributes.Contains(attributeName);
        }

        /// <summary>
        /// Returns index of an attribute based on its name
        /// </summary>
        public int IndexOf(string attributeName)
        {
            return attributes.IndexOfKey(attributeName);
        }

        /// <summary>
        /// Returns enumerator for this class
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerating a snapshot copy of the values yields ParameterAttribute items.
            ArrayList list = new ArrayList(attributes.Values);
            return list.GetEnumerator();
        }
    }

}
