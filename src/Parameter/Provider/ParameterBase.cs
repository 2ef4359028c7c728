/*
 * Provides the shared bookkeeping of a parameter for the parameter service: a sorted table of
 * named attributes, a table of subscribers keyed by integer cookie, a lock flag and a value
 * timestamp. Derived classes supply the value by overriding GetValue, CopyTo and CopyFrom. They
 * call doInit to publish the standard attributes and NotifyValueChanged after a change. Every
 * attribute write goes through AddAttribute, which also tells each subscriber. Most operations
 * come in two forms: plain ones that throw COMException or stay silent, and _r ones that report a
 * ParameterServiceError code with explanatory text instead.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Implementation of common features of an IParameter2. 
    /// </summary>
    public class ParameterBase : IParameter2
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParameterBase()
        {
        }
        #region protected fields
        
        // Parameter properties:
        protected String name;
        protected String description;
        protected int    accessLevel;
        protected int    status;
        /// <summary>
        /// Set by SetValue and SetValue_r before CopyFrom runs, so it moves even when the copy
        /// fails; it is sent to subscribers with each value change and written by Serialize.
        /// </summary>
        protected ulong  timeStamp;
        protected VarEnum parameterType;

        // Needed for enumeration of attributes
        protected int         attributesIndex;

        // Needed for JIT-update
        protected SortedList  subscribers;
        /// <summary>
        /// Both tables are created on first use and are null before that. Attributes are enumerated
        /// in sorted key order. Subscribers hold IParameterSubscriber2 objects keyed by the int
        /// cookie given at subscription.
        /// </summary>
        protected SortedList  attributes;
        #endregion
        #region fields
        /// <summary>
        /// 1 means locked, 0 unlocked; Lock and Unlock also publish it as the "Locked" attribute.
        /// Being locked blocks SetValue, SetValue_r, SetAttribute and SetAttribute_r, but not
        /// AddAttribute or UpdateAttribute called directly.
        /// </summary>
        private int         locked = 0;		// Locked for update

        #endregion
        #region protected methods
        /// <summary>
        /// Needed to be called before the parameter is added to the parameterservice.
        /// Sets common attributes (name, description and status).
        /// No notification of change is sent.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Description"></param>
        protected void doInit(String Name, String Description)
        {
            // status, accessLevel and parameterType are read here, so a derived class must set
            // them before calling doInit; the attributes keep those values and do not follow later
            // changes to the fields. Nothing is sent only because subscribers is normally still
            // null at this point; AddAttribute notifies anyone already subscribed.
            name = Name;
            description = Description;

            AddAttribute("Name", name);
            AddAttribute("Description", description);
            AddAttribute("Status", status);
            AddAttribute("AccessLevel", accessLevel);
            AddAttribute("Type", parameterType);

        }

        /// <summary>
        /// For string parameter validation.
        /// </summary>
        protected bool StringParameterIsValid(String s, String name, out int result, out String additionalInfo)
        {
            // Null and zero-length strings fail; a string of spaces passes. Example: s = "" with
            // name "attributeName" gives VALIDATION_FAILED and the text "String parameter cannot
            // be empty, attributeName".
            if (s == null || s.Length == 0)
            {
                additionalInfo = "String parameter cannot be empty, " + name;
                result = (int)ParameterServiceError.VALIDATION_FAILED;
                return false;
            }

            result = (int)ParameterServiceError.NO_ERROR;
            additionalInfo = "";
            return true;

        }

        /// <summary>
        /// Should be called either internally (from other IParameter2s) or this class.
        /// External users should call SetAttribute().
        /// Added attribute is updated JIT to subscribers. 
        /// </summary>
        public void AddAttribute(String Name, Object o)
        {

            if (attributes == null)
            {
                attributes = new SortedList();
            }

            // The indexer inserts or overwrites, so each name appears once; subscribers are told
            // on every call, even when the value is unchanged.
            attributes[Name] = o;

            NotifySubscribersOfAttributeChanged(Name, o);

        }

        /// <summary>
        /// Replace an existing attribute.
        /// </summary>
        public void UpdateAttribute(String Name, Object o)
        {

            // Both branches below store the value and notify subscribers, so the outcome matches
            // AddAttribute.
            if (attributes == null)
            {
                attributes = new SortedList();
            }

            // Keys are case-sensitive strings in SortedList's default comparer.
            if (attributes.Contains(Name))
            {
                attributes[Name] = o;
                NotifySubscribersOfAttributeChanged(Name, o);
            }
            else
            {
                AddAttribute(Name, o);
            }

        }

        public void Lock()
        {

            // The Locked attribute is written through AddAttribute, which the lock does not block,
            // so subscribers learn of the change.
            locked = 1;
            AddAttribute("Locked", locked);

        }

        public void Unlock()
        {

            locked = 0;
            AddAttribute("Locked", locked);

        }

        public bool IsLocked
        {
            get { return locked == 1; }
        }

        public bool IsEqualName(String Name)
        {

            // Name must not be null; CompareTo uses culture-sensitive comparison and returns 0 for
            // equal names.
            return 0 == Name.CompareTo(name);

        }

        /// <summary>
        /// Default behavior is to notify subscribers. 
        /// </summary>
        protected void NotifyValueChanged(object val)
        {
            
            // The hook runs before the subscriber check, so derived classes get it even when
            // nobody has subscribed.
            NotifyEventSubscribers();

            if (subscribers == null)
                return;

            SortedList localSubsribers;
            IParameterSubscriber2 subscriber;

            // Lock local copy (to avoid potential deadlock):
            lock(localSubsribers=subscribers)
            {
		        // Notification runs while holding a lock on the subscriber table. A subscriber
		        // that throws is logged with its index and the table size, and the rest are still
		        // told.
		        for(int i=0; i < subscribers.Count; i++)
		        {
                    try
                    {
                        subscriber = (IParameterSubscriber2)subscribers.GetByIndex(i);
                        if (subscriber != null)
                        {
                            // Each subscriber gets back its own cookie, the new value, the stored
                            // timestamp and this parameter.
                            subscriber.NotifyValueChanged((int)subscribers.GetKey(i), val, timeStamp, this);
                        }

                    }
                    catch(Exception ex)
                    {
                        MsgLog.LogExMessage("NotifyValueChanged failed! ", ex, MessageType.StatusMessageError, true);
                        MsgLog.LogMaintenanceMessage("NotifyValueChanged failed for " + Name + ". Subscriber " + i + " of " + subscribers.Count);
                    }
		        }
            }
	
        }

        /// <summary>
        /// Called on value change before the subscribers are notified. Does nothing by default.
        /// </summary>
        protected virtual void NotifyEventSubscribers()
        {
        }
        #endregion
        
        /// <summary>
        /// Description
        /// </summary>
        public void NotifyStatusChanged(int status)
        {

            // Updates the "Status" attribute that doInit published.
            UpdateAttribute("Status", status);

        }

        /// <summary>
        /// The base returns a boxed 0; Serialize writes whatever this returns as the "value" entry.
        /// </summary>
        public virtual object GetValue()
        {
            return 0;  // Needs to be overriden.
        }

        /// <summary>
        /// Backs GetValue(out, out) and GetValue_r; the base hands out a boxed 0.
        /// </summary>
        protected virtual void CopyTo(out object val)
        {
            val = 0;  // Needs to be overriden.
        }

        /// <summary>
        /// Backs SetValue and SetValue_r. SetValue_r reports the result and maps exceptions thrown
        /// here to error codes, while SetValue discards the result and only logs exceptions.
        /// </summary>
        protected virtual void CopyFrom(Object val, out int result, out String additionalInfo)
        {
            result = 0;  // Needs to be overriden.
            additionalInfo = "";
        }

        public void ReleaseServices()
        {
            if (subscribers == null)
                return;

            // Removing from the end keeps the remaining indices valid; the emptied table stays in
            // place, so later subscriptions reuse it.
            for (int i = subscribers.Count - 1; i >= 0; i--)
                subscribers.RemoveAt(i);


        }

        public object Component
        {
            get
            {
                return this;
            }
        }

        public void GetFirstAttribute(out String attribName)
        {
            // The cursor is shared with GetNextAttribute and the _r variants, so two enumerations
            // at once disturb each other. The attributes table must already exist, as it does
            // after doInit.
            attributesIndex = 0;
            GetNextAttribute(out attribName);
        }

        public void GetNextAttribute(out String attribName)
        {
            if (attributesIndex < attributes.Count)
            {
                attribName = attributes.GetKey(attributesIndex).ToString();
                attributesIndex++;
            }
            else
            {
                attribName = null;
                // The end is signalled by an exception after attribName is set to null. Example:
                // after doInit the five attributes come back as AccessLevel, Description, Name,
                // Status, Type, and the sixth call throws.
                throw new COMException("No more attributes");
            }

        }

        public void GetValue(out Object val, out ulong timeUpdate)
        {

            this.CopyTo(out val);
            timeUpdate = timeStamp;

        }

        public void SetValue(Object val, ulong time)
        {
            try
            {
                // A locked parameter ignores the call without any signal. Exceptions from CopyFrom
                // are logged at debug level and swallowed, and the result code is discarded.
                if (IsLocked)
                    return;

                timeStamp = time;

                int result;
                String additionalInfo;
                CopyFrom(val, out result, out additionalInfo);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Unxecpected exception while setting parameter " + name + "E: " + e.Message);
            }
        }

        public void GetAttribute(String attribName, out Object attrib)
        {

            attrib = null;

            // A missing table and a missing name both throw, with attrib left null.
            if (attributes == null)
                throw new COMException("No attribute found");

            if (attributes.Contains(attribName))
            {
                attrib = attributes[attribName];
            }
            else
            {
                throw new COMException("No attribute found");
            }

        }

        public void SetAttribute(String attribName, Object attrib)
        {

            // Ignored without signal when locked; an unknown name is added through UpdateAttribute
            // rather than rejected.
            if (IsLocked)
                return;

            UpdateAttribute(attribName, attrib);
        }

        public void Subscribe(int lCookie, Object pIUnkCallback)
        {

            if (subscribers == null)
            {
                subscribers = new SortedList();
            }

            // The table is created before the type check, so a rejected callback still leaves an
            // empty table. Reusing a cookie replaces the earlier subscriber.
            IParameterSubscriber2 subscriber = pIUnkCallback as IParameterSubscriber2;

            if (subscriber == null)
            {
                throw new COMException("IParameterSubscriber2 interface not found");
            }

            subscribers[lCookie] = subscriber;

        }

        public void CloseSubscription(int lCookie, Object pIUnkCallback)
        {

            if (subscribers == null)
                return;

            // Removal is by cookie alone; the callback argument is not consulted, and an unknown
            // cookie does nothing.
            if (subscribers.Contains(lCookie))
                subscribers.Remove(lCookie);

        }

        public String Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Serialize 
        /// If value is present in stg - update value.
        /// </summary>
        public void Serialize(Object stg)
        {

            // Null storage, or storage without IStructuredParameterStorage2, is skipped silently.
            if (stg == null)
                return;

            IStructuredParameterStorage2 stg2 = stg as IStructuredParameterStorage2;

            if (stg2 == null)
                return;

            // Tracks whether EnterKey succeeded, so that LeaveKey is called only for a key
            // actually entered.
            bool enteredAttributes = false;
            try
            {
                stg2.EnterKey("attributes");
                enteredAttributes = true;
                // Throws inside the try if attributes is null, which is logged; the key is still
                // left, so the value and timestamp are written beside it.
                for(int i=0; i<attributes.Count; i++)
                {
                    // Each attribute is stored as a variant under its own name, in sorted key
                    // order.
                    stg2.SetVariantValue(attributes.GetKey(i).ToString(), attributes.GetByIndex(i));
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage(e.Message + ", " + name);
            }
            finally
            {
                if (enteredAttributes)
                    stg2.LeaveKey();
            }
            // Written outside the try, so exceptions from storage or GetValue reach the caller. An
            // array value is written as the comma-separated text that the parameters' string input reads.
            object value = GetValue();
            // Example: a double array {1.5, 2} is written as "1.5,2", while the base GetValue
            // yields 0, written as "0".
            stg2.SetStrValue("value", value is Array ? String.Join(",", Array.ConvertAll(new ArrayList((Array)value).ToArray(), e => Convert.ToString(e, CultureInfo.InvariantCulture))) : value.ToString());
            stg2.SetStrValue("timeStamp", timeStamp.ToString());
        }


        /// <summary>
        /// Not needed...
        /// </summary>
        public void Deserialize(Object ppIStg)
        {
            
        }

        /// <summary>
        /// Time stamp of the value.
        /// </summary>
        public ulong TimeStamp
        {
            get
            {
                return this.timeStamp;
            }
            // Setting the timestamp here does not notify subscribers.
            set
            {
                this.timeStamp = value;
            }
        }

        public void GetAttribute_r(String attributeName, out System.Object attributeValue, out int result, out String additionalInfo)
        {
            attributeValue = null;

            // When validation passes it also sets result to NO_ERROR and additionalInfo to an
            // empty string, which stay in place if the attribute is found.
            if (!StringParameterIsValid(attributeName, "attributeName", out result, out additionalInfo))
                return;

            if (attributes == null)
            {
                additionalInfo = "Didn't find parameter attribute, " + attributeName;
                result = (int)ParameterServiceError.ATTRIBUTE_NOT_FOUND;
                return;
            }

            if (attributes.Contains(attributeName))
            {
                attributeValue = attributes[attributeName];
            }
            else
            {
                additionalInfo = "Didn't find parameter attribute, " + attributeName;
                result = (int)ParameterServiceError.ATTRIBUTE_NOT_FOUND;
            }
        }


        public void GetFirstAttribute_r(out String attributeName, out int result, out String additionalInfo)
        {
            // Resets the shared cursor, as GetFirstAttribute does.
            attributesIndex = 0;
            GetNextAttribute_r(out attributeName, out result, out additionalInfo);
        }


        public void Subscribe_r(int cookie, Object notificationCallback, out int result, out System.String additionalInfo)
        {

            // A bad callback is reported as VALIDATION_FAILED instead of thrown; otherwise the
            // cookie is stored or replaced as in Subscribe.
            result = (int)ParameterServiceError.NO_ERROR;
            additionalInfo = "";

            if (subscribers == null)
            {
                subscribers = new SortedList();
            }

            IParameterSubscriber2 subscriber = notificationCallback as IParameterSubscriber2;

            if (subscriber == null)
            {
                result = (int)ParameterServiceError.VALIDATION_FAILED;
                additionalInfo = "IParameterSubscriber2 interfac must be implemented";
                return;
            }

            subscribers[cookie] = subscriber;

        }

        public void CloseSubscription_r(int cookie, Object notificationCallback, out int result, out System.String additionalInfo)
        {

            // Always reports NO_ERROR, even when there is no table or the cookie is unknown.
            additionalInfo = "";
            result = (int)ParameterServiceError.NO_ERROR;

            if (subscribers == null)
                return;

            if (subscribers.Contains(cookie))
                subscribers.Remove(cookie);

        }

        public void SetValue_r(Object parameterValue, ulong time, out int result, out System.String additionalInfo)
        {

            // When locked, the timestamp is left untouched and PARAMETER_LOCKED is returned.
            if (IsLocked)
            {
                additionalInfo = "Parameter is locked";
                result =  (int)ParameterServiceError.PARAMETER_LOCKED;
                return;
            }

            // Specific exceptions are caught before the general one: InvalidCastException gives
            // INCORRECT_TYPE, ArgumentOutOfRangeException gives VALUE_OUT_OF_RANGE, and anything
            // else gives ERROR, each with the exception message. The timestamp has already changed
            // in every case.
            try
            {
                timeStamp = time;
                CopyFrom(parameterValue, out result, out additionalInfo);
            }
            catch (InvalidCastException e)
            {
                result = (int)ParameterServiceError.INCORRECT_TYPE;
                additionalInfo = e.Message;
            }
            catch (ArgumentOutOfRangeException e)
            {
                result = (int)ParameterServiceError.VALUE_OUT_OF_RANGE;
                additionalInfo = e.Message;
            }
            catch (Exception e)
            {
                result = (int)ParameterServiceError.ERROR;
                additionalInfo = e.Message;
            }

            return;
        }


        public void GetNextAttribute_r(out String attributeName, out int result, out String additionalInfo)
        {
            additionalInfo = "";
            attributeName = null;
            result = (int)ParameterServiceError.NO_ERROR;

            // Unlike GetNextAttribute, the end is reported as INDEX_OUT_OF_RANGE with a null name
            // rather than as an exception.
            if (attributesIndex < attributes.Count)
            {
                attributeName = attributes.GetKey(attributesIndex).ToString();
                attributesIndex++;
                return;
            }

            result = (int)ParameterServiceError.INDEX_OUT_OF_RANGE;
        }


        public void GetValue_r(out Object parameterValue, out ulong time, out int result, out System.String additionalInfo)
        {

            additionalInfo = "";
            // Always reports NO_ERROR; the value comes from CopyTo.
            result = (int)ParameterServiceError.NO_ERROR;

            CopyTo(out parameterValue);
            time = timeStamp;
        }

        public void SetAttribute_r(String attributeName, Object attributeValue, out int result, out String additionalInfo)
        {
            if (IsLocked)
            {
                additionalInfo = "Parameter is locked";
                result = (int)ParameterServiceError.PARAMETER_LOCKED;
                return;
            }

            // An unknown name is added, as in SetAttribute.
            additionalInfo = "";
            result = (int)ParameterServiceError.NO_ERROR;

            UpdateAttribute(attributeName, attributeValue);
        }

        protected void NotifySubscribersOfAttributeChanged(String Name, Object o)
        {

            if (subscribers == null)
                return;

            // Not locked, unlike NotifyValueChanged; as there, a subscriber that throws is logged
            // and the later ones are still told.
            for (int i = 0; i < subscribers.Count; i++)
            {
                // The cast sits outside the try, relying on Subscribe and Subscribe_r storing only
                // IParameterSubscriber2 objects.
                IParameterSubscriber2 subscriber = (IParameterSubscriber2)subscribers.GetByIndex(i);
                try
                {
                    if (subscriber != null)
                    {
                        subscriber.NotifyAttributeChanged((int)subscribers.GetKey(i), Name, o, this);
                    }
                }
                catch (Exception ex)
                {
                    MsgLog.LogExMessage("NotifyAttributeChanged failed! ", ex, MessageType.StatusMessageError, true);
                }

            }
        }
    }
}
