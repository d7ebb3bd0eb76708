/*
 * Drives the audio side of the add-in through its public members and checks each result three
 * ways: the members' own values, the card's levels read back through ControlLine with -1, and the
 * settings stored under Settings. Each test starts from the emptied registry and the devices list
 * that AddInTest sets, and Devices replaces that list for the launches after it.
 */
using Xunit;

namespace AVControl.Tests
{
    public class AudioTests : AddInTest
    {
        /// <summary>
        /// Suffix that the tests expect after each role name in the default devices list, as in
        /// "Microphone (High Definition Audio Device)".
        /// </summary>
        private const string DefaultDevice = " (High Definition Audio Device)";

        [Fact]
        public void LaunchFindsEachRolesDeviceSavedElseBySearchWordElseFirst()
        {
            // Only the speaker role has a saved name, Rear Speakers, so it should win over the
            // other outputs.
            Devices("render Digital Out", "render Front Speakers", "render Rear Speakers", "capture Mic Array", "capture Rear Line In");
            Reg.SetRegString(Settings, "SpeakerDevice", "Rear Speakers");
            AVControl avc = Launch();

            Assert.Equal(new object[] { "Digital Out", "Front Speakers", "Rear Speakers" }, avc.outputOptions.ToArray());
            Assert.Equal(new object[] { "Mic Array", "Rear Line In" }, avc.inputOptions.ToArray());
            // One index for each role, into the output or input options: the 2 is the saved Rear
            // Speakers and the 1 is the capture named Rear Line In; roles with no match fall back
            // to 0, the first option.
            Assert.Equal(new[] { 2, 0, 1, 0, 0 }, avc.deviceIndex);
            // Devices chosen without a saved name are expected to be stored as well.
            Assert.Equal("Rear Line In", Reg.GetRegString(Settings, "LineInDevice"));
            Assert.Equal("Mic Array", Reg.GetRegString(Settings, "SPDIFInDevice"));

            // With an empty list, each set of options should hold one placeholder entry rather
            // than be empty.
            Devices();
            avc = Launch();
            Assert.Equal(new object[] { "No Output Devices Available" }, avc.outputOptions.ToArray());
            Assert.Equal(new object[] { "No Input Devices Available" }, avc.inputOptions.ToArray());
        }

        [Fact]
        public void IncAndDecStepTheCardsLineAndStoreItsVolume()
        {
            AVControl avc = Launch();
            // Starts from a known level: each Inc or Dec then moves it by 5, so 50 goes to 55,
            // then down twice to 45.
            avc.SetLineVolume((int)AVControl.inputLines.Mic, 50);

            avc.IncMic();
            Assert.Equal("55", avc.GetMicVolume());
            Assert.Equal(55, Reg.GetRegDWORD(Settings, "MicVolume"));
            avc.DecMic();
            avc.DecMic();
            // ControlLine with -1 reads the level instead of setting it, so this checks the card
            // itself and not only the page's text.
            Assert.Equal(45f, AVControl.ControlLine((int)AVControl.ControlType.VolumeLevel, (int)AVControl.inputLines.Mic, -1));
            Assert.Equal(45, Reg.GetRegDWORD(Settings, "MicVolume"));

            AVControl.ControlLine((int)AVControl.ControlType.VolumeLevel, (int)AVControl.inputLines.Mic, 30);
            // 101 is out of range and is expected to be ignored; GetMicVolume then shows the 30
            // set directly on the card, so it reads the card's level.
            avc.SetLineVolume((int)AVControl.inputLines.Mic, 101);
            Assert.Equal("30", avc.GetMicVolume());
        }

        [Fact]
        public void TogglesStoreTheLinesAndMutuallyExclusiveLinesTurnTheOthersOff()
        {
            AVControl avc = Launch();

            avc.ToggleLineIn();
            avc.ToggleMic();
            Assert.True(avc.LineInOn && avc.MicOn);
            Assert.Equal(1, Reg.GetRegDWORD(Settings, "LineInOn"));

            // With lines mutually exclusive, turning CD In on turns every other input off, and
            // their stored flags follow.
            avc.MutExcLines = true;
            avc.ToggleCDIn();
            Assert.True(avc.CDInOn);
            Assert.False(avc.LineInOn || avc.MicOn || avc.SPDIFOn);
            Assert.Equal(0, Reg.GetRegDWORD(Settings, "LineInOn"));
            Assert.Equal(0, Reg.GetRegDWORD(Settings, "MicOn"));
            Assert.Equal(1, Reg.GetRegDWORD(Settings, "CDInOn"));

            avc.ToggleSPDIFOut();
            Assert.Equal(1, Reg.GetRegDWORD(Settings, "SPDIFOut"));
        }

        [Fact]
        public void RestoreValuesPutsBackTheVolumesAndLinesOfTheSnapshot()
        {
            // Set before Launch so that the values the add-in takes at launch hold 40;
            // RestoreValues must undo the later step, the toggles and their stored values.
            AVControl.ControlLine((int)AVControl.ControlType.VolumeLevel, (int)AVControl.inputLines.LineIn, 40);
            AVControl avc = Launch();
            avc.IncLineIn();
            avc.ToggleSPDIF();
            avc.ToggleSPDIFOut();

            avc.RestoreValues();

            Assert.Equal("40", avc.GetLineInVolume());
            Assert.Equal(40f, AVControl.ControlLine((int)AVControl.ControlType.VolumeLevel, (int)AVControl.inputLines.LineIn, -1));
            Assert.Equal(40, Reg.GetRegDWORD(Settings, "LineInVolume"));
            Assert.False(avc.SPDIFOn || avc.SPDIFOut);
            Assert.Equal(0, Reg.GetRegDWORD(Settings, "SPDIFOn"));
        }

        [Fact]
        public void AliasLineStepsAndWrapsAndTheCurrentLabelIsEditedAndStored()
        {
            AVControl avc = Launch();
            Assert.Equal("Line In", avc.CurrentAlias);

            // AliasLine steps by the value it is set to and wraps: from Line In, -1 reaches CD In,
            // the last, and two steps of 1 reach Microphone, the second.
            avc.AliasLine = -1;
            Assert.Equal("CD In Label", avc.AliasLabel);
            avc.AliasLine = 1;
            avc.AliasLine = 1;
            Assert.Equal("Microphone Label", avc.AliasLabel);
            avc.CurrentAlias = "Turntable";
            // CurrentAlias edits the label of the line stepped to; it reaches the registry only
            // through WriteLabelsToRegistry.
            avc.WriteLabelsToRegistry();

            Assert.Equal("Turntable", avc.GetMicAlias());
            Assert.Equal("Turntable", Reg.GetRegString(Settings, "MicAlias"));
        }

        [Fact]
        public void ChangeDeviceIndexWrapsWithinTheRoleAndUpdateDeviceRegistryStoresChanges()
        {
            AVControl avc = Launch();
            // With nothing changed, no restart dialog should be shown.
            avc.UpdateDeviceRegistry();
            Assert.Empty(Host.MediaCenterEnvironment.Output);

            avc.AudioDevices.ChosenIndex = (int)AVControl.devices.MicIn;
            Assert.Equal("Microphone" + DefaultDevice, avc.DeviceName);
            // Three steps forward within the microphone role move from Microphone to Line In of
            // the default list; -1 on the speaker role wraps round to SPDIF.
            avc.ChangeDeviceIndex(1);
            avc.ChangeDeviceIndex(1);
            avc.ChangeDeviceIndex(1);
            Assert.Equal("Line In" + DefaultDevice, avc.DeviceName);
            avc.AudioDevices.ChosenIndex = (int)AVControl.devices.Speakers;
            avc.ChangeDeviceIndex(-1);
            Assert.Equal("SPDIF" + DefaultDevice, avc.DeviceName);
            avc.UpdateDeviceRegistry();

            Assert.Equal("Line In" + DefaultDevice, Reg.GetRegString(Settings, "MicDevice"));
            Assert.Equal("SPDIF" + DefaultDevice, Reg.GetRegString(Settings, "SpeakerDevice"));
            // Both changes are stored by one call, and a single dialog asks for a restart.
            Assert.Equal(new[] { "Dialog DEVICE(S) CHANGED: You must restart Media Center for your changes to take effect." },
                Host.MediaCenterEnvironment.Output);
        }

        [Fact]
        public void AnErrorShowsMediaCentersDialog()
        {
            AVControl avc = Launch();
            // Index 5 is past the five roles that deviceIndex holds; the failure is expected to
            // show as Media Center's error dialog, not as an exception.
            avc.AudioDevices.ChosenIndex = 5;

            avc.ChangeDeviceIndex(1);

            Assert.Equal(new[] { "Dialog ERROR: AVControl has encountered an error (#3)." }, Host.MediaCenterEnvironment.Output);
        }
    }
}
