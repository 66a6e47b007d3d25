using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.MediaCenter.TV.Epg;
using Microsoft.MediaCenter.TV.Scheduling;

namespace ManagedWMCPlugIn
{
    /// <summary>
    /// Debug-only twin of ErrorLog; with the Conditional attribute, calls compile away entirely in
    /// builds without DEBUG.
    /// </summary>
    public class Trace
    {
        [Conditional("DEBUG")]
        public static void Message(string traceMessage)
        {
            string myTraceMessage;

            StreamWriter sw = File.AppendText(ManagedWMCRecordClass.strLogFolder + @"\WMCDebugLog.txt");

            try
            {
                myTraceMessage = string.Format("{0:G}: {1}.", DateTime.Now,traceMessage);
                sw.WriteLine(myTraceMessage);
            }
            finally
            {
                sw.Close();
            }
        }
    }
}


namespace ManagedWMCPlugIn
{
    /// <summary>
    /// Marshalled to the unmanaged wrapper, so the string fields travel as BSTRs and the field
    /// order and types must match what the wrapper expects.
    /// </summary>
    public struct ManageDllSIFI        // this struct is used to get & set values for schedules
    {
         [MarshalAs(UnmanagedType.BStr)] public string title;                // program title
         [MarshalAs(UnmanagedType.BStr)] public string shortDesc;            // program short description
         /// <summary>
         /// ComputeTime reads fixed character offsets from this string, so it must keep exactly
         /// this layout and length.
         /// </summary>
         [MarshalAs(UnmanagedType.BStr)] public string utcStartTimeRec;      // "YYYY-MM-DDThh:mm:ssZ" eg. "2009-03-10T16:00:00Z"
         [MarshalAs(UnmanagedType.BStr)] public string requestIDstr;         // unique scheduling ID
         [MarshalAs(UnmanagedType.BStr)] public string channelPositionStr;   // TV channel position in the Guide
         public int chID;       		// scheduled channel ID
	     public int tvUID;      		// unknown
         public int duration;           // scheduled duration in minutes
	     public int qualityLevel1;      // scheduled recording quality
    } 

    public interface _IManagedWMCRecordClass
    {
        int ManagedRecorderInterfaceInitiating(int nID, string strBaseFolderName);
        void GetWMCTVChannelList(ref string[] lstWMCTVChannelIDs, ref int nNumOfWMCChannels);
        int ScheduleRecord(ref ManageDllSIFI objDllSIFI);
        void DeleteSchedule(string strRequestID);
        void GetWMCScheduleEvents();
        void GetListOfSchedule(ref ManageDllSIFI[] lstWMCSchedules);
        void GetScheduleRequest();
        void SetBranoTraGuideWndHandle(long dwMsgHandler, int msg);
        void AllowSchedulesOverlapping(bool bAllowOverlapping);
        int ManagedRecorderInterfaceShutingDown();
        int PersonalFolderName(string strBaseFolderName);
    }

    /// <summary>
    /// Wraps the Media Center scheduler and lineup for the guide application;
    /// ManagedRecorderInterfaceInitiating must run first or the scheduler and lineup fields stay
    /// null.
    /// </summary>
    public class ManagedWMCRecordClass : _IManagedWMCRecordClass, IDisposable
    {
          private const string baseAppName = "BranoTra";

          //Custom Error Codes (PIA error codes are greater than 281005000)
         private const int WMC_GUIDE_SUCCESS = 0;
         /// <summary>
         /// Plug-in codes start above 281005000 so the wrapper can tell them from the platform's
         /// own error codes.
         /// </summary>
         private const int WMC_GUIDE_ERROR_UNKNOWNERRINSIDERECORDER = 281005001;
         private const int WMC_GUIDE_ERROR_RECORDCOLLISION = 281005002;
         private const int WMC_GUIDE_ERROR_UNKNOWNCHANNEL = 281005003;
         private const int WMC_CUSTOM_ERROR_ALLPROGRAMSINPAST = 281010700;
         private const int WMC_CUSTOM_ERROR_ALREADYSCHEDULED = 281010701;
         private const int WMC_CUSTOM_ERROR_CONFLICTNOTSCHEDULED = 281010702;
         private const int WMC_CUSTOM_ERROR_EXCEEDEDMAXREQUESTS = 281010703;
         private const int WMC_CUSTOM_ERROR_EXPIRED = 281010704;
         private const int WMC_CUSTOM_ERROR_GUIDENOTCONFIGURED = 281010705;
         private const int WMC_CUSTOM_ERROR_NOCONFIGUREDRESOURCE = 281010706;
         private const int WMC_CUSTOM_ERROR_NOTFOUND = 281010707;
         private const int WMC_CUSTOM_ERROR_SCHEDULED = 281010708;
         private const int WMC_CUSTOM_ERROR_SCHEDULEDNOCONFLICT = 281010709;
         private const int WMC_CUSTOM_ERROR_RECORDC2RNOTFOUND = 281010710;
         private const int WMC_CUSTOM_ERROR_EVENTSCHEDULEEXCEPTION = 281010711;
         private const int WMC_CUSTOM_ERROR_LINEUPEXCEPTION = 281010712;
         private const int WMC_CUSTOM_ERROR_RECORDXMLNOTFOUND = 281010713;
         private const int WMC_CUSTOM_ERROR_CREATESCHEDULEEXCEPTION = 281010714;
         private const int WMC_CUSTOM_ERROR_SCHEDULEEVENTEXCEPTION = 281010715;
         private const int WMC_CUSTOM_ERROR_SCHEDULEOVERLAP = 281010716;
         private const int WMC_CUSTOM_ERROR_USERDISABLED = 281010717;
         private const int WMC_CUSTOM_ERROR_TUNERNOTCONFIGURED = 281010718;
         private const int WMC_CUSTOM_ERROR_CLICKTORECORDEXCEPTION = 281010719;

        /// <summary>
        /// Static and shared by ErrorLog and Trace, so setting the folder on any instance moves the
        /// logs for the whole process.
        /// </summary>
        public static string strLogFolder = "";

        private EventSchedule m_objEvScheduler;
        private Lineup m_objLineup;

	    //### SEND MESSAGE TO refresh EVENTS IN SOURCE APP ### 
	    [DllImport("user32.dll", EntryPoint = "PostMessage")]
	    public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
	    /// <summary>
	    /// Window handle stored as a long so a 64-bit handle survives the interop call; zero means
	    /// no window has registered and no refresh is posted.
	    /// </summary>
	    private long m_BranoTraGuideMsgHandler = 0;
	    private int m_BranoTra_msg = 0;
	    //################################


        private int m_InterfaceID = 0;
        private string m_strEvID = "";
        /// <summary>
        /// Nothing shown sets this to true, so the IsOccurring branch of the change handler stays
        /// inactive and only HasOccurred triggers a refresh.
        /// </summary>
        private bool m_bFirstRequest = false;
        private string m_AppDataPathRecordXML = "";
        private bool m_bAllowOverlap = false;

        public ManagedWMCRecordClass()
        {
            m_objEvScheduler = null;
            m_objLineup = null;
            
            // Defaults to the APPDATA folder; PersonalFolderName can later replace it with a
            // caller-chosen folder.
            strLogFolder = GetAppDataPath();
            m_AppDataPathRecordXML = strLogFolder + @"\record.xml";
        }
        //### Event handling
        protected void OnScheduleEventStateChanged(object sender, ScheduleEventChangedEventArgs e)
        {
            int n = e.Changes.Length;

            for (int i = 0; i < n; i++)
            {
                // Saved for GetScheduleRequest, which reads the id of the last changed event.
                m_strEvID = e.Changes[i].ScheduleEventId;

                // The guide is only told to refresh when a recording finishes, or when it starts
                // if m_bFirstRequest is set.
                if ((m_bFirstRequest && e.Changes[i].NewState.Equals(ScheduleEventStates.IsOccurring)) || e.Changes[i].NewState.Equals(ScheduleEventStates.HasOccurred))
                {
                    ErrorLog.Message("Event ID: " + m_strEvID);
                    ErrorLog.Message("m_objEvScheduler : " + m_objEvScheduler.ToString());

                    ScheduleEvent se = m_objEvScheduler.GetScheduleEventWithId(m_strEvID);

                    ErrorLog.Message("PreviousState: " + e.Changes[i].PreviousState.ToString());
                    ErrorLog.Message("NewState: " + e.Changes[i].NewState.ToString());

                    //Send Message to refresh all events in source application
                    if (m_BranoTraGuideMsgHandler != 0)
                        PostMessage((IntPtr)m_BranoTraGuideMsgHandler, m_BranoTra_msg, m_InterfaceID, 1); 
                }
            }
        }
        //###

        //### PRIVATE FUNCTIONS ### 
        ///<summary>
        ///    Initiating Recorder Interface -- int interfaceID, string strBaseFolderName
        ///    @description  :   this function is used to initiate variables for recording process. It initiates eventschedule and lineup variables for further process.
        ///    @arg1           :   int interfaceID -- id passed back with refresh messages
        ///    @arg2           :   string strBaseFolderName -- folder for log and record files
        ///    @output         :	send appropriate code to the wrapper
        ///</summary> 
        public int ManagedRecorderInterfaceInitiating(int interfaceID, string strBaseFolderName)
        {
            try
            {
                // Set the folder before creating the scheduler so any failure below is logged in
                // the caller's folder.
                this.PersonalFolderName(strBaseFolderName);

                m_InterfaceID = interfaceID;
                m_objEvScheduler = new EventSchedule();
                m_objEvScheduler.ScheduleEventChanged += OnScheduleEventStateChanged;
                m_objLineup = new Lineup();
            }
            catch (System.Runtime.InteropServices.COMException cEx)
            {
                string strINFO = "ManagedRecorderInterfaceInitiating(): COMException - " + cEx.Message;
                ErrorLog.Message(strINFO);
                return WMC_GUIDE_ERROR_UNKNOWNERRINSIDERECORDER;
            }
            catch (Exception e)
            {
                string strINFO = "ManagedRecorderInterfaceInitiating() - " + e.Message;
                ErrorLog.Message(strINFO);
                return WMC_GUIDE_ERROR_UNKNOWNERRINSIDERECORDER;
            }

            return WMC_GUIDE_SUCCESS;
        }

        //### IManagedWMCRecordClass INTERFACE ### 
        public void Dispose()
        {
        }

        /// <summary>
        /// An empty name keeps the current folder, so callers can pass an empty string to keep the
        /// APPDATA default.
        /// </summary>
        public int PersonalFolderName(string strBaseFolderName)
        {
            if (!strBaseFolderName.Equals(""))
            {
                strLogFolder = strBaseFolderName;
                m_AppDataPathRecordXML = strLogFolder + @"\record.xml";
            }

            return WMC_GUIDE_SUCCESS;
        }

        public void AllowSchedulesOverlapping(bool bAllowOverlapping)
        {
            m_bAllowOverlap = bAllowOverlapping;
        }

        ///<summary>
        ///    Check for Number -- string value
        ///    @description  :   Check if a string is number
        ///    @arg1           :   string -- string whose number is to be checked
        ///    @output         :	true if string is number
        ///</summary> 
        static bool IsNumber(string value)
        {
            int i;
            return int.TryParse(value, out i);
        }
        ///<summary>
        ///    Get Scheduled records -- ManageDllSIFI[] lstWMCSchedules
        ///    @description  :   this function is used to get every recording info from EventSchedule and store each in a struct.
        ///    @arg1           :   ManageDllSIFI[] lstWMCSchedules -- array in which recorded info has to be stored
        ///    @output         :	None
        ///</summary> 
        public void GetListOfSchedule(ref ManageDllSIFI[] lstWMCSchedules)
        {
            try
            {
                //Retrieve all events in 2 days
                DateTime currentTime = DateTime.Now;
                DateTime endTime = currentTime.AddDays(2);

                //    Retrieve those events that will occur
                ScheduleEventStates states = ScheduleEventStates.WillOccur;

                //    Retrieve all schedule events in 2 days that will occur from WMC
                ICollection<ScheduleEvent> scheduleEvents = m_objEvScheduler.GetScheduleEvents(currentTime, endTime, states);

                //    Retrieve all schedule record requests from WMC
                ICollection<ScheduleRequest> scheduleRequests = m_objEvScheduler.GetScheduleRequests();

                // Sized to the event count, so an empty schedule returns a zero-length array
                // rather than null.
                lstWMCSchedules = new ManageDllSIFI[scheduleEvents.Count];

                int i = 0;

                foreach (ScheduleEvent scheduleEvent in scheduleEvents)
                {
                    if (i < scheduleEvents.Count)
                    {
                        string strdata ="";

                        // this loop is for all scheduled records

                        strdata = scheduleEvent.GetExtendedProperty("ChannelID").ToString();
                        // A non-numeric channel property falls back to channel 1, so callers
                        // cannot tell a real channel 1 from an unreadable one.
                        if (IsNumber(strdata))
                            lstWMCSchedules[i].chID = Int32.Parse(strdata);
                        else
                            lstWMCSchedules[i].chID = 1;
                            
                        strdata = scheduleEvent.GetExtendedProperty("Quality").ToString();
                        if (IsNumber(strdata))
                            lstWMCSchedules[i].qualityLevel1 = Int32.Parse(strdata);
                        else
                            lstWMCSchedules[i].qualityLevel1 = 0;

                        lstWMCSchedules[i].title = scheduleEvent.GetExtendedProperty("Title").ToString();
                        lstWMCSchedules[i].tvUID = 0;
                        lstWMCSchedules[i].shortDesc = "Hello";
                        lstWMCSchedules[i].duration = (int)(scheduleEvent.EndTime - scheduleEvent.StartTime).TotalMinutes;
                        lstWMCSchedules[i].utcStartTimeRec = scheduleEvent.StartTime.ToUniversalTime().ToString("s") + "Z";

                        ScheduleRequest sreq = scheduleEvent.GetScheduleRequest();
                        lstWMCSchedules[i].requestIDstr = sreq.Id;

                        i++;
                    }
                }
            }
            catch (EventScheduleException eEx)
            {
                string strINFO = "GetListOfSchedule() - " + eEx.Message;
                ErrorLog.Message(strINFO);
            }
            catch (Exception e)
            {
                string strINFO = "GetListOfSchedule() - " + e.Message;
                ErrorLog.Message(strINFO);
            }
        }

        ///<summary>
        ///    Get TV Channel List -- string[] lstWMCTVChannelIDs
        ///    @description  :   this function is used to retreive the channel ids of the lineup and store them in an array.
        ///    @arg1           :   string[] lstWMCTVChannelIDs -- array in which channel ids are stored
        ///    @arg2           :   int nNumOfWMCChannels -- number of channels
        ///    @output         :	None;
        ///</summary> 
        public void GetWMCTVChannelList(ref string[] lstWMCTVChannelIDs, ref int nNumOfWMCChannels)
        {
            try
            {
                IDictionary<string, string> serviceIds = m_objLineup.GetServiceIds();

                ICollection<string> chIds = serviceIds.Keys;

                lstWMCTVChannelIDs = new string[chIds.Count];
                nNumOfWMCChannels = chIds.Count;

                int i = 0;

                foreach (string chId in chIds)
                {
                    if (i < chIds.Count)
                    {
                        lstWMCTVChannelIDs[i++] = chId;
                    }
                }
            }
            catch (Exception e)
            {
                string strINFO = "GetWMCTVChannelList() - " + e.Message;
                ErrorLog.Message(strINFO);
            }
        }

        ///<summary>
        ///    Get Schedule Request
        ///    @description  :   this function is used for test & debug purpose only which is not used while actual recording. It writes start and end time
        ///     of the last changed schedule event to the log.
        ///    @output         :	None
        ///</summary> 
        public void GetScheduleRequest()
        {
            try
            {
                ErrorLog.Message("GetScheduleRequest(m_objEvScheduler) : " + m_objEvScheduler.ToString());

                ScheduleEvent se = m_objEvScheduler.GetScheduleEventWithId(m_strEvID);
                ErrorLog.Message("se.StartTime: " + se.StartTime.ToString());
                ErrorLog.Message("se.EndTime: " + se.EndTime.ToString());
            }
            catch (Exception e)
            {
                // No event changed yet, or the event is gone.
                string strINFO = "GetScheduleRequest() - " + e.Message;
                ErrorLog.Message(strINFO);
            }
        }

        ///<summary>
        ///    Delete Schedule Request -- string strRequestID
        ///    @description  :   this function is used to remove the scheduled program
        ///    @arg1           :   string strRequestID -- Unique ID of the request
        ///    @output         :	None
        ///</summary> 
        public void DeleteSchedule(string strRequestID)
        {
            try
            {
                if (m_objEvScheduler != null)
                {
                    ICollection<ScheduleRequest> schRequests = m_objEvScheduler.GetScheduleRequests();

                    foreach (ScheduleRequest sreq in schRequests)
                    {
                        // Ids are compared by exact, case-sensitive match; an id with no match
                        // cancels nothing and reports nothing.
                        if (strRequestID.Equals(sreq.Id))
                        {
                            sreq.Cancel();
                            break;
                        }
                    }
                }
                else
                    m_objEvScheduler = new EventSchedule();
            }
            catch (System.Runtime.InteropServices.COMException cEx)
            {
                string strINFO = "DeleteSchedule() - COMException: " + cEx.Message;
                ErrorLog.Message(strINFO);
            }
            catch (EventScheduleException eEx)
            {
                string strINFO = "DeleteSchedule() - EventScheduleException: " + eEx.Message;
                // A fresh scheduler replaces the one that threw, so the next call starts from a
                // new instance.
                m_objEvScheduler = new EventSchedule();
                ErrorLog.Message(strINFO);
            }

            catch (Exception e)
            {
                string strINFO = "DeleteSchedule() - " + e.Message;
                ErrorLog.Message(strINFO);
            }
        }
        //### PRIVATE FUNCTIONS ### 
        public string GetAppDataPath()
        {
            string strAppDataPath = System.Environment.GetEnvironmentVariable("APPDATA");

            // Adds the separator only when missing, e.g. "C:\Users\x\AppData\Roaming" becomes
            // "C:\Users\x\AppData\Roaming\BranoTra".
            if (!strAppDataPath.EndsWith(@"\"))
                strAppDataPath += @"\";

            strAppDataPath += baseAppName;

            return strAppDataPath;
        }

        /// <summary>
        /// Maps the platform scheduling result to the wrapper's codes; any result not listed,
        /// including a conflict-free schedule, becomes the generic recorder error.
        /// </summary>
        private int ProcessScheduleResult(CreateScheduleRequestResult reqResult)
        {
            int nCode = WMC_GUIDE_SUCCESS;

            switch (reqResult)
            {
                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.OK:
                    nCode = WMC_GUIDE_SUCCESS;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ScheduledWithConflict:
                    nCode = WMC_CUSTOM_ERROR_SCHEDULED;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorAllProgramsInPast:
                    nCode = WMC_CUSTOM_ERROR_ALLPROGRAMSINPAST;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorAlreadyScheduled:
                    nCode = WMC_CUSTOM_ERROR_ALREADYSCHEDULED;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorConflictWouldNotBeScheduled:
                    nCode = WMC_CUSTOM_ERROR_CONFLICTNOTSCHEDULED;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorExceededMaxRequests:
                    nCode = WMC_CUSTOM_ERROR_EXCEEDEDMAXREQUESTS;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorExpired:
                    nCode = WMC_CUSTOM_ERROR_EXPIRED;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorGuideIsNotConfigured:
                    nCode = WMC_CUSTOM_ERROR_GUIDENOTCONFIGURED;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorNoConfiguredResource:
                    nCode = WMC_CUSTOM_ERROR_NOCONFIGUREDRESOURCE;
                break;

                case Microsoft.MediaCenter.TV.Scheduling.CreateScheduleRequestResult.ErrorNotFound:
                    nCode = WMC_CUSTOM_ERROR_NOTFOUND;
                break;

                default:
                    nCode = WMC_GUIDE_ERROR_UNKNOWNERRINSIDERECORDER;
                break;
            }

            return nCode;
        }

        /// <summary>
        /// Expects "YYYY-MM-DDThh:mm:ssZ": year at 0, month 5, day 8, hour 11, minute 14, second
        /// 17. A shorter string throws; a non-numeric field leaves its value unchanged.
        /// </summary>
        private void ComputeTime(string strUTCTime, ref int nYears, ref int nMonths, ref int nDays, ref int nHours, ref int nMins, ref int nSecs)
        {
            //Convert string time to date time
            if (IsNumber(strUTCTime.Substring(0, 4)))
                nYears = int.Parse(strUTCTime.Substring(0, 4));
            if (IsNumber(strUTCTime.Substring(5, 2)))
                nMonths = int.Parse(strUTCTime.Substring(5, 2));
            if (IsNumber(strUTCTime.Substring(8, 2)))
                nDays = int.Parse(strUTCTime.Substring(8, 2));

            if (IsNumber(strUTCTime.Substring(11, 2)))
                nHours = int.Parse(strUTCTime.Substring(11, 2));
            if (IsNumber(strUTCTime.Substring(14, 2)))
                nMins = int.Parse(strUTCTime.Substring(14, 2));
            if (IsNumber(strUTCTime.Substring(17, 2)))
                nSecs = int.Parse(strUTCTime.Substring(17, 2));
        }

        /// <summary>
        /// Returns an error code and sets bOverlapSchedule by reference; the flag is only ever set
        /// to true, so the caller must start it at false.
        /// </summary>
        private int IsScheduleOverlap(ManageDllSIFI objDllSIFI, ref bool bOverlapSchedule)
        {
            try
            {
                int nYears = 0;
                int nMonths = 0;
                int nDays = 0;
                int nHours = 0;
                int nMins = 0;
                int nSecs = 0;

                ComputeTime(objDllSIFI.utcStartTimeRec, ref nYears, ref nMonths, ref nDays, ref nHours, ref nMins, ref nSecs);

                // With the example "2009-03-10T16:00:00Z" and 30 minutes, the new slot is 16:00 to
                // 16:30 UTC.
                DateTime newStartTime = new DateTime(nYears, nMonths, nDays, nHours, nMins, nSecs, DateTimeKind.Utc);
                DateTime newEndTime = newStartTime.AddMinutes(objDllSIFI.duration);

                //Retrieve all events for whole UTC day, and past midnight as far as the new slot runs
                DateTime st = newStartTime.Date;
                DateTime et = st.AddHours(24).AddMinutes(objDllSIFI.duration);

                //    Retrieve those events that will occur or are occurring
                ScheduleEventStates states = ScheduleEventStates.WillOccur | ScheduleEventStates.IsOccurring;

                //    Retrieve all schedule events of the day in these states from WMC
                ICollection<ScheduleEvent> scheduleEvents = m_objEvScheduler.GetScheduleEvents(st, et, states);

                int k = 0;

                foreach (ScheduleEvent scheduleEvent in scheduleEvents)
                {
                    if (k < scheduleEvents.Count)
                    {
                        DateTime evStartTime = scheduleEvent.StartTime.ToUniversalTime();
                        DateTime evEndTime = scheduleEvent.EndTime.ToUniversalTime();

                        // Overlap means the same start, a start before an existing event that ends
                        // after that event begins, or a start inside an existing event, all in UTC. A
                        // new slot that ends exactly when another starts does not count.
                        if ( newStartTime.Equals(evStartTime) || (newStartTime < evStartTime && newEndTime > evStartTime) ||
                            (newStartTime > evStartTime && newStartTime < evEndTime) )
                        {
                            bOverlapSchedule = true;
                            break;
                        }
                        k++;
                    }
                }
            }
            catch (EventScheduleException eEx)
            {
                string strINFO = "IsScheduleOverlap() - " + eEx.Message;
                ErrorLog.Message(strINFO);
                return WMC_CUSTOM_ERROR_SCHEDULEOVERLAP;
            }
            catch (Exception e)
            {
                string strINFO = "IsScheduleOverlap() - " + e.Message;
                ErrorLog.Message(strINFO);
                return WMC_CUSTOM_ERROR_SCHEDULEOVERLAP;
            }

            return WMC_GUIDE_SUCCESS;
        }

        ///<summary>
        ///    Schedule Todays show -- ManageDllSIFI objDllSIFI
        ///    @description  :   this function start scheduling process for a program using the record.c2r template.
        ///    @arg1           :   ManageDllSIFI objDllSIFI -- record info structure
        ///    @output         :	send appropriate code to the wrapper
        ///</summary> 
        public int ScheduleRecord(ref ManageDllSIFI objDllSIFI)
        {
            int nErrorCode = WMC_GUIDE_SUCCESS;

            FileStream fs;
            XmlReader xmlRead;

            bool bChannelFound = false;

            try
            {
                // The overlap check runs before the template is opened, so a collision returns
                // without touching any file.
                if(!m_bAllowOverlap)
                {
                    bool bOverlap = false;
                    nErrorCode = IsScheduleOverlap(objDllSIFI, ref bOverlap); 
                    if (nErrorCode != WMC_GUIDE_SUCCESS)
                        return nErrorCode;
                    else
                        if (bOverlap)
                            return WMC_GUIDE_ERROR_RECORDCOLLISION;
                }


                // get path of the .exe & all path related task
                //
                string filename = "";


                // CodeBase is a file URI; its local path gives the assembly's folder, e.g. "C:\dir".
                filename = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                //length up to the position where exe can found to add record.c2r to open
                filename += @"\record.c2r";

                //start the recording process
                //
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // fs and xmlRead stay open past this block and are closed on each later exit path.
                xmlRead = XmlReader.Create(fs);
            }
            catch (Exception e)
            {
                string strINFO = "record.c2r could not be read + ex.Message = " + e.Message;
                ErrorLog.Message(strINFO);
                return WMC_CUSTOM_ERROR_RECORDC2RNOTFOUND;
            }

            try
            {
                //Convert from custom channels to WMC service ids
                IDictionary<string, string> serviceIds = m_objLineup.GetServiceIds();

                ICollection<string> chIds = serviceIds.Keys;

                // Only checks that the position is a lineup key; no mapping to a service id takes
                // place here.
                foreach (string chId in chIds)
                {
                    if (chId.Equals(objDllSIFI.channelPositionStr))
                    {
                        bChannelFound = true;
                        break;
                    }
                }

                if (!bChannelFound)
                {
                    fs.Close();
                    xmlRead.Close();
                    return WMC_GUIDE_ERROR_UNKNOWNCHANNEL;
                }
            }
            catch (EventScheduleException eEx)
            {
                fs.Close();
                xmlRead.Close();

                bChannelFound = false;

                string strINFO = "ScheduleRecord() EventScheduleException#1 + e.Message = " + eEx.Message;
                ErrorLog.Message(strINFO);

                return WMC_CUSTOM_ERROR_EVENTSCHEDULEEXCEPTION;
            }
            catch (LineupException lEx)
            {
                fs.Close();
                xmlRead.Close();

                string strINFO = "ScheduleRecord() LineupException#1 + e.Message = " + lEx.Message;
                ErrorLog.Message(strINFO);

                return WMC_CUSTOM_ERROR_LINEUPEXCEPTION;
            }

            XmlDocument objWriter = new XmlDocument();
            // Stops the template from pulling in external DTDs or entities while it loads.
            objWriter.XmlResolver = null;

            objWriter.Load(xmlRead);

            // Only the title is XML-escaped; the other substituted values go in as they are, and a
            // failed Replace or malformed result throws from here without being caught.
            objWriter.InnerXml = objWriter.InnerXml.Replace("PROGTITLE", System.Security.SecurityElement.Escape(objDllSIFI.title.ToString()));
            objWriter.InnerXml = objWriter.InnerXml.Replace("PROGDURATION", objDllSIFI.duration.ToString());
            objWriter.InnerXml = objWriter.InnerXml.Replace("QLEVEL", objDllSIFI.qualityLevel1.ToString());
            objWriter.InnerXml = objWriter.InnerXml.Replace("CHANNELNUM", objDllSIFI.channelPositionStr);
            objWriter.InnerXml = objWriter.InnerXml.Replace("PROGRAMTIME", objDllSIFI.utcStartTimeRec);

            // Without a configured path the filled request is written to the working directory,
            // and below it is read back as "Record.xml"; that name matches only on a
            // case-insensitive file system.
            if(m_AppDataPathRecordXML.Equals(""))
                objWriter.Save("record.xml");
            else
                objWriter.Save(m_AppDataPathRecordXML);

            // The template must be closed before the filled copy is reopened, because both may use
            // the same stream variables.
            fs.Close();
            xmlRead.Close();

            try
            {
                if(m_AppDataPathRecordXML.Equals(""))
                    fs = new FileStream("Record.xml", FileMode.Open, FileAccess.Read);
                else
                    fs = new FileStream(m_AppDataPathRecordXML, FileMode.Open, FileAccess.Read);
                
                xmlRead = XmlReader.Create(fs);
            }
            catch (Exception e)
            {
                string strINFO = "record.xml could not be read + e.Message = " + e.Message;
                ErrorLog.Message(strINFO);

                // If the FileStream constructor threw, xmlRead still refers to the template reader
                // closed earlier, and fs to its stream.
                xmlRead.Close();
                fs.Close();

                return WMC_CUSTOM_ERROR_RECORDXMLNOTFOUND;
            }
            ScheduleRequest schRequest = null;

            try
            {
                CreateScheduleRequestResult reqResult = m_objEvScheduler.CreateScheduleRequest(
                    xmlRead,
                    ConflictResolutionPolicy.UnscheduledRequestsWin,
                    baseAppName,
                    out schRequest);
                nErrorCode = ProcessScheduleResult(reqResult);
            }
            catch (Exception e)
            {
                string strINFO = "Exception from EventSchedule.CreateScheduleRequest() + e.Message = " + e.Message;
                ErrorLog.Message(strINFO);

                xmlRead.Close();
                fs.Close();

                return WMC_CUSTOM_ERROR_CREATESCHEDULEEXCEPTION;
            }

            xmlRead.Close();
            fs.Close();

            //Set ScheduleEvent data if it exists
            if (schRequest != null)
            {
                try
                {
                    // The new request id goes back to the caller through the ref struct, for a
                    // later DeleteSchedule.
                    objDllSIFI.requestIDstr = schRequest.Id;

                    ICollection<ScheduleEvent> scheduleEvents = schRequest.GetScheduleEvents();

                    foreach (ScheduleEvent scheduleEvent in scheduleEvents)
                    {
                    }
                }
                catch (Exception e)
                {
                    string strINFO = "Exception when getting ScheduleRequest information + e.Message = " + e.Message;
                    ErrorLog.Message(strINFO);

                    return WMC_CUSTOM_ERROR_SCHEDULEEVENTEXCEPTION;
                }
            }

            // The value from ProcessScheduleResult is returned even when scheduling failed and no
            // request was created.
            return nErrorCode;
        }

        ///<summary>
        ///    Get All Schedule Events
        ///    @description  :   this function writes the id of each schedule request and of its schedule events to the console.
        ///    @output         :	None
        ///</summary> 
        public void GetWMCScheduleEvents()
        {
            foreach (ScheduleRequest schRequest in m_objEvScheduler.GetScheduleRequests())
            {
                try
                {
                    Console.WriteLine("ScheduleRequest Id=" + schRequest.Id);

                    ICollection<ScheduleEvent> scheduleEvents = schRequest.GetScheduleEvents();

                    foreach (ScheduleEvent scheduleEvent in scheduleEvents)
                    {
                        Console.WriteLine("ScheduleEvent Id=" + scheduleEvent.Id);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception when getting ScheduleRequest information");
                    Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Set a zero handle to stop refresh messages to the guide window.
        /// </summary>
        public void SetBranoTraGuideWndHandle(long dwMsgHandler, int msg)
        {
            m_BranoTraGuideMsgHandler = dwMsgHandler;
            m_BranoTra_msg = msg;
        }

        ///<summary>
        ///    Managed Recorder Shuting Down
        ///    @output         :	send appropriate code to the wrapper
        ///</summary> 
        public int ManagedRecorderInterfaceShutingDown()
        {
            return WMC_GUIDE_SUCCESS;
        }
    }
}
