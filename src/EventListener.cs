/*
 * Keeps the ID of the latest schedule change reported to OnScheduleEventStateChanged in a static
 * field, which GetScheduleRequest later looks up so it can log that event's start and end times.
 */
using Microsoft.MediaCenter.TV.Scheduling;

namespace ManagedWMCPlugIn
{
    class EventListener
    {
        static string listenEventID = "";

        public static void GetScheduleRequest()
        {
            try
            {
                EventSchedule es = new EventSchedule();
                ScheduleEvent se = es.GetScheduleEventWithId(listenEventID);

                ErrorLog.Message("Event ID: " + listenEventID);
                ErrorLog.Message("se.StartTime: " + se.StartTime.ToString());
                ErrorLog.Message("se.EndTime: " + se.EndTime.ToString());
            }
            catch (System.Exception e)
            {
                // No event changed yet, or the event is gone.
                ErrorLog.Message("GetScheduleRequest() - " + e.Message);
            }
        }

        public void OnScheduleEventStateChanged(object sender, ScheduleEventChangedEventArgs e)
        {
            int n = e.Changes.Length;
            for (int i = 0; i < n; i++)
            {
                // Each pass overwrites the field, so after a batch only the last change's ID is
                // kept.
                listenEventID = e.Changes[i].ScheduleEventId;
            }
        }
    }
}
