using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;

    /// <summary>
    /// 	This class implements the IParameterProxy interface.
    /// </summary><remarks>
    ///		It will initiate subscription, calculate all local history data and deal with the
    ///		callback events from the parameter client.
    /// </remarks>
    public class ParameterProxy : IParameterProxy, IParameterSubscriber2, IAsyncOperationCompletionSink
    {
        #region Instance properties
        /// <summary>
        /// Path and data source are joined as "dataSource/path" for every server call; a null data
        /// source gives a leading "/" only, because string concatenation treats null as empty.
        /// </summary>
        private string path = null;
        private string dataSource = null;
        private IParameterServerDN parameterServer = null;
        private IParameterPublisher3 parameterPublisher = null;
        /// <summary>
        /// Zero means "no outstanding request" for all three cookies; the notify handlers route
        /// callbacks by comparing against these values, so a real cookie of zero could never be
        /// matched.
        /// </summary>
        private int subscribeCookie = 0;
        private int getCookie = 0;
        /// <summary>
        /// Nothing in this class assigns a nonzero set cookie, so the set branches in the notify
        /// handlers only fire if a subclass or the server makes one match.
        /// </summary>
        private int setCookie = 0;
        private bool isValid;
        /// <summary>
        /// The value the store reported last, with its time and parameter; RejectChanges restores it.
        /// </summary>
        private ValueChangeEventArgs storedValue;
        protected bool hasChanged = false;
        protected bool firstChange = true;
        /// <summary>
        /// Comma separated list of get cookies superseded by a newer poll, e.g. "12,15". Late
        /// replies carrying these cookies are dropped silently instead of being logged as wrong.
        /// </summary>
        private string rejectedGetCookies = null;
        #endregion

        #region Events

        /// <summary>
        ///		This event is fired whenever the parameter client attests a
        ///		 change of value for this parameter
        /// </summary>
        public event ValueChangeEventHandler ValueChangeEvent;

        /// <summary>
        ///		This event is fired whenever the parameter client attests a change to an attribute
        ///		of this parameter
        /// </summary>
        public event AttributeChangeEventHandler AttributeChangeEvent;

        /// <summary>
        ///		This event is fired whenever there has been a change in the state of the
        ///		proxied parameter.
        /// </summary>
        public event StateChangeEventHandler StateChangeEvent;

        /// <summary>
        ///		This event is fired whenever a failed asynchronous operation has been reported.
        /// </summary>
        public event OperationFailedEventHandler OperationFailedEvent;

        /// <summary>
        ///		Base class for value and attribute change events. These events are
        ///		fired by the parameter proxy whenever an event trigger is fired.
        /// </summary>
        public class ValueChangeEventArgs : EventArgs
        {
            public readonly object parameterValue;
            public readonly ulong parameterTime;
            public readonly ChangeType changeType;
            public readonly object parameterObject;
            /// <summary>
            /// A new wrapper is built on every read, so callers must not expect the same instance
            /// twice.
            /// </summary>
            public AttributeCollection Attributes
            {
                get { return new AttributeCollection(parameterObject); }
            }
            /// <summary>
            ///		Create the event corresponding to changes in any of the parameters
            /// </summary>
            /// <param name="val">New parameter value</param>
            /// <param name="time">Timestamp of new value</param>
            /// <param name="type">Type of change, local or remote</param>
            public ValueChangeEventArgs(object val, ulong time, ChangeType type, object parameter)
            {
                parameterValue = val;
                parameterTime = time;
                changeType = type;
                parameterObject = parameter;
            }
        };

        /// <summary>
        ///		Delegate declaration for handling value change events
        /// </summary>
        public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);

        public class AttributeChangeEventArgs : EventArgs
        {
            public readonly object attributeValue;
            public readonly string attributeName;
            public readonly ChangeType changeType;
            /// <summary>
            ///		Create the event corresponding to changes in any of the parameter attributes
            /// </summary>
            /// <param name="val">New attribute value</param>
            /// <param name="n">Attribute name</param>
            /// <param name="type">Type of change,local or remote (not defined yet)</param>
            public AttributeChangeEventArgs(object val, string n, ChangeType type)
            {
                attributeValue = val;
                attributeName = n;
                changeType = type;
            }
        };

        /// <summary>
        ///		Delegate declaration for handling attribute change events
        /// </summary>
        public delegate void AttributeChangeEventHandler(object sender, AttributeChangeEventArgs args);

        /// <summary>
        ///		Delegate declaration for handling state change events
        /// </summary>
        public delegate void StateChangeEventHandler(object sender, EventArgs args);

        public class OperationFailedEventArgs : EventArgs
        {
            public readonly ChangeType changeType;
            public readonly int result;
            public readonly string additionalInfo;
            public readonly string operationType;

            /// <summary>
            ///		Create the event corresponding to failed operations on the parameter
            /// </summary>
            /// <param name="res">Result code of the failed operation</param>
            /// <param name="type">Type of change, local or remote</param>
            /// <param name="info">String with additional information about the change</param>
            /// <param name="op">Type of operation that failed</param>
            public OperationFailedEventArgs(int res, ChangeType type, string info, string op)
            {
                changeType = type;
                result = res;
                additionalInfo = info;
                operationType = op;
            }
        };

        /// <summary>
        ///		Delegate declaration for handling failed operations
        /// </summary>
        public delegate void OperationFailedEventHandler(object sender, OperationFailedEventArgs args);

        /// <summary>
        ///		Change type for events.
        /// </summary>
        /// <remarks>
        ///		All RP and EIM updates would be PCT_REMOTE
        ///		Same goes for reading via the Scripted Client and Simulator
        ///		PCT_LOCAL is only when someone writes to the parameter via the Set() function
        /// </remarks>
        public enum ChangeType
        {
            PCT_REMOTE=0x1, PCT_LOCAL=0x2
        }
        #endregion

        #region Properties


        /// <summary>
        ///		Full path in DataSource storage to the parameter of interest.
        /// </summary>
        /// <remarks>
        ///		Must be set BEFORE initiating subscription.
        /// </remarks>
        public string Path
        {
            set {
                // Changing the path while subscribed would leave the server holding a subscription
                // under the old path, so it is closed first; assigning the same path keeps the
                // subscription.
                if (subscribeCookie!= 0)    // We are already subscribed
                    if (value!= path)       // The path is changed which must unsubscribe from present path
                    {
                        MsgLog.LogDebugMessage("Parameter must be unsubscribed before Path is changed, " + path);
                        Unsubscribe();      // Will spill an error message
                    }
                path = value;
            }
            get { return path; }
        }

        /// <summary>
        ///		DataSource name in which the parameter shall be searched for
        /// </summary>
        /// <remarks>
        ///		Must be set before initiating subscription
        /// </remarks>
        public string DataSource
        {
            get { return dataSource; }
            set
            {
                // Same rule as Path: the open subscription was made under the old data source and
                // must be closed before the name changes.
                if (subscribeCookie != 0)    // We are already subscribed
                    if (value != dataSource)   // The path is changed which must unsubscribe from present path
                    {
                        MsgLog.LogDebugMessage("Parameter must be unsubscribed before DataSource is changed, " + path);
                        Unsubscribe();      // Will spill an error message
                    }
                dataSource = value;
            }
        }

        /// <summary>
        ///		Interface to the parameter server, used when subscribing to parameters from DataSource
        /// </summary>
        public object Server
        {
            set
            {
                // Anything not implementing IParameterServerDN becomes null, and the publisher is
                // then used for subscriptions instead.
                parameterServer = value as IParameterServerDN;
            }
            get { return parameterServer; }
        }

        /// <summary>
        ///		Interface to the parameter publisher, used when subscribing in simulators
        /// </summary>
        public object Publisher
        {
            set
            {
                // The publisher can not be changed as the subscribecookie then will be wrong
                if (parameterPublisher!=null && subscribeCookie != 0)
                {
                    MsgLog.LogDebugMessage("Parameter must be unsubscribed before Publisher is changed, " + path);
                    Unsubscribe();      // Will spill an error message
                }
                parameterPublisher = value as IParameterPublisher3;
            }
            get { return parameterPublisher; }
        }
        #endregion

        /// <summary>
        ///		Default constructor
        /// </summary>
        public ParameterProxy()
        {
        }

        /// <summary>
        ///		This constructor create an object and sets the path to the parameter it represent
        /// </summary>
        public ParameterProxy(string parameterPath)
        {
            Initialize(parameterPath);
        }

        /// <summary>
        ///		Passive initialize function.
        /// <para></para>
        ///		Initializes this proxy object to represent the parameter named
        ///		<paramref name="parameterPath"/>
        /// </summary>
        /// <param name="parameterPath">Path of parameter to represent.</param>
        /// <returns>The proxy object ready to use.</returns>
        /// <remarks>
        ///		The parameter path must be a string consisting all the elements of
        ///		the required path (concatenate the context path with the parameter path).
        /// <para>
        ///		Argument example:	ENV/MtR/MtRSettings/MtRDepth
        /// </para><para>
        ///		This initialization function will *not* activate the proxy so any subscriptions
        ///		*must* be handled by the caller!
        /// </para>
        /// </remarks>
        public IParameterProxy Initialize(string parameterPath)
        {
            path = parameterPath;
            return this;
        }

        /// <summary>
        ///		Terminate the proxy object.
        /// <para></para>
        ///		After termination this proxy can *not* be reused as all subscriptions will
        ///		have been cancelled.
        /// </summary>
        public void Terminate()
        {
            // Subclasses are notified before the subscription is torn down, so they can still use
            // it.
            OnTerminating();
            // Remove subscriptions got via reflection from PS
            // If not any references will remain to the Device/EchosounderDevice and it will not be cleared ever
            if (subscribeCookie != 0)
                Unsubscribe();
            // The publisher reference is kept; only the server is cleared.
            parameterServer = null;
        }

        #region *** Start subscription and polling functions ***
        /// <summary>
        ///		Directly start a subscription to the parameter. The parameter must be defined
        ///		in the constructor. If not call the other function with the parameter name
        /// </summary>
        public void Subscribe()
        {
            string parameterPath;
            try
            {
                if (subscribeCookie != 0)    // We are already subscribed, unsubscribe first
                {
                    MsgLog.LogDebugMessage("Parameter must be unsubscribed before a new subscription is established, " + path);
                    Unsubscribe();      // Will spill an error message
                }
                // An empty or null path sends nothing to the server and leaves the proxy
                // unsubscribed.
                if (path != null && path.Length > 0)
                {
                    // Initialize subscription
                    parameterPath = dataSource;
                    parameterPath += "/";
                    parameterPath += path;
                    // Cleared again so that a failed server call cannot leave a stale cookie
                    // behind.
                    subscribeCookie = 0;
                    if (parameterServer != null)
                    {
                        int hResult = 0;
                        parameterServer.Subscribe_r(parameterPath, this, ref subscribeCookie, ref hResult);
                        // A negative HRESULT means failure; the cookie is reset so later callbacks
                        // are not matched to a subscription that never started.
                        if (hResult < 0)                                    // The parameter does not exist, neither the data source do   
                        {
                            subscribeCookie = 0;    // No subscription
                            isValid = false;
                            MsgLog.LogDebugMessage("Failed to subscribe on parameter:" + path + " Error code:" + hResult.ToString());
                        }
                    }
                    else if (parameterPublisher != null)
                    {
                        object additionalInfo = null;
                        // The publisher is addressed by the bare path, without the data source
                        // prefix.
                        parameterPublisher.SubscribeEx1(path, this, ref subscribeCookie, ref additionalInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }

        /// <summary>
        ///		Start a subscription to a named parameter
        /// </summary>
        /// <param name="parameterName">Name of the parameter</param>
        public void Subscribe(string parameterName)
        {
            string parameterPath;
            try
            {
                if (subscribeCookie != 0) // We are already subscribed, unsubscribe first
                {
                    MsgLog.LogDebugMessage("Parameter must be unsubscribed before a new subscription is established, " + path);
                    Unsubscribe();      // Will spill an error message
                }
                // The new name replaces the path before subscribing.
                Initialize(parameterName);
                if (path != null && path.Length > 0)
                {
                    // Initialize subscription
                    parameterPath = dataSource;
                    parameterPath += "/";
                    parameterPath += path;
                    if (parameterServer != null)
                    {
                        int hResult = 0;
                        parameterServer.Subscribe_r(parameterPath, this, ref subscribeCookie, ref hResult);
                        if (hResult < 0)
                        {
                            subscribeCookie = 0;    // No subscription
                            isValid = false;
                            MsgLog.LogDebugMessage("Failed to subscribe on parameter:" + path + " Error code:" + hResult.ToString());
                        }
                    }
                    else if (parameterPublisher != null)
                    {
                        object additionalInfo = null;
                        parameterPublisher.SubscribeEx1(path, this, ref subscribeCookie, ref additionalInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }
        #endregion

        #region *** Stopping subscription ***

        /// <summary>
        ///		Unsubscribe from the parameter server. The parameter name must be set before this
        ///		function is called.
        /// </summary>
        public void Unsubscribe()
        {
            string parameterPath;
            try
            {
                // Nothing is sent when there is no open subscription, so calling this twice is
                // harmless.
                if (subscribeCookie != 0)
                {
                    parameterPath = dataSource;
                    parameterPath += "/";
                    parameterPath += path;
                    // Save the cookie, reset the present cookie before communicating with the PS
                    // This ensures that no callback is made from NotifyOperationFinished or any
                    // other cookie driven callback due to unsubscription request.
                    int tmpSubscribeCookie = subscribeCookie;
                    subscribeCookie = 0; 
                    if (parameterServer != null)
                    {
                        int hResult = 0;
                        parameterServer.CloseSubscriptionNC_r(parameterPath, tmpSubscribeCookie, ref hResult);
                        if (hResult < 0)
                        {
                            MsgLog.LogDebugMessage("Failed to close subscription on parameter:" + path + " Error code:" + hResult.ToString());
                        }
                    }
                    else
                    {
                        // Reached whenever no server is set, so it assumes a publisher is present;
                        // otherwise the exception is caught and logged.
                        parameterPublisher.CloseSubscriptionEx(path, tmpSubscribeCookie);
                    }
                    // Validity is dropped even when closing reports an error.
                    isValid = false;
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }
        #endregion

        /// <summary>
        ///		Indicate wether or not the parameter server has returned a valid state
        ///		for this parameter
        /// </summary>
        /// <returns>True if the server has returned valid data</returns>
        public bool IsValid()
        {
            return isValid;
        }

        /// <summary>
        ///	Accept pending changes, if any.
        /// </summary>
        public virtual void AcceptChanges()
        {
        }

        /// <summary>
        ///	Reject pending changes, if any.
        /// </summary>
        public virtual void RejectChanges()
        {
            // The buffer gets the value the store reported last back, as if it arrived again.
            hasChanged = false;
            if (storedValue != null)
                ValueChanged(storedValue.parameterValue, storedValue.parameterTime, storedValue.parameterObject);
        }

        /// <summary>
        ///	Return true if this proxy has changed (its tainted).
        /// </summary>
        /// <returns>True if this proxy has changed (its tainted).</returns>
        public bool HasChanged()
        {
            return hasChanged;
        }

        /// <summary>
        ///	Set this proxy to changed state (tainted).
        /// </summary>
        public void SetChanged()
        {
            hasChanged = true;
        }

        #region *** Direct interface function ************
        /// <summary>
        ///		Generic set function, will cause a call to the remote parameter, setting a new
        ///		value
        /// </summary>
        /// <param name="val">the new value of the parameter</param>
        public void Set(object val)
        {
            // Unlike PollValue, the path is not checked first, and a missing server ends in the
            // catch block and is only logged.
            string parameterPath=dataSource;
            parameterPath+="/";
            parameterPath+=path;
            try
            {
                int hResult = 0;
                parameterServer.SetParameterNC_r(parameterPath, val, ref 	hResult);
                if (hResult < 0)
                {
                    MsgLog.LogDebugMessage("Failed to set parameter:" + path + " Error code:" + hResult.ToString());
                }
             }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }

        /// <summary>
        /// Same as Set, but sends the value with the given timestamp through the time-aware server
        /// call.
        /// </summary>
        public void SetByTime(object val, ulong dwlTime)
        {
            string parameterPath = dataSource;
            parameterPath += "/";
            parameterPath += path;
            try
            {
                int hResult = 0;
                parameterServer.SetParameterByTimeNC_r(parameterPath, val, dwlTime, ref hResult);
                if (hResult < 0)
                {
                    MsgLog.LogDebugMessage("Failed to set parameter by time:" + path + " Error code:" + hResult.ToString());
                }
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }
        #endregion

        #region *** Direct polling functions *************
        /// <summary>
        ///		Poll the present value from the remote parameter object. This function is normally
        ///		not necessary if the subscription is up and running.
        /// </summary>
        public void PollValue()
        {
            if (path != null && path.Length > 0)
            {
                string parameterPath = dataSource;
                parameterPath += "/";
                parameterPath += path;
                try
                {
                    // The outstanding get is superseded; its cookie is remembered so a late reply
                    // to it is dropped instead of being reported as wrong.
                    if (getCookie != 0)
                    {
                        if (rejectedGetCookies!=null && rejectedGetCookies.Length>0)
                        {
                            rejectedGetCookies += ",";
                            rejectedGetCookies += getCookie.ToString();
                        }
                        else
                        {
                            rejectedGetCookies = getCookie.ToString();                            
                        }
                    }
                    getCookie = 0;// We overwrite the get cookie
                    int hResult = 0;
                    if (parameterServer != null)
                    {
                        parameterServer.GetParameter_r(parameterPath, this, ref 	getCookie, ref hResult);
                    }
                    else
                    {
                        // Polling needs the server; with only a publisher set, the call fails and
                        // is logged through the same negative-result path.
                        hResult = -1;
                    }
                    if (hResult < 0) // The parameter does not exist, neither the data source do
                    {
                        MsgLog.LogDebugMessage("Failed to get parameter:" + path + " Error code:" + hResult.ToString());
                    }
                }
                catch (Exception ex)
                {
                    MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
                }
            }
        }

        /// <summary>
        ///		Poll a named parameter, must be called if the parameter name consists of more than a path
        /// </summary>
        /// <param name="parameterName">Name of parameter or partly parameter path</param>
        public void PollValue(string parameterName)
        {
            try
            {
                // Polling another parameter while subscribed would mix two paths, so the
                // subscription is closed first.
                if (subscribeCookie != 0)    // We are already subscribed, unsubscribe first
                {
                    Unsubscribe();      // Will spill an error message
                }
                Initialize(parameterName);
                PollValue();
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.Message + ", param:" + path);
            }
        }
        #endregion

        /// <summary>
        ///		Notification for derrived classes
        /// </summary>
        protected virtual void OnTerminating()
        {
        }

        /// <summary>
        ///		Virtual function to be called when changes in parameters are detected
        /// </summary>
        /// <param name="val">New value for the parameter</param>
        /// <param name="time">Timestamp of last change</param>
        /// <param name="pIUnkParam">Reference to the implementing object</param>
        protected virtual void ValueChanged(object val, ulong time, object pIUnkParam)
        {
        }

        protected virtual void AttributeChanged(string attributeName, object attributeValue, object pIUnkParam)
        {
        }

        /// <summary>
        ///		The notification functions. Called whenever an event occur
        /// </summary>
        /// <param name="e">An EventArgs class passed to all subscriber groups</param>

        protected virtual void OnValueChangeEvent(ValueChangeEventArgs e)
        {
            if (ValueChangeEvent != null)
                ValueChangeEvent(this, e);
        }

        protected virtual void OnAttributeChangeEvent(AttributeChangeEventArgs e)
        {
            if (AttributeChangeEvent != null)
                AttributeChangeEvent(this, e);
        }

        protected virtual void OnStateChangeEvent(EventArgs e)
        {
            if (StateChangeEvent != null)
                StateChangeEvent(this, e);
        }

        protected virtual void OnOperationFailedEvent(OperationFailedEventArgs e)
        {
            if (OperationFailedEvent != null)
                OperationFailedEvent(this, e);
        }

        #region ***** Parameter COM interface implementations *****
        /// <summary>
        ///     This function handles all changes in attributes belonging to the subscribed parameter.
        /// </summary>
        /// <remarks>
        ///	This function shall:<br>
        /// <ul><li>    Check that the Parameter Server has accepted the subscriptions and atello. </li>
        /// </ul>
        /// <para></para>
        /// This function must:<br>
        ///  &#149; Check that the Parameter Server has accepted the subscriptions and atello.
        /// </remarks>
        /// <param name="lCookie">The cookie to identify which subscription this event belongs to</param>
        /// <param name="bstrAttribName">The name of the attribute which has changed</param>
        /// <param name="vAttribValue">The new value of the attribute</param>
        /// <param name="pIUnkParam">An interface pointer to the parameter object making the report</param>
        /// <returns>Nothing</returns>
        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
            // Subscription and poll replies are treated alike. A matched get cookie is cleared,
            // because each poll answers only once.
            if (lCookie == subscribeCookie || lCookie == getCookie)
            {
                // Invalid cookies can occur on the born (subscriber send attribute born cookie link first)
                if (lCookie == getCookie)
                    getCookie = 0;
                AttributeChanged(bstrAttribName, vAttribValue, pIUnkParam);
                AttributeChangeEventArgs args = new AttributeChangeEventArgs(vAttribValue, bstrAttribName, ChangeType.PCT_REMOTE);
                OnAttributeChangeEvent(args);
            }
            else if (lCookie == setCookie)
            {
                // We don't need to log this, it is an ack that the parameter facility having received the new value
                setCookie = 0;
                return;
            }
            else
            {
                // All cookies at zero means no request is outstanding, for example just after
                // Unsubscribe cleared the cookie.
                if (subscribeCookie == 0 && getCookie == 0 && setCookie == 0)
                    MsgLog.LogDebugMessage("NotifyAttributeChanged event received before cookies initialised, " + path + ", cookie:" + lCookie.ToString());
                else
                    MsgLog.LogDebugMessage("NotifyAttributeChanged event received with wrong cookie, " + path + ", GC:" + getCookie.ToString() + " SC:" + subscribeCookie.ToString() + " C:" + lCookie.ToString());
            }
        }

        /// <summary>
        ///     This function handles all changes in value of any of the subscribed parameter.
        /// </summary>
        /// <remarks>
        ///	This function shall:<br>
        /// <ul><li>    Check that the Parameter Server has accepted the subscriptions and atello. </li></ul>
        /// <para></para>
        /// This function must:<br>
        ///  &#149; Check that the Parameter Server has accepted the subscriptions and atello.
        /// </remarks>
        /// <param name="lCookie">The cookie to identify which subscription this event belongs to</param>
        /// <param name="vPar">The new value of the parameter</param>
        /// <param name="dwlTime">Time stamp of new value</param>
        /// <param name="pIUnkParam">An interface pointer to the parameter object making the report</param>
        /// <returns>Nothing</returns>
        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            if (lCookie == subscribeCookie || lCookie == getCookie)
            {
                // Invalid cookies can occur on the born (subscriber send attribute born cookie link first)
                if (lCookie == getCookie)
                    getCookie = 0;
                // The subclass hook runs before the event, so handlers see the updated local
                // value; validity is set first so IsValid is true inside them.
                isValid = true;
                ValueChanged(vPar, dwlTime, pIUnkParam);
                firstChange = false;
                ValueChangeEventArgs args=new ValueChangeEventArgs(vPar,dwlTime,ChangeType.PCT_REMOTE,pIUnkParam);
                storedValue = args;
                OnValueChangeEvent(args);
            }
            else if (lCookie == setCookie)
            {
                // We don't need to log this, it is an ack that the parameter facility having received the new value
                setCookie = 0;
                return;
            }
            else // An event which we have not created
            {
                if (subscribeCookie == 0 && getCookie == 0 && setCookie == 0)
                {
                    MsgLog.LogDebugMessage("NotifyValueChanged event received before cookies initialised, " + path + ", cookie:" + lCookie.ToString());
                    return;
                }
                else
                {
                    // A reply to a superseded poll is removed from the list, so each rejected
                    // cookie is swallowed only once. int.Parse assumes the list holds only the
                    // numbers written by PollValue.
                    if (rejectedGetCookies!=null && rejectedGetCookies.Length>0)
                    {
                        int rejIndex=-1;
                        string[] rejectedCookies=rejectedGetCookies.Split(',');
                        for (int i=0;i<rejectedCookies.Length;i++)
                        {
                            if (int.Parse(rejectedCookies[i])==lCookie)
                            {
                                rejIndex=i;
                                break;
                            }
                        }
                        if (rejIndex>-1)
                        {
                            // We have found the cookie in the list of rejected, remove it from the list
                            rejectedGetCookies=null;
                            for (int i=0;i<rejectedCookies.Length;i++)
                            {
                                if (i!=rejIndex)
                                {
                                    if (rejectedGetCookies==null)
                                        rejectedGetCookies=rejectedCookies[i].ToString();
                                    else
                                    {
                                        rejectedGetCookies+=",";
                                        rejectedGetCookies+=rejectedCookies[i].ToString();
                                    }
                                }
                            }
                            return;
                        }
                    }
                }
                MsgLog.LogDebugMessage("NotifyValueChanged event received with wrong cookie, " + path + ", GC:" + getCookie.ToString() + " SC:" + subscribeCookie.ToString() + " C:" + lCookie.ToString());
            }
        }

        /// <summary>
        ///     This function is called when a method that runs asynchronously on behalf of a parameter processor
        ///	has completed running. Such a method is run, for example, when AcceptChanges is called. The PP's
        /// main thread does not wait until the method has been completed, so this function is called by the PS
        /// when the method is finished.
        /// </summary>
        /// <remarks>
        ///	This function must handle all errors occuring during async operations and be fail save.
        /// <para></para>
        /// This function shall:<br>
        /// <ul><li>    Check that the set call returned OK, report error if not</li></ul>
        /// <para></para>
        /// This function must:<br>
        /// &#149; Check that the set call returned OK, report error if not
        /// </remarks>
        /// <param name="cookie">An identifier returned by the method to trigger the async operation</param>
        /// <param name="result">The result code of the async operation</param>
        /// <param name="additionalInfo">Any additional info about the operation</param>
        /// <returns>None</returns>
        public void NotifyOperationFinished (int cookie, int result, string additionalInfo)
        {
            // Only failures are reported; successful completions are ignored. Cookies that match
            // no request still raise the event, with the type "Unknown".
            if (result < 0)
            {
                string opType="Unknown";
                if (cookie == subscribeCookie || cookie == getCookie)
                {
                    if (cookie == getCookie)
                    {
                        getCookie = 0;
                        opType="Get/poll";
                        isValid = false;
                    }
                    if (cookie == subscribeCookie)
                    {
                        subscribeCookie = 0;
                        opType="Subscribe";
                    }
                }
                else if (cookie == setCookie)
                {
                    setCookie = 0;
                    opType="Set";
                }
                OperationFailedEventArgs args = new OperationFailedEventArgs(result, ChangeType.PCT_REMOTE, additionalInfo, opType);
                OnOperationFailedEvent(args);
            }
        }
        #endregion
    }
}
