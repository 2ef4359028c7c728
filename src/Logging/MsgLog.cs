/*
 * Formats log messages and writes each one as a single Trace line whose category is the name of
 * its message type. Every overload ends in Write, which puts a non-zero message id in parentheses
 * in front and appends the context object's text in brackets. The entry points that take an int
 * message type cast that number straight to MessageType.
 */
using System;
using System.Diagnostics;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
	/// <summary>
	/// Writes log messages, with their message type as the category, to the System.Diagnostics.Trace listeners.
	/// It does not filter (see MsgLogFiltered) and never writes through NLog, since MsgLogTarget forwards NLog here.
	/// </summary>
	public static class MsgLog
	{
		public static void LogExMessage(String msg, Exception e, MessageType type, bool verbose)
		{
			// With verbose set, Exception.ToString adds the exception type, the stack trace and
			// inner exceptions; otherwise only the Message is added. For example, "Save failed"
			// with an IOException becomes "Save failed: <its message>".
			if (e != null)
				msg += ": " + (verbose ? e.ToString() : e.Message);
			// No id or context object can be passed here, so these messages never get the id
			// prefix.
			Write(type, msg, 0, null);
		}

		public static void LogDebugMessage(String msg) { LogDebugMessage(msg, 0, null); }
		public static void LogDebugMessage(String msg, int msgID) { LogDebugMessage(msg, msgID, null); }
		public static void LogDebugMessage(String msg, int msgID, Object o) { Write(MessageType.StatusMessageDebug, msg, msgID, o); }

		public static void LogInfoMessage(String msg) { LogInfoMessage(msg, 0, null); }
		public static void LogInfoMessage(String msg, int msgID) { LogInfoMessage(msg, msgID, null); }
		public static void LogInfoMessage(String msg, int msgID, Object o) { Write(MessageType.StatusMessageInformation, msg, msgID, o); }

		public static void LogWarningMessage(String msg) { LogWarningMessage(msg, 0, null); }
		public static void LogWarningMessage(String msg, int msgID) { LogWarningMessage(msg, msgID, null); }
		public static void LogWarningMessage(String msg, int msgID, Object o) { Write(MessageType.StatusMessageWarning, msg, msgID, o); }

		public static void LogErrorMessage(String msg) { LogErrorMessage(msg, 0, null); }
		public static void LogErrorMessage(String msg, int msgID) { LogErrorMessage(msg, msgID, null); }
		public static void LogErrorMessage(String msg, int msgID, Object o) { Write(MessageType.StatusMessageError, msg, msgID, o); }

		public static void LogMaintenanceMessage(String msg) { LogMaintenanceMessage(msg, 0, null); }
		public static void LogMaintenanceMessage(String msg, int msgID, Object o) { Write(MessageType.StatusMessageMaintenance, msg, msgID, o); }

		public static void LogMessage(String module, int msgType, String msg, int msgID)
		{
			// A number that MessageType does not define still casts, and its category then appears
			// as the number itself.
			Write((MessageType)msgType, module + ": " + msg, msgID, null);
		}

		public static void LogMessageByID(String messageID, String sourceAssemblyName, int msgType, String fixedText, String variableText, int msgID)
		{
			// The fixed and variable texts are joined with no separator. For example, ("E12",
			// "Nav", 3, "Lost fix: ", "GPS", 0) gives "Nav [E12] Lost fix: GPS".
			Write((MessageType)msgType, sourceAssemblyName + " [" + messageID + "] " + fixedText + variableText, msgID, null);
		}

		private static void Write(MessageType type, String msg, int msgID, Object o)
		{
			// An id of 0 means no id, so an id of 0 can never be shown. For example, Write(info,
			// "Ready", 7, obj) gives "(7) Ready [obj]".
			if (msgID != 0)
				msg = "(" + msgID + ") " + msg;
			if (o != null)
				msg += " [" + o + "]";
			// The category goes to the Trace listeners as a separate argument;
			// DefaultTraceListener, for example, writes it as "category: message".
			Trace.WriteLine(msg, type.ToString());
		}
	}
}
