/*
 * Writes deployment messages and exception details to the Windows event log under one fixed source
 * name, printing to the console when that write fails. Every Write overload funnels into the
 * four-argument version, which supplies Information or Error as the entry type, the default event
 * id and category zero.
 */
using System;
using System.Diagnostics;

namespace EvveVex.SmartDeployment.Common.Logging
{
	public class DeploymentLog
	{
		#region Class Constants

		public const string SourceName = @"Smart Deployment";
		public const int DefaultEventId = 19900;

		#endregion

		#region Constructors

		/// <summary>
		/// Being protected, the constructor blocks direct instantiation but still allows
		/// subclassing; callers use the static members.
		/// </summary>
		protected DeploymentLog()
		{

		}

		#endregion

		#region Public Properties

		public static LogLevel LogLevel { get; set; }

		#endregion

		public static void Write(string message)
		{
			Write(message, LogEntryType.Information);
		}

		private static string GetExceptionText(Exception exception)
		{
			// Placeholder 0 is the newline, so the text is the message, a blank line, the type's
			// full name, a blank line, then the full ToString output.
			return string.Format("{1}{0}{0}{2}{0}{0}{3}", Environment.NewLine, exception.Message, exception.GetType().FullName, exception.ToString());
		}

		public static void Write(Exception exception)
		{
			Write(GetExceptionText(exception), LogEntryType.Error);
		}

		public static void Write(Exception exception, LogEntryType entryType)
		{
			Write(GetExceptionText(exception), entryType);
		}

		public static void Write(string message, Exception exception)
		{
			Write(string.Format("{1}{0}{2}", Environment.NewLine, message, GetExceptionText(exception)), LogEntryType.Error);
		}

		public static void Write(string message, Exception exception, LogEntryType entryType)
		{
			Write(string.Format("{1}{0}{2}", Environment.NewLine, message, GetExceptionText(exception)), entryType);
		}

		public static void Write(string message, LogEntryType entryType)
		{
			Write(message, entryType, DefaultEventId);
		}

		public static void Write(string message, LogEntryType entryType, int eventId)
		{
			Write(message, entryType, eventId, 0);
		}

		public static void Write(string message, LogEntryType entryType, int eventId, Int16 category)
		{
			try
			{
				// The cast maps LogEntryType to EventLogEntryType by numeric value.
				EventLog.WriteEntry(SourceName, message, (EventLogEntryType) entryType, eventId, category);
			}
			catch
			{
				// Any exception from the event log write is swallowed, and the same fields are
				// printed space-separated instead.
				Console.WriteLine("{0} {1} {2} {3} {4}", SourceName, message, (EventLogEntryType) entryType, eventId, category);
			}
		}

		public static void WriteConsole(string message)
		{
			Console.WriteLine(message);
		}
	}
}
