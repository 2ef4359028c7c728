using System;
using NLog;
using NLog.Targets;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
	/// <summary>
	/// User log target for NLog. Forwards the log messages to MsgLog.
	/// </summary>
	[Target("MsgLog")]
	public sealed class MsgLogTarget : TargetWithLayout
	{
		/// <summary>
		/// Standard constructor used by NLog.
		/// </summary>
		public MsgLogTarget()
		{
			// Host defaults to "localhost" and is not used when writing.
			this.Host = "localhost";
		}

		/// <summary>
		/// Gets or sets the identification of the host process (machine name).
		/// </summary>
		/// <docgen category='Payload Options' order='10' />
		public string Host { get; set; }
		

		/// <summary>Send the log messages to the MsgLog.</summary>
		/// <param name="logEvent">Logging event to be written out.</param>
		protected override void Write(LogEventInfo logEvent) 
		{
			SendMessage(logEvent.FormattedMessage, logEvent.Level);
		}

		private void SendMessage(String message, LogLevel level)
		{
			// Fatal goes to the error log and Trace to the maintenance log; any other level is
			// dropped.
			if(level == LogLevel.Debug)
			{
				MsgLog.LogDebugMessage(message);
			}
			else if(level == LogLevel.Error)
			{
				MsgLog.LogErrorMessage(message);
			}
			else if(level == LogLevel.Fatal)
			{
				MsgLog.LogErrorMessage(message);
			}
			else if(level == LogLevel.Info)
			{
				MsgLog.LogInfoMessage(message);
			}
			else if(level == LogLevel.Trace)
			{
				MsgLog.LogMaintenanceMessage(message);
			}
			else if(level == LogLevel.Warn)
			{
				MsgLog.LogWarningMessage(message);
			}
		}

	}
}
