/*
 * Drives the plug-in's record class from the console. Each line of input makes one call, named by
 * the first field; the remaining fields are parsed to int, long or bool in the order that call
 * takes them. The result is printed. A call that throws, from a parse, a missing field or the
 * class itself, prints only the exception's message, and the loop goes on to the next line. Lines
 * are handled strictly in the order they arrive, all against one recorder instance.
 */
using System;
using System.Threading;
using ManagedWMCPlugIn;

namespace Example
{
    /// <summary>
    /// Plays the part of the guide application's unmanaged wrapper: reads one call a line from
    /// standard input, fields split by '|', makes it and prints what comes back.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // This one instance serves every line of input, so each call sees whatever the earlier
            // lines did to it.
            _IManagedWMCRecordClass objRecorder = new ManagedWMCRecordClass();
            string strLine;

            // Only the end of input stops the loop; "shutdown" ends the switch but not the
            // reading.
            while ((strLine = Console.ReadLine()) != null)
            {
                // A line with fewer fields than its call needs throws IndexOutOfRangeException,
                // and the catch prints it. An empty line splits into one empty field, which falls
                // to the default case and prints "unknown call: ".
                string[] fields = strLine.Split('|');

                try
                {
                    switch (fields[0])
                    {
                        case "init":
                            // For example, "init|1|somefolder" passes 1 and "somefolder" and
                            // prints the int the call returns.
                            Console.WriteLine(objRecorder.ManagedRecorderInterfaceInitiating(int.Parse(fields[1]), fields[2]));
                            break;
                        case "folder":
                            Console.WriteLine(objRecorder.PersonalFolderName(fields[1]));
                            break;
                        case "channels":
                            // Both values are passed by reference for the call to fill. The
                            // printed line is the count followed by the IDs separated by spaces,
                            // so two channels 2 and 4 give "2 2 4".
                            string[] lstChannelIDs = new string[0];
                            int nNumOfChannels = 0;
                            objRecorder.GetWMCTVChannelList(ref lstChannelIDs, ref nNumOfChannels);
                            Console.WriteLine(nNumOfChannels + " " + string.Join(" ", lstChannelIDs));
                            break;
                        case "schedule":
                            // The fields are title|start|duration|channel|quality, e.g.
                            // "schedule|News|2027-01-01T20:00:00Z|30|4|2". A title cannot contain
                            // '|', because that would shift every later field.
                            ManageDllSIFI objDllSIFI = new ManageDllSIFI();
                            objDllSIFI.title = fields[1];
                            objDllSIFI.utcStartTimeRec = fields[2];
                            objDllSIFI.duration = int.Parse(fields[3]);
                            objDllSIFI.channelPositionStr = fields[4];
                            objDllSIFI.qualityLevel1 = int.Parse(fields[5]);
                            // requestIDstr is read after the call because the object goes in by
                            // reference. The printed line is the return code followed by that ID.
                            Console.WriteLine(objRecorder.ScheduleRecord(ref objDllSIFI) + " " + objDllSIFI.requestIDstr);
                            break;
                        case "list":
                            ManageDllSIFI[] lstSchedules = new ManageDllSIFI[0];
                            objRecorder.GetListOfSchedule(ref lstSchedules);
                            // Prints one line per schedule, with nine fields joined by '|'.
                            foreach (ManageDllSIFI s in lstSchedules)
                                Console.WriteLine(string.Join("|", s.title, s.shortDesc, s.utcStartTimeRec, s.requestIDstr,
                                    s.channelPositionStr, s.chID, s.tvUID, s.duration, s.qualityLevel1));
                            break;
                        case "delete":
                            objRecorder.DeleteSchedule(fields[1]);
                            break;
                        case "overlap":
                            // bool.Parse accepts "true" or "false" in any letter case. Anything
                            // else throws FormatException, which the catch prints.
                            objRecorder.AllowSchedulesOverlapping(bool.Parse(fields[1]));
                            break;
                        case "window":
                            objRecorder.SetBranoTraGuideWndHandle(long.Parse(fields[1]), int.Parse(fields[2]));
                            break;
                        case "request":
                            objRecorder.GetScheduleRequest();
                            break;
                        case "events":
                            objRecorder.GetWMCScheduleEvents();
                            break;
                        case "wait":
                            // The argument is in seconds, so "wait|3" sleeps 3000 ms.
                            Thread.Sleep(int.Parse(fields[1]) * 1000);
                            break;
                        case "shutdown":
                            // The shutdown code is printed before Dispose. If the instance were
                            // not IDisposable, the cast would throw InvalidCastException, and the
                            // catch would print it.
                            Console.WriteLine(objRecorder.ManagedRecorderInterfaceShutingDown());
                            ((IDisposable)objRecorder).Dispose();
                            break;
                        default:
                            Console.WriteLine("unknown call: " + fields[0]);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failed call reaches the wrapper as an error; the guide goes on.
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
