/*
 * Wraps the static MsgLog calls so that a text is passed on only the first time it appears for its
 * message type. One list of already-logged texts is kept per type, reached through a dictionary
 * built in the constructor. Every Log method asks IsNewMessage, which records the text and reports
 * whether it was absent. Texts are forgotten through Reset, ResetAll, or deletion notifications
 * from the status message logger, to which the instance subscribes when a locator supplies one.
 * ReleaseServices ends that subscription.
 */
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
	/// <summary>
	/// MsgLog functionality with removal of duplicate log messages.
	/// </summary>
	public class MsgLogFiltered : IStatusMessageEventSink2
	{
		/// <summary>
		/// Filter modes: only one or one until reset.
		/// </summary>
		public enum FilterModes
		{
			OnlyOne,
			OneUntilReset,
		}
		#region private fields

		/// <summary>
		/// Maps each of the seven message types registered in the constructor to its list; the
		/// lists are the same objects as the fields below, so clearing through either clears both.
		/// </summary>
		private Dictionary<MessageType, List<String>> allMessageLists = new Dictionary<MessageType, List<string>>(6);
		private List<string> listDebugMessages = new List<string>(10);
		private List<string> listErrorMessages = new List<string>(10);
		private List<string> listSystemAlarmMessages = new List<string>(2);
		private List<string> listOperationalAlarmMessages = new List<string>(2);
		private List<string> listWarningMessages = new List<string>(10);
		private List<string> listInformationMessages = new List<string>(2);
		private List<string> listMaintenanceMessages = new List<string>(2);
		/// <summary>
		/// Set only when the locator supplies one; it is the source of deletion notifications and
		/// of the unacknowledged counts that CheckMessageCounter reads.
		/// </summary>
		private IStatusMessageLogger statusMessageLogger;

		#endregion
		/// <summary>
		/// Constructor, operational use.
		/// </summary>
		public MsgLogFiltered():this(null)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="locator">Service locator.</param>
		public MsgLogFiltered(IServiceLocator locator)
		{
			// Create the list of lists:
			allMessageLists.Add(MessageType.StatusMessageDebug, listDebugMessages);
			allMessageLists.Add(MessageType.StatusMessageError, listErrorMessages);
			allMessageLists.Add(MessageType.StatusMessageInformation, listInformationMessages);
			allMessageLists.Add(MessageType.StatusMessageOperationalAlarm, listOperationalAlarmMessages);
			allMessageLists.Add(MessageType.StatusMessageSystemAlarm, listSystemAlarmMessages);
			allMessageLists.Add(MessageType.StatusMessageWarning, listWarningMessages);
			allMessageLists.Add(MessageType.StatusMessageMaintenance, listMaintenanceMessages);

			// Without a locator the instance still filters but is never told of deletions, so
			// texts stay suppressed until Reset or ResetAll.
			if (locator != null)
			{
				// Tap into the status messages:
				statusMessageLogger = locator.LocateService(typeof(IStatusMessageLogger)) as IStatusMessageLogger;
				if (statusMessageLogger != null)
				{
					// All message types:
					statusMessageLogger.AddEventClient(this, 127u, null);
				}
			}
		}

		/// <summary>
		/// Unregisters this instance from the logger it subscribed to and drops the reference; a
		/// second call does nothing.
		/// </summary>
		public void ReleaseServices()
		{
			if (statusMessageLogger != null)
			{
				statusMessageLogger.RemoveEventClient(this);
				statusMessageLogger = null;
			}
		}

		public void ResetAll()
		{
			foreach (List<string> list in allMessageLists.Values)
			{
				list.Clear();
			}

		}
		/// <summary>
		/// Call this to reset the filter.
		/// </summary>
		public void Reset(MessageType messageType)
		{
			// The dictionary indexer throws KeyNotFoundException for a type not registered in the
			// constructor.
			List<string> list = allMessageLists[messageType];
			if (list != null)
			{
				list.Clear();
			}

		}

		public void LogExMessage(String msg, Exception e, MessageType  messageType,  bool verbose)
		{
			// Every Log method has this shape: the call reaches MsgLog only when IsNewMessage
			// reports the text unseen for that type, and a repeat is dropped without any trace.
			if (IsNewMessage(msg, messageType))
			{
				MsgLog.LogExMessage(msg, e, messageType, verbose);
			}

		}

		public void LogDebugMessage(String msg)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageDebug))
			{
				MsgLog.LogDebugMessage(msg);
			}

		}

		public void LogDebugMessage(String msg, int msgID)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageDebug))
			{
				MsgLog.LogDebugMessage(msg, msgID);
			}

		}

		public void LogDebugMessage(String msg, int msgID, Object o)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageDebug))
			{
				MsgLog.LogDebugMessage(msg, msgID, o);
			}

		}

		public void LogInfoMessage(String msg)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageInformation))
			{
				MsgLog.LogInfoMessage(msg);
			}

		}

		public void LogInfoMessage(String msg, int msgID)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageInformation))
			{
				MsgLog.LogInfoMessage(msg, msgID);
			}

		}

		public void LogInfoMessage(String msg, int msgID, Object o)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageInformation))
			{
				MsgLog.LogInfoMessage(msg, msgID, o);
			}

		}

		public void LogWarningMessage(String msg)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageWarning))
			{
				MsgLog.LogWarningMessage(msg);
			}

		}

		public void LogWarningMessage(String msg, int msgID)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageWarning))
			{
				MsgLog.LogWarningMessage(msg, msgID);
			}

		}

		public void LogWarningMessage(String msg, int msgID, Object o)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageWarning))
			{
				MsgLog.LogWarningMessage(msg, msgID, o);
			}

		}

		public void LogErrorMessage(String msg)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageError))
			{
				MsgLog.LogErrorMessage(msg);
			}
		}

		public void LogErrorMessage(String msg, int msgID)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageError))
			{
				MsgLog.LogErrorMessage(msg, msgID);
			}
		}

		public void LogErrorMessage(String msg, int msgID, Object o)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageError))
			{
				MsgLog.LogErrorMessage(msg, msgID, o);
			}

		}

		public void LogMaintenanceMessage(String msg, int msgID, Object o)
		{
			if (IsNewMessage(msg, MessageType.StatusMessageMaintenance))
			{
				MsgLog.LogMaintenanceMessage(msg, msgID, o);
			}

		}

		public void LogMessage(String module, int msgType, String msg, int msgID)
		{
			if (IsNewMessage(msg, (MessageType)msgType))
			{
				MsgLog.LogMessage(module, msgType, msg, msgID);
			}

		}

		public void LogMessageByID(String messageID, int msgType, String fixedText, String variableText, int msgID)
		{
			// The filter key joins the ID with both texts, so the same ID with different variable
			// text is logged again. Example: ID "E1", fixed "Disk", variable "C" gives the key
			// "E1DiskC".
			if (IsNewMessage(messageID + fixedText + variableText, (MessageType)msgType))
			{
				// GetCallingAssembly is evaluated inside this method, so it names the assembly
				// whose code called LogMessageByID.
				MsgLog.LogMessageByID(messageID, System.Reflection.Assembly.GetCallingAssembly().GetName().Name, msgType, fixedText, variableText, msgID);
			}
		}

		/// <summary>
		/// Records the text as a side effect: true means it was absent and has now been added, so
		/// two calls with the same text return true, then false. Contains compares by string
		/// equality, so texts that differ only in case count as different.
		/// </summary>
		private bool IsNewMessage(String msg, MessageType messageType)
		{
			List<string> list;
			allMessageLists.TryGetValue(messageType, out list);
			if (!list.Contains(msg))
			{
				list.Add(msg);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Acknowledging a message does not make its text loggable again; only deletion does.
		/// </summary>
		public void NotifyMessageAcknowledged(IStatusMessage pIStatusMessage)
		{
		}

		public void NotifyMessageDeleted(IStatusMessage pIStatusMessage)
		{
			CheckMessage(pIStatusMessage);
		}

		public void NotifyNewMessage(IStatusMessage pIStatusMessage)
		{

		}

		private void CheckMessage(IStatusMessage pIStatusMessage)
		{
			// With a message, only its own text is removed from the list of its type. With null,
			// every type whose unacknowledged count at the logger is zero has its list cleared
			// entirely.
			if (pIStatusMessage != null)
			{
				// Delete from list:
				DeleteFromList((MessageType)pIStatusMessage.Type, pIStatusMessage.MessageText);
			}
			else
			{
				// Lazy, but better safe than sorry:
				CheckMessageCounter(MessageType.StatusMessageDebug);
				CheckMessageCounter(MessageType.StatusMessageError);
				CheckMessageCounter(MessageType.StatusMessageSystemAlarm);
				CheckMessageCounter(MessageType.StatusMessageOperationalAlarm);
				CheckMessageCounter(MessageType.StatusMessageWarning);
				CheckMessageCounter(MessageType.StatusMessageInformation);
				CheckMessageCounter(MessageType.StatusMessageMaintenance);
			}

		}

		private void DeleteFromList(MessageType messageType, string message)
		{
			List<string> list;
			allMessageLists.TryGetValue(messageType, out list);
			// A null text clears the whole list for the type; CheckMessageCounter relies on this
			// to empty it.
			if (message == null)
			{
				list.Clear();
				return;
			}
			// Remove takes out only the first match, which is enough because IsNewMessage never
			// adds the same text twice.
			if (list.Contains(message))
			{
				list.Remove(message);
			}
		}

		private void CheckMessageCounter(MessageType messageType)
		{
			int ret;
			// Reads how many messages of this type are not yet acknowledged; when none remain, all
			// of the type's recorded texts are forgotten.
			statusMessageLogger.GetMessageCountNotAcknowledged((uint)messageType, null, out ret);
			if (ret == 0)
			{
				DeleteFromList(messageType, null);
			}
		}

	}
}
