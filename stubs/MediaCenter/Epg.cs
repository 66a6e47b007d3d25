// Stand-in for Media Center's lineup (Microsoft.MediaCenter.TV.Epg): only the members the plug-in
// calls. The channels come from lineup.txt beside this assembly, one "<channel> <serviceId>" a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.MediaCenter.TV.Epg
{
    public class LineupException : Exception
    {
        public LineupException(string msg) : base(msg)
        {
        }
    }

    public class Lineup
    {
        /// <summary>
        /// Reads lineup.txt on each call, so a changed or removed file is seen at once. CodeBase, not
        /// Location: a test runner may shadow-copy the assembly without its data files.
        /// </summary>
        public IDictionary<string, string> GetServiceIds()
        {
            string strFolder = Path.GetDirectoryName(new Uri(typeof(Lineup).Assembly.CodeBase).LocalPath);
            string strFile = Path.Combine(strFolder, "lineup.txt");

            if (!File.Exists(strFile))
                throw new LineupException("lineup not configured: " + strFile + " is missing");

            IDictionary<string, string> serviceIds = new Dictionary<string, string>();

            foreach (string strLine in File.ReadAllLines(strFile))
            {
                string[] fields = strLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2)
                    serviceIds[fields[0]] = fields[1];
            }

            return serviceIds;
        }
    }
}
