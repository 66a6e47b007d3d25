/*
 * Tests the record class through the interface the wrapper uses. Each test gets a fresh temporary
 * folder, which is set as APPDATA and passed to initiation. The tests then check return codes, the
 * record.xml and WMCErrorLog.txt written into that folder, and what the listing calls give back.
 * Schedules made by one test stay visible to later ones, so start times come from NextSlot to keep
 * the tests apart.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ManagedWMCPlugIn;
using Xunit;

// The schedule store and the log folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagedWMCPlugIn.Tests
{
    public class RecordClassTests
    {
        /// <summary>
        /// Static because xUnit builds a new instance for each test, so the count keeps rising
        /// across the whole run and no two calls get the same hour.
        /// </summary>
        private static int m_nSlot = 0;

        private string m_strFolder;
        private _IManagedWMCRecordClass m_objRecorder;

        /// <summary>
        /// Builds the record class as the wrapper does, on a fresh folder of its own.
        /// </summary>
        public RecordClassTests()
        {
            m_strFolder = NewFolder();
            // Set before the record class is built, so anything it takes from APPDATA also points
            // at this test's folder.
            Environment.SetEnvironmentVariable("APPDATA", m_strFolder);

            m_objRecorder = new ManagedWMCRecordClass();
            // Every test starts only after initiation on its folder has returned 0.
            Assert.Equal(0, m_objRecorder.ManagedRecorderInterfaceInitiating(1, m_strFolder));
        }

        private static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>
        /// Each call takes an hour of its own tomorrow, so no test meets what another scheduled.
        /// </summary>
        private static string NextSlot()
        {
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with no zone, so "Z" is appended. The
            // pre-increment makes the first call 01:00:00Z tomorrow, the second 02:00:00Z, and
            // from the 24th call on the hours run into the following day.
            return DateTime.UtcNow.Date.AddDays(1).AddHours(++m_nSlot).ToString("s") + "Z";
        }

        private int Schedule(string strTitle, string strStart, string strChannel, int nDuration, out string strRequestID)
        {
            ManageDllSIFI objDllSIFI = new ManageDllSIFI();
            objDllSIFI.title = strTitle;
            objDllSIFI.utcStartTimeRec = strStart;
            objDllSIFI.duration = nDuration;
            objDllSIFI.channelPositionStr = strChannel;
            objDllSIFI.qualityLevel1 = 2;

            // requestIDstr is read back after the call, since the object goes in by reference.
            int nCode = m_objRecorder.ScheduleRecord(ref objDllSIFI);
            strRequestID = objDllSIFI.requestIDstr;
            return nCode;
        }

        private ManageDllSIFI[] ListOfSchedule()
        {
            // Starts from null, so whatever is returned is what the call assigned.
            ManageDllSIFI[] lstSchedules = null;
            m_objRecorder.GetListOfSchedule(ref lstSchedules);
            return lstSchedules;
        }

        /// <summary>
        /// The folder's log, empty while nothing has been logged there.
        /// </summary>
        private string Log(string strFolder)
        {
            string strLogFile = Path.Combine(strFolder, "WMCErrorLog.txt");
            return File.Exists(strLogFile) ? File.ReadAllText(strLogFile) : "";
        }

        [Fact]
        public void FailedCallIsLoggedInTheCallersFolderAndShutdownReturnsZero()
        {
            string strRequestID;

            // "2026-12" has no day or time. The test expects this error code and a log line, in
            // the folder given at initiation, that begins with the method name. Shutdown must
            // still return 0.
            Assert.Equal(281010716, Schedule("News", "2026-12", "4", 30, out strRequestID));
            Assert.Contains("IsScheduleOverlap() - ", Log(m_strFolder));
            Assert.Equal(0, m_objRecorder.ManagedRecorderInterfaceShutingDown());
        }

        [Fact]
        public void PersonalFolderNameMovesRecordAndLogAndAnEmptyNameKeepsTheFolder()
        {
            string strOther = NewFolder();
            string strRequestID;

            Assert.Equal(0, m_objRecorder.PersonalFolderName(strOther));
            // The empty name must succeed and leave the other folder in use, as the later asserts
            // show.
            Assert.Equal(0, m_objRecorder.PersonalFolderName(""));
            Assert.Equal(0, Schedule("News", NextSlot(), "4", 30, out strRequestID));
            // The successful schedule writes record.xml, and the failing one writes the log; both
            // must appear in the other folder and neither in the first.
            Assert.Equal(281010716, Schedule("News", "2026-12", "4", 30, out strRequestID));

            Assert.True(File.Exists(Path.Combine(strOther, "record.xml")));
            Assert.Contains("IsScheduleOverlap() - ", Log(strOther));
            Assert.False(File.Exists(Path.Combine(m_strFolder, "record.xml")));
        }

        [Fact]
        public void ChannelListGivesTheLineup()
        {
            string[] lstChannelIDs = null;
            int nNumOfChannels = 0;

            m_objRecorder.GetWMCTVChannelList(ref lstChannelIDs, ref nNumOfChannels);

            // The expected IDs are the channels of the lineup the tests run against: four
            // channels, in this order.
            Assert.Equal(new[] { "2", "4", "7", "11" }, lstChannelIDs);
            Assert.Equal(4, nNumOfChannels);
        }

        [Fact]
        public void ScheduleRecordFillsTheTemplateAndGivesARequestID()
        {
            string strStart = NextSlot();
            string strRequestID;

            // The '&' checks that the title is escaped in the record. The expected text fixes the
            // attribute order as title, duration, quality, channel, startTime.
            Assert.Equal(0, Schedule("Tom & Jerry", strStart, "7", 45, out strRequestID));
            Assert.False(string.IsNullOrEmpty(strRequestID));

            string strRecord = File.ReadAllText(Path.Combine(m_strFolder, "record.xml"));
            Assert.Contains("title=\"Tom &amp; Jerry\" duration=\"45\" quality=\"2\" channel=\"7\" startTime=\"" + strStart + "\"", strRecord);
        }

        [Fact]
        public void ListOfScheduleGivesWhatWasScheduled()
        {
            string strStart = NextSlot();
            string strRequestID;

            Assert.Equal(0, Schedule("Movie", strStart, "11", 50, out strRequestID));

            // Single throws unless exactly one listed schedule carries the ID. chID is compared as
            // the int 11, although the channel was passed as the string "11".
            ManageDllSIFI objSchedule = ListOfSchedule().Single(s => s.requestIDstr == strRequestID);
            Assert.Equal("Movie", objSchedule.title);
            Assert.Equal(11, objSchedule.chID);
            Assert.Equal(2, objSchedule.qualityLevel1);
            Assert.Equal(strStart, objSchedule.utcStartTimeRec);
            Assert.Equal(50, objSchedule.duration);
        }

        [Fact]
        public void DeleteScheduleTakesOnlyTheGivenRequestOffTheList()
        {
            string strRequestID;

            Assert.Equal(0, Schedule("Sport", NextSlot(), "2", 30, out strRequestID));

            // An unknown ID must neither throw nor remove anything.
            m_objRecorder.DeleteSchedule("no such request");
            Assert.Contains(ListOfSchedule(), s => s.requestIDstr == strRequestID);

            m_objRecorder.DeleteSchedule(strRequestID);
            Assert.DoesNotContain(ListOfSchedule(), s => s.requestIDstr == strRequestID);
        }

        [Fact]
        public void EndedRecordingIsLoggedAndItsTimesThenRequested()
        {
            // Started a minute ago, so it ends about two seconds from now.
            DateTime start = DateTime.UtcNow.AddSeconds(-58);
            // Drops the fraction of a second that the "s" format would lose, so the start written
            // to the log equals this value exactly.
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            string strRequestID;

            // Before any change there is no event to look up.
            m_objRecorder.GetScheduleRequest();
            // The failed lookup must leave a log line beginning with the method name.
            Assert.Contains("GetScheduleRequest() - ", Log(m_strFolder));

            Assert.Equal(0, Schedule("Ending", start.ToString("s") + "Z", "2", 1, out strRequestID));

            // Polls up to 60 times at 100 ms, about six seconds, for the end of the recording to
            // be logged.
            for (int i = 0; i < 60 && !Log(m_strFolder).Contains("NewState: HasOccurred"); i++)
                Thread.Sleep(100);
            Assert.Contains("NewState: HasOccurred", Log(m_strFolder));

            // The schedules of earlier tests log the same change within their next look.
            Thread.Sleep(1500);
            // After the change, the lookup must log the ended event's times.
            m_objRecorder.GetScheduleRequest();
            // DateTime concatenated into a string uses the current culture's default ToString. The
            // log is therefore expected to write these times in that same format.
            Assert.Contains("se.StartTime: " + start, Log(m_strFolder));
            Assert.Contains("se.EndTime: " + start.AddMinutes(1), Log(m_strFolder));
        }

        [Fact]
        public void ScheduleEventsWritesEachRequestAndItsEvents()
        {
            string strRequestID;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;

            Assert.Equal(0, Schedule("Quiz", NextSlot(), "4", 30, out strRequestID));

            // The call writes to the console, so output is captured here. The finally block
            // restores the console even when the call throws, so later tests still write to the
            // real console.
            Console.SetOut(output);
            try
            {
                m_objRecorder.GetWMCScheduleEvents();
            }
            finally
            {
                Console.SetOut(console);
            }
            // The request's line must be followed directly by a line for its event.
            Assert.Contains("ScheduleRequest Id=" + strRequestID + Environment.NewLine + "ScheduleEvent Id=", output.ToString());
        }

        [Fact]
        public void ScheduleRecordRefusesACollisionUnlessOverlapsAreAllowed()
        {
            string strStart = NextSlot();
            string strRequestID;

            Assert.Equal(0, Schedule("First", strStart, "2", 30, out strRequestID));
            // Same start on another channel: a collision, expected to give this code rather than
            // the duplicate case for the same channel.
            Assert.Equal(281005002, Schedule("Second", strStart, "4", 30, out strRequestID));

            // Across midnight, and on a machine east of UTC, where 20:00 UTC is the next local day.
            DateTime tomorrow = DateTime.UtcNow.Date.AddDays(1);
            string strLate = tomorrow.AddHours(20).ToString("s") + "Z";
            Assert.Equal(0, Schedule("Night", tomorrow.AddDays(1).ToString("s") + "Z", "2", 30, out strRequestID));
            // Night runs 00:00 to 00:30 on the day after tomorrow. Evening starts at 23:00
            // tomorrow and lasts 90 minutes, to 00:30, so it overlaps Night across midnight.
            Assert.Equal(281005002, Schedule("Evening", tomorrow.AddHours(23).ToString("s") + "Z", "4", 90, out strRequestID));

            // TZ is read by .NET on Unix once the cached zone data is cleared. Tokyo is UTC+9, so
            // 20:00 UTC falls at 05:00 local on the next day.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(0, Schedule("Late", strLate, "2", 30, out strRequestID));
                Assert.Equal(281005002, Schedule("Later", strLate, "4", 30, out strRequestID));
            }
            finally
            {
                // Unset and cleared again, so later tests run in the machine's own zone.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }

            m_objRecorder.AllowSchedulesOverlapping(true);
            // With overlaps allowed, the same colliding request is expected to give this different
            // code instead of the refusal.
            Assert.Equal(281010708, Schedule("Second", strStart, "4", 30, out strRequestID));
        }

        [Fact]
        public void ScheduleRecordRefusesAnUnknownChannelAndAProgramAlreadyOver()
        {
            string strRequestID;

            // Channel 99 is not in the lineup.
            Assert.Equal(281005003, Schedule("News", NextSlot(), "99", 30, out strRequestID));
            // The program started two hours ago and lasted 30 minutes, so it ended 90 minutes ago.
            Assert.Equal(281010700, Schedule("News", DateTime.UtcNow.AddHours(-2).ToString("s") + "Z", "4", 30, out strRequestID));
        }
    }
}
