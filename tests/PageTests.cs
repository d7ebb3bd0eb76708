/*
 * Checks the pages the add-in opens: the first page at launch, moving between pages and back, and
 * that every page's markup names only members that AVControl has.
 */
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace AVControl.Tests
{
    public class PageTests : AddInTest
    {
        [Fact]
        public void LaunchOpensTheAudioPageAndWritesTunerPresent()
        {
            Launch();

            AssertShown("AudioControl");
            // With the registry emptied and no tuner setting written, no tuner is expected, stored
            // as 0.
            Assert.Equal(0, Reg.GetRegDWORD(Settings, "TunerPresent"));
            Assert.Empty(Host.MediaCenterEnvironment.Output);
        }

        [Fact]
        public void PageMethodsOpenTheirPagesAndGoBackReturns()
        {
            Tuner("Cable", -1);
            AVControl avc = Launch();

            avc.GoAVChoose();
            AssertShown("AVChoose");
            avc.GoVideo();
            AssertShown("VideoSetup");
            avc.GoBack();
            avc.GoAudio();
            AssertShown("AudioControl");
            avc.GoAudioLabels();
            AssertShown("Labels");
            avc.GoBack();
            avc.GoAudioDevices();
            AssertShown("DeviceAssignment");
            avc.GoBack();
            // From the audio page, AudioMainGoBack is expected to lead back to AVChoose.
            avc.AudioMainGoBack();
            AssertShown("AVChoose");
        }

        [Fact]
        public void EveryMemberThatAPageCallsIsAPublicMemberOfAVControl()
        {
            ResourceManager pages = new ResourceManager("AVControl.Resources", typeof(AVControl).Assembly);
            // Each "[AVControl.Name" in a page's markup must match a public member, so a renamed
            // member that a page still names fails here.
            foreach (string page in new[] { "AudioControl", "AVChoose", "Labels", "DeviceAssignment", "VideoSetup" })
                foreach (Match member in Regex.Matches(pages.GetString(page), @"\[AVControl\.(\w+)"))
                    Assert.True(typeof(AVControl).GetMember(member.Groups[1].Value).Length > 0, page + ": " + member.Value);
        }
    }
}
