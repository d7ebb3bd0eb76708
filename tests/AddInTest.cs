using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.MediaCenter.Hosting;
using Microsoft.Win32;
using Xunit;

namespace AVControl.Tests
{
    // Each test launches the add-in as Media Center does, on a registry of the tests' own
    // (a temporary MONO_REGISTRY_PATH, emptied before each test) and the stand-in card's devices.
    public abstract class AddInTest
    {
        protected const string Settings = @"SOFTWARE\LANLETRA\AVControl";
        protected const string Pages = "resx://AVControl/AVControl.Resources/";
        protected readonly RegistryFunctions Reg = new RegistryFunctions();
        protected AddInHost Host;

        static AddInTest()
        {
            // A static constructor runs once per process, so every test class shares this one
            // registry. The Guid keeps two runs from sharing a folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "avcontrol-tests-" + Guid.NewGuid()));
        }

        protected AddInTest()
        {
            // Passing false lets the first test run before any SOFTWARE key exists. Emptying the
            // key on every construction keeps one test's settings out of the next.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            // This puts back the default device list, which Devices may have pointed elsewhere in
            // a previous test.
            Environment.SetEnvironmentVariable("AUDIOLIB_DEVICES", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt"));
        }

        protected AVControl Launch()
        {
            AVControl_Start addIn = new AVControl_Start();
            addIn.Initialize(new Dictionary<string, object>(), new Dictionary<string, object>());
            Host = new AddInHost();
            addIn.Launch(Host);
            return (AVControl)HistoryOrientedPageSession.PropertiesShown["AVControl"];
        }

        // The stand-in card's devices, one "render NAME" or "capture NAME" a line.
        protected static void Devices(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("AUDIOLIB_DEVICES", path);
        }

        // Media Center's tuner setting: its tuning space, and for AuxIn1 the input's channel.
        protected static void Tuner(string tuningSpace, int channel)
        {
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Service\Video\Tuners\{A799A800-A46D-11D0-A18C-00A02401DCD4}\{11111111-2222-3333-4444-555555555555}\UserSettings\TuneRequest";
            Registry.LocalMachine.CreateSubKey(key + @"\Tuning Space").SetValue("Name", tuningSpace);
            // A negative channel leaves Channel unset, as for a Cable tuning space.
            if (channel >= 0)
                Registry.LocalMachine.CreateSubKey(key).SetValue("Channel", channel);
        }

        protected static void AssertShown(string page)
        {
            Assert.Equal(Pages + page, HistoryOrientedPageSession.PageShown);
        }
    }
}
