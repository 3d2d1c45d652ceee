using System;
using System.Linq;
using Xunit;
using Settings = DVBLink_for_Outlook.Properties.Settings;

namespace DVBLink_for_Outlook.Tests
{
    /// <summary>Jobs 1 and 2: the start, the first sync and the periodic resync.</summary>
    public class SyncTests
    {
        [Fact]
        public void FirstFolderSwitchSyncsTheGuideIntoOneFolderAChannel()
        {
            using (var session = new AddInSession())
            {
                DateTime before = DateTime.UtcNow;
                session.Sync();

                var detectives = session.Appointments("BBC One").Single(a => a.Body.Contains("A body is found on the pier."));
                Assert.Equal("BBC One", detectives.Location);
                Assert.Equal(50, detectives.Duration);
                Assert.True(detectives.StartUTC > before);
                Assert.StartsWith("The Detectives", detectives.Subject);
                Assert.Contains("Jane Smith", detectives.Body);
                Assert.Contains("Drama", detectives.Categories);
                Assert.Equal("bbc1.uk", session.Property(detectives, "EpgChannelID"));
                Assert.False(string.IsNullOrEmpty(session.Property(detectives, "EpgProgramID")));
                session.WaitUntil(() => Settings.Default.LastSync >= before, "LastSync", 90);
            }
        }
    }
}
