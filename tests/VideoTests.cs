using System;
using System.IO;
using Xunit;

namespace AVControl.Tests
{
    public class VideoTests : AddInTest
    {
        /// <summary>
        /// Cable with no channel makes the cable source, 0, primary; AuxIn1 with channel 2 makes
        /// source 2, S-Video2, primary.
        /// </summary>
        [Theory]
        [InlineData("Cable", -1, 0)]
        [InlineData("AuxIn1", 2, 2)]
        public void VideoSetupMarksMediaCentersSourcePrimaryAndLoadsTheAssignments(string tuningSpace, int channel, int primary)
        {
            Tuner(tuningSpace, channel);
            // A saved assignment for Composite1, which the test expects as source 3, the only
            // source with a channel set.
            Reg.SetRegString(Settings, "Composite1", "Channel 7");
            AVControl avc = Launch();

            avc.GoVideo();

            Assert.Equal(primary == 0, avc.IsCablePrimary());
            Assert.Equal(primary == 2, avc.IsSVid2Primary());
            Assert.Equal("PRIMARY", Reg.GetRegString(Settings, primary == 0 ? "Cable" : "S-Video2"));
            for (int source = 0; source < 5; source++)
            {
                Assert.Equal(source != primary, avc.IsNotPrimary(source));
                Assert.Equal(source == 3, avc.IsChannelSet(source));
            }
            Assert.Equal("Channel 7", avc.comp1Channel);
            // An input with nothing saved reads NONE.
            Assert.Equal("NONE", avc.comp2Channel);
            Assert.Equal("To change your primary video source, go to TV Signal Setup in the Settings menu.", avc.channelAssignmentString[primary]);
            Assert.Equal("Enter a channel assignment for COMPOSITE 1 input:", avc.comp1ChannelAssign);
        }

        [Fact]
        public void ChannelAssignmentStoresChannelsOneTo999OrNoneAndNothingElse()
        {
            Tuner("Cable", -1);
            AVControl avc = Launch();
            avc.GoVideo();

            // The fourth flag picks S-Video1.
            avc.SetChannelAssignment("12", false, false, false, true, false);
            Assert.Equal("Channel 12", avc.svideo1Channel);
            Assert.Equal("Channel 12", Reg.GetRegString(Settings, "S-Video1"));
            // Zero, four digits and text are refused and leave both the field and the stored value
            // unchanged; -1 then clears the assignment to NONE.
            foreach (string refused in new[] { "0", "1000", "abc" })
            {
                avc.SetChannelAssignment(refused, false, false, false, true, false);
                Assert.Equal("Channel 12", avc.svideo1Channel);
                Assert.Equal("Channel 12", Reg.GetRegString(Settings, "S-Video1"));
            }
            avc.SetChannelAssignment("-1", false, false, false, true, false);
            Assert.Equal("NONE", Reg.GetRegString(Settings, "S-Video1"));

            // UpdateChannel appends a digit only while the entry has fewer than three, and clear
            // drops the last digit; an empty entry stays empty.
            Assert.Equal("123", avc.UpdateChannel("12", "3"));
            Assert.Equal("123", avc.UpdateChannel("123", "4"));
            Assert.Equal("12", avc.UpdateChannel("123", "clear"));
            Assert.Equal("", avc.UpdateChannel("", "clear"));
        }

        [Fact]
        public void SetComposite2RoutesTheCrossbarToItsPinsAndAVChooseUpRoutesItBack()
        {
            Tuner("Cable", -1);
            AVControl avc = Launch();
            avc.GoVideo();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                avc.SetComposite2();
                avc.AVChooseUp();
                avc.GoVideo();
            }
            finally
            {
                Console.SetOut(console);
            }

            // Input 3 is the second composite video input and 8 its related audio line (3 + 5);
            // AVChooseUp stops playback and routes back to the tuner, 0 and 5, which matters
            // because the card keeps its routing for the whole run. The last entry is empty
            // because the output ends with a newline.
            Assert.Equal(new[] {
                "PlayMedia 4",
                "Crossbar: output 0 routed to input 3",
                "Crossbar: output 1 routed to input 8",
                "PlayRate 0",
                "Crossbar: output 0 routed to input 0",
                "Crossbar: output 1 routed to input 5",
                "" }, output.ToString().Split('\n'));
            AssertShown("VideoSetup");
        }
    }
}
