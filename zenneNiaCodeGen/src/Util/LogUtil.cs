/*
 * Writes messages to the Windows event log, either alone or followed by an exception's message and
 * a stack trace. Each call creates and disposes its own EventLog, so calls share no state and need
 * no order.
 */
using System;
using System.Diagnostics;

namespace zenneNia.CodeGen.Util
{
    public class LogUtil
    {
        public static void EventLogMessage(string message)
        {
            using (EventLog eventLog = new EventLog { Source = "zenneNiaLinqToSqlGenerator" })
            {
                eventLog.WriteEntry(message);
            }
        }

        public static void EventLogMessage(string message, Exception innerException, string stackTrace)
        {
            // Uses a different Source from the one-argument overload. A null innerException leaves
            // an empty message line.
            using (EventLog eventLog = new EventLog())
            {
                eventLog.Source = "zenneNia";
                string exMessage = string.Empty;
                if(innerException != null)
                    exMessage = innerException.Message;

                // With message "Failed", inner message "Timeout" and trace "at X", the entry has
                // five lines: Failed, InnerException:, Timeout, Stack Trace:, at X.
                eventLog.WriteEntry(message + "\nInnerException:\n" + exMessage + "\nStack Trace:\n" + stackTrace);
            }
        }

    }
}
