using System;
using System.IO;
using ManagedWMCPlugIn;
using Xunit;

// The schedule store and the log folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagedWMCPlugIn.Tests
{
    public class RecordClassTests
    {
        private string m_strFolder;
        private _IManagedWMCRecordClass m_objRecorder;

        /// <summary>
        /// Builds the record class as the wrapper does, on a fresh folder of its own.
        /// </summary>
        public RecordClassTests()
        {
            m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(m_strFolder);
            Environment.SetEnvironmentVariable("APPDATA", m_strFolder);

            m_objRecorder = new ManagedWMCRecordClass();
            Assert.Equal(0, m_objRecorder.ManagedRecorderInterfaceInitiating(1, m_strFolder));
        }

        [Fact]
        public void ChannelListGivesTheLineup()
        {
            string[] lstChannelIDs = null;
            int nNumOfChannels = 0;

            m_objRecorder.GetWMCTVChannelList(ref lstChannelIDs, ref nNumOfChannels);

            Assert.Equal(new[] { "2", "4", "7", "11" }, lstChannelIDs);
            Assert.Equal(4, nNumOfChannels);
        }
    }
}
