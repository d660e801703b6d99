// System
using System;
using System.Diagnostics;
using System.Linq;
// Windows
using System.Windows.Forms;


namespace Data
{
    public static class cEventLog
    {
        public static void GetEntries(string serverName,string logName,int instanceId,DateTime startDate)
        {
            // The using block closes the handle to the named server's log when the query ends.
            using(EventLog eventLog = new EventLog(logName, serverName))
            {
                var events = eventLog.Entries;

                var logs = EventLog.GetEventLogs(serverName);

                // Entries with the given instance id from startDate on are sorted oldest first, so
                // LastOrDefault yields the newest one, or null when none match.
                var lastEntry = events.Cast<EventLogEntry>()
                              .Where(e => e.InstanceId == instanceId && e.TimeGenerated >= startDate)
                              .OrderBy(e => e.TimeGenerated).LastOrDefault();
            }
        }
    }
}
