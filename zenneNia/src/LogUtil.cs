using System.Diagnostics;

namespace zenneNia
{
    public class LogUtil
    {
        /// <summary>
        /// Logs a message to the Windows application event log, using the "zenneNia.Installer" source.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public static void EventLogMessage(string message)
        {
            using (EventLog log = new EventLog())
            {
                log.Source = "zenneNia.Installer";
                // If the source is not yet registered, WriteEntry registers it under the Application
                // log, which needs administrator rights.
                log.WriteEntry(message);
            }
        }
    }
}
