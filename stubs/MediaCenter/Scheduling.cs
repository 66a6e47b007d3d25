// Stand-in for Media Center's scheduler (Microsoft.MediaCenter.TV.Scheduling): only the members the
// plug-in calls. One schedule store in memory is shared by the whole process, as the recorder's own
// database would be, and an event's state follows the clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace Microsoft.MediaCenter.TV.Scheduling
{
    [Flags]
    public enum ScheduleEventStates
    {
        WillOccur = 1,
        IsOccurring = 2,
        HasOccurred = 4
    }

    public enum ConflictResolutionPolicy
    {
        UnscheduledRequestsWin
    }

    public enum CreateScheduleRequestResult
    {
        OK,
        ScheduledWithConflict,
        ErrorAllProgramsInPast,
        ErrorAlreadyScheduled,
        ErrorConflictWouldNotBeScheduled,
        ErrorExceededMaxRequests,
        ErrorExpired,
        ErrorGuideIsNotConfigured,
        ErrorNoConfiguredResource,
        ErrorNotFound
    }

    public class EventScheduleException : Exception
    {
        public EventScheduleException(string msg) : base(msg)
        {
        }
    }

    public class ScheduleEventChange
    {
        public string ScheduleEventId;
        public ScheduleEventStates PreviousState;
        public ScheduleEventStates NewState;
    }

    public class ScheduleEventChangedEventArgs : EventArgs
    {
        public ScheduleEventChange[] Changes;
    }

    public class ScheduleEvent
    {
        private IDictionary<string, object> m_properties;
        private ScheduleRequest m_request;

        internal ScheduleEvent(ScheduleRequest request, DateTime startTime, DateTime endTime, IDictionary<string, object> properties)
        {
            Id = Guid.NewGuid().ToString();
            StartTime = startTime;
            EndTime = endTime;
            m_properties = properties;
            m_request = request;
        }

        public string Id { get; }
        public DateTime StartTime { get; }
        public DateTime EndTime { get; }

        internal ScheduleEventStates State
        {
            get
            {
                DateTime now = DateTime.UtcNow;
                if (now < StartTime)
                    return ScheduleEventStates.WillOccur;
                return now < EndTime ? ScheduleEventStates.IsOccurring : ScheduleEventStates.HasOccurred;
            }
        }

        public object GetExtendedProperty(string strName)
        {
            return m_properties[strName];
        }

        public ScheduleRequest GetScheduleRequest()
        {
            return m_request;
        }
    }

    public class ScheduleRequest
    {
        internal ScheduleEvent m_event;

        internal ScheduleRequest()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; }

        public ICollection<ScheduleEvent> GetScheduleEvents()
        {
            return new ScheduleEvent[] { m_event };
        }

        public void Cancel()
        {
            lock (EventSchedule.m_store)
                EventSchedule.m_store.Remove(this);
        }
    }

    public class EventSchedule
    {
        internal static readonly List<ScheduleRequest> m_store = new List<ScheduleRequest>();
        private static readonly object m_lookLock = new object();

        private Dictionary<string, ScheduleEventStates> m_lastStates = new Dictionary<string, ScheduleEventStates>();
        private Timer m_timer;

        public event EventHandler<ScheduleEventChangedEventArgs> ScheduleEventChanged;

        public EventSchedule()
        {
            foreach (ScheduleEvent se in StoredEvents())
                m_lastStates[se.Id] = se.State;

            m_timer = new Timer(CheckStates, null, 1000, Timeout.Infinite);
        }

        private static List<ScheduleEvent> StoredEvents()
        {
            List<ScheduleEvent> events = new List<ScheduleEvent>();
            lock (m_store)
            {
                foreach (ScheduleRequest request in m_store)
                    events.Add(request.m_event);
            }
            return events;
        }

        /// <summary>
        /// Raises ScheduleEventChanged with every stored event whose state changed since the last
        /// look, then looks again a second later. One look at a time in the process, so the handlers
        /// of different schedules never run at once.
        /// </summary>
        private void CheckStates(object state)
        {
            lock (m_lookLock)
            {
                List<ScheduleEventChange> changes = new List<ScheduleEventChange>();

                foreach (ScheduleEvent se in StoredEvents())
                {
                    ScheduleEventStates previous;
                    if (!m_lastStates.TryGetValue(se.Id, out previous))
                        previous = ScheduleEventStates.WillOccur;

                    ScheduleEventStates current = se.State;
                    if (current != previous)
                        changes.Add(new ScheduleEventChange { ScheduleEventId = se.Id, PreviousState = previous, NewState = current });
                    m_lastStates[se.Id] = current;
                }

                EventHandler<ScheduleEventChangedEventArgs> handler = ScheduleEventChanged;
                if (changes.Count > 0 && handler != null)
                    handler(this, new ScheduleEventChangedEventArgs { Changes = changes.ToArray() });
            }

            m_timer.Change(1000, Timeout.Infinite);
        }

        /// <summary>
        /// The stored events that overlap [start, end) and are in one of the given states.
        /// </summary>
        public ICollection<ScheduleEvent> GetScheduleEvents(DateTime start, DateTime end, ScheduleEventStates states)
        {
            DateTime utcStart = start.ToUniversalTime();
            DateTime utcEnd = end.ToUniversalTime();
            List<ScheduleEvent> events = new List<ScheduleEvent>();

            foreach (ScheduleEvent se in StoredEvents())
            {
                if (se.StartTime < utcEnd && se.EndTime > utcStart && (se.State & states) != 0)
                    events.Add(se);
            }
            return events;
        }

        public ICollection<ScheduleRequest> GetScheduleRequests()
        {
            lock (m_store)
                return new List<ScheduleRequest>(m_store);
        }

        public ScheduleEvent GetScheduleEventWithId(string strId)
        {
            foreach (ScheduleEvent se in StoredEvents())
            {
                if (se.Id == strId)
                    return se;
            }
            throw new EventScheduleException("no schedule event with id '" + strId + "'");
        }

        /// <summary>
        /// Reads a filled record.c2r template and stores one request with one event for it.
        /// </summary>
        public CreateScheduleRequestResult CreateScheduleRequest(XmlReader reader, ConflictResolutionPolicy policy, string strSource, out ScheduleRequest request)
        {
            DateTime startTime;
            int nDuration;
            string strChannel;
            IDictionary<string, object> properties = new Dictionary<string, object>();

            request = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);
                XmlElement record = (XmlElement)doc.SelectSingleNode("/clickToRecord/programRecord");

                startTime = DateTime.ParseExact(record.GetAttribute("startTime"), "yyyy-MM-dd'T'HH:mm:ss'Z'",
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                nDuration = int.Parse(record.GetAttribute("duration"));
                strChannel = record.GetAttribute("channel");
                properties["Title"] = record.GetAttribute("title");
                properties["ChannelID"] = strChannel;
                properties["Quality"] = record.GetAttribute("quality");
            }
            catch (Exception e)
            {
                throw new EventScheduleException("the schedule request could not be read: " + e.Message);
            }

            DateTime endTime = startTime.AddMinutes(nDuration);
            if (endTime <= DateTime.UtcNow)
                return CreateScheduleRequestResult.ErrorAllProgramsInPast;

            bool bConflict = false;
            lock (m_store)
            {
                foreach (ScheduleEvent se in StoredEvents())
                {
                    if (se.StartTime == startTime && strChannel.Equals(se.GetExtendedProperty("ChannelID")))
                        return CreateScheduleRequestResult.ErrorAlreadyScheduled;
                    if (se.StartTime < endTime && se.EndTime > startTime && se.State != ScheduleEventStates.HasOccurred)
                        bConflict = true;
                }

                request = new ScheduleRequest();
                request.m_event = new ScheduleEvent(request, startTime, endTime, properties);
                m_store.Add(request);
            }

            return bConflict ? CreateScheduleRequestResult.ScheduledWithConflict : CreateScheduleRequestResult.OK;
        }
    }
}
