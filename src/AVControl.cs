/*
 * Controls sound-card lines and switches analog video inputs for a Media Center add-in. One
 * instance puts itself in the Properties dictionary and hands that dictionary to every markup
 * page, so the pages read and call its members directly. The audio side fills device lists and
 * resolves each role's device from the registry. It keeps per-line volume and on/off state in
 * arrays that mirror the registry and the native AudioLib calls, with a snapshot for undo. The
 * video side builds a DirectShow capture graph, finds a crossbar, saves its current routing,
 * reroutes the outputs to a chosen input and restores them on leaving. InitAudio (through Start)
 * must run before the audio pages are used, and GoVideo runs InitVideo before any routing.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter;

using DirectShowLib;

namespace AVControl
{
    /// <summary>
    /// A ModelItem, so the Media Center markup pages that receive it through Properties can bind to
    /// its properties and call its public methods.
    /// </summary>
    public class AVControl : ModelItem
    {
        /// <summary>
        /// Integer codes passed as ControlLine's first argument: VolumeLevel goes with a level
        /// value, and VolumeStep goes with 1 to step up, 0 to step down, or -1 as the slider
        /// fallback.
        /// </summary>
        public enum ControlType
        {
            Mute = 0,
            VolumeStep = 1,
            VolumeLevel = 2
        }

        // Set the sources
        public enum VideoSources
        {
            /// <summary>
            /// Indexes into sourceAssignmentString and channelAssignmentString, and the codes
            /// RouteTuner takes; this numbering differs from the AuxIn1 channel numbers that
            /// InitVideo maps onto it.
            /// </summary>
            Cable = 0,
            SVideo1 = 1,
            SVideo2 = 2,
            Composite1 = 3,
            Composite2 = 4,
        }

        /// <summary>
        /// Role numbers that index deviceIndex and DeviceDefaultString; roles up to SPDIFOut pick
        /// from outputOptions and later ones from inputOptions, which is why code compares
        /// ChosenIndex against SPDIFOut.
        /// </summary>
        public enum devices
        {
            Speakers = 0,
            SPDIFOut = 1,
            LineIn = 2,
            MicIn = 3,
            SPDIFIn = 4,
            CDIn = 5
        };

        /// <summary>
        /// Line numbers shared by the native ControlLine calls and the four-slot arrays
        /// unmutedLine, lineVolume, lineAlias and aliasLabels; CD is the last slot and serves as
        /// the wrap limit in AliasLine.
        /// </summary>
        public enum inputLines
        {
            LineIn = 0,
            Mic = 1,
            SPDIF = 2,
            CD = 3
        };

        // Our host interface object
        private HistoryOrientedPageSession session;
        /// <summary>
        /// Used for error dialogs, playback and transport control; the parameterless constructor
        /// leaves it and session null, and every navigation method checks session before use.
        /// </summary>
        private AddInHost host;

        // Get Registry Access
        RegistryFunctions RegFuncs = new RegistryFunctions();

        // Public variables
        public bool bTunerPresent = false;
        /// <summary>
        /// Set by GoVideo and cleared by AVChooseUp; AVChooseUp halts playback and restores the
        /// crossbar routing only while it is true.
        /// </summary>
        bool bVideoRunning = false;
        // Properties object (accessible from the XML)
        public Dictionary<string, Object> Properties = new Dictionary<string, Object>();
        // audio number of input lines
        public int currentAliasLine = 0;
        /// <summary>
        /// On/off state per inputLines slot, loaded from the LineInOn, MicOn, SPDIFOn and CDInOn
        /// registry values, where a slot is true only for a stored 1.
        /// </summary>
        public bool[] unmutedLine = new bool[4];
        /// <summary>
        /// Snapshot of unmutedLine taken by SaveValues and copied back by RestoreValues, so toggles
        /// made since the last SaveValues can be undone.
        /// </summary>
        public bool[] unmutedLineOld = new bool[4];
        public string[] lineAlias = new string[4];
        /// <summary>
        /// Last known volume per line, as the integer part of the float ControlLine returned;
        /// LoadVolumes fills it and the step and slider methods update it only on a non-negative
        /// result.
        /// </summary>
        public int[] lineVolume = new int[4];
        /// <summary>
        /// Volume snapshot for RestoreValues; it equals lineVolume right after InitAudio.
        /// </summary>
        public int[] lineVolumeOld = new int[4];
        /// <summary>
        /// Position of each role's chosen device in outputOptions (Speakers, SPDIFOut) or
        /// inputOptions (LineIn, MicIn, SPDIFIn), indexed by the devices values and by the Choice's
        /// ChosenIndex; its five slots match the five deviceList captions.
        /// </summary>
        public int[] deviceIndex = new int[5];
        /// <summary>
        /// Starts true and is replaced by GetSettingsFromRegistry with whether MutExc is stored as
        /// 1; while true, switching one input on switches the other inputs off through FlipLines.
        /// </summary>
        public bool bMutExc = true;
        /// <summary>
        /// S/PDIF output flag, toggled by ToggleSPDIFOut and saved to and restored from
        /// bSPDIFOutOld in the same way as the line flags.
        /// </summary>
        public bool bSPDIFOut = false;
        public bool bSPDIFOutOld = false;

        /// <summary>
        /// Registry fallbacks per devices index, used when a role's value is absent; the SPDIFOut
        /// and SPDIFIn entries hold the same text, one compared against the output list and the
        /// other against the input list.
        /// </summary>
        public readonly string[] DeviceDefaultString = {
                                            "Speakers (High Definition Audio Device)",
                                            "SPDIF (High Definition Audio Device)",
                                            "Line In (High Definition Audio Device)",
                                            "Microphone (High Definition Audio Device)",
                                            "SPDIF (High Definition Audio Device)",
                                            "CD (High Definition Audio Device)"
                                          };                    

        /// <summary>
        /// Captions per inputLines slot for the label editor, picked by GetAliasLabel.
        /// </summary>
        public readonly string[] aliasLabels = { "Line In Label", "Microphone Label",
                                                 "S/PDIF In Label", "CD In Label" };

        /// <summary>
        /// outputOptions and inputOptions hold device names in the order the native calls returned
        /// them successfully, or a single placeholder entry when the count is below one;
        /// deviceIndex stores positions in these lists.
        /// </summary>
        public ArrayListDataSet outputOptions = new ArrayListDataSet();
        public ArrayListDataSet inputOptions = new ArrayListDataSet();
        /// <summary>
        /// Captions for the device-role Choice; their order must match the devices values 0 to 4
        /// because ChosenIndex indexes deviceIndex directly.
        /// </summary>
        public ArrayListDataSet deviceList = new ArrayListDataSet();
        private Choice _Devices = new Choice();

        //video variables
        private IBaseFilter theVideoInputDevice;
        /// <summary>
        /// Set when a video input device exposes a tuner interface; InitCrossbar looks for a
        /// crossbar only on such a device.
        /// </summary>
        IAMTVTuner tuner = null;
        /// <summary>
        /// Released in AVChooseUp; InitCrossbar creates a new one for each device it tries.
        /// </summary>
        ICaptureGraphBuilder2 captureGraphBuilder = null;
        IAMCrossbar xbar = null;
        IMediaControl mediaControl = null;
        IGraphBuilder graphBuilder = null;
        bool tvStarted = false;  // Am I using Media Center's TV?
        int numInputPins = 0;    // The number of "normal" inputs for the crossbar
        int AudioInputPin = -1;  // The audio input pin
        int VideoInputPin = -1;  // The video input pin
        int AudioOutputPin = -1; // The audio output pin
        int VideoOutputPin = -1; // The video output pin
        /// <summary>
        /// Index into VideoSources of the source Media Center uses as primary, set in InitVideo
        /// from the tuner's AuxIn1 channel; StartPrimary routes back to it, and it starts at 0,
        /// which is Cable.
        /// </summary>
        public int primaryIndex = 0;
        // Setup source/channel states
        public string[] sourceAssignmentString = new string[5];
        /// <summary>
        /// Per VideoSources slot, sourceAssignmentString holds PRIMARY, NONE or Channel N as loaded
        /// from the registry, and channelAssignmentString holds the prompt text that InitVideo sets
        /// for the markup.
        /// </summary>
        public string[] channelAssignmentString = new string[5];

        // AudioControl Switch External Calls
        [DllImport("AudioLib.dll", CharSet = CharSet.Unicode)]
        public static extern int GetDeviceName(bool bRender, int index, StringBuilder szBuffer, int bufferLen);

        /// <summary>
        /// GetDeviceCount with true gives the count behind outputOptions and with false the count
        /// behind inputOptions; GetDeviceName fills a caller-sized buffer and counts as successful
        /// here only when it returns 0.
        /// </summary>
        [DllImport("AudioLib.dll", CharSet = CharSet.Unicode)]
        public static extern int GetDeviceCount(bool bRender);

        /// <summary>
        /// Every caller casts the float result to int, and the slider and step methods treat a
        /// negative result as failure.
        /// </summary>
        [DllImport("AudioLib.dll", CharSet = CharSet.Unicode)]
        public static extern float ControlLine(int ControlType, int LineNumber, float ActionVal);

        
        // Our constructor
        public AVControl()
          : this(null, null)
        { }

        // Our constructor
        public AVControl(HistoryOrientedPageSession session, AddInHost host)
        {
            // Both arguments may be null, which the parameterless constructor passes; navigation
            // then does nothing because each Go method checks session first.
            this.session = session;
            this.host = host;
            // Set our main properties dictionary entry so we can access from the skin
            Properties["AVControl"] = this;
        }

        
        public bool TunerPresent
        {
            get
            {
                return bTunerPresent;
            }
        }

        public void Start()
        {
            // Runs before the audio page opens so its bindings find filled device lists, role
            // indexes, labels, flags and volumes.
            InitAudio();

            //- Test to see if there is a video device
            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Service\Video\Tuners\{A799A800-A46D-11D0-A18C-00A02401DCD4}") == null)
            {
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "TunerPresent", 0);
                GoAudio();
                return;
            }

            RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "TunerPresent", 0);
            GoAudio();
                               
        }

        //
        // Page navigation methods that get a single parameter of the history type (usually Button.Activated or History)
        // and perform the page navigation on that.  This allows us to easily navigate from the markup since we don't
        // need to create new History entries or anything, we can just have the button where we want to navigate and
        // on its Activate event specify navigate and the page to navigate.  This way we avoid having a lot of custom
        // history classes and centralize everything
        //
        public void GoAVChoose()
        {
            // Passes the shared Properties dictionary, so the page reaches this instance under the
            // key AVControl; the other Go methods do the same.
            if (session != null)
            {
                session.GoToPage("resx://AVControl/AVControl.Resources/AVChoose", Properties);
            }
        }

        
        public void GoVideo()
        {
            if (session != null)
            {
                // Set before InitVideo runs, so AVChooseUp will try to restore the routing even
                // when InitVideo returns early.
                bVideoRunning = true;
                InitVideo();
                session.GoToPage("resx://AVControl/AVControl.Resources/VideoSetup", Properties);
            }
        }


        public void GoAudio()
        {
            if (session != null)
            {
                session.GoToPage("resx://AVControl/AVControl.Resources/AudioControl", Properties);
            }
        }

        public void GoAudioLabels()
        {
            if (session != null)
            {
                session.GoToPage("resx://AVControl/AVControl.Resources/Labels", Properties);
            }
        }

        public void GoAudioDevices()
        {
            if (session != null)
            {
                session.GoToPage("resx://AVControl/AVControl.Resources/DeviceAssignment", Properties);
            }
        }

        // Back to AVChoose (called from mainmenu.xml)
        public void AVChooseUp()
        {
            // Any exception here is swallowed without a dialog, and every step after the failing
            // one is skipped, including the flag resets.
            try
            {
                if (bVideoRunning == true)
                {
                    // The transport's play rate is set to 0 before rerouting, and the reroute
                    // passes the input pins InitCrossbar saved, so each output goes back to the
                    // input it was fed from before.
                    host.MediaCenterEnvironment.MediaExperience.Transport.PlayRate = 0;

                    // Connect the outputs back to their original inputs
                    PerformRoute(VideoOutputPin, AudioOutputPin, VideoInputPin, AudioInputPin);

                    // Release our capture graph builder
                    Marshal.ReleaseComObject(captureGraphBuilder);

                    // Reset our video-running flag
                    bVideoRunning = false;
                    // Clearing tvStarted makes the next StartMedia call start playback again.
                    tvStarted = false;
                }
                
            }
            catch
            {
            }
        }


        public void AudioMainGoBack()
        {
            if (bTunerPresent == true)
            {
                GoBack();
            }
            else
            {
                GoBack();
            }
        }


        // Go back (called from mainmenu.xml)
        public void GoBack()
        {
            if (session != null)
            {
                session.BackPage();
            }
        }

        // Pause for the given number of milliseconds
        public void Wait(int delay)
        {
            // Blocks the calling thread; by Thread.Sleep's rules, -1 waits indefinitely and any
            // other negative value throws ArgumentOutOfRangeException.
            System.Threading.Thread.Sleep(delay);
        }
        /**********************************************************
         * Public variables to be accessed from the XML controls. *    
         **********************************************************/

        // Device Choice accessor
        public Choice AudioDevices
        {
            // The markup's device-role selector; InitAudio sets its options and first choice, and
            // DeviceName and ChangeDeviceIndex act on its ChosenIndex.
            get
            {
                return _Devices;
            }
        }

        // Line alias accessors
        public int AliasLine
        {
            get { return currentAliasLine; }
            // The setter takes a step, not a target: value is added to currentAliasLine and the
            // sum wraps over 0..3. Example: 3 with +1 gives 4, past the limit, so 0; 0 with -1
            // gives -1, so 3; 3 with +2 gives 5, which also becomes 0.
            set
            {
                try
                {
                    int cAL = currentAliasLine + value;
                    int indexLimit = (int)inputLines.CD;
                    if (cAL < 0)
                    {
                        cAL = indexLimit;
                    }
                    else if (cAL > indexLimit)
                    {
                        cAL = 0;
                    }
                    currentAliasLine = cAL;
                }
                catch
                {
                    host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#32).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                }
            }
        }

        // Get the alias label of the current line
        public string AliasLabel
        {
            get
            {
                // Reads through AliasLine, so the label always follows the line being edited.
                return GetAliasLabel(AliasLine);
            }
        }

        // Alias of current line accessor/setter.
        public string CurrentAlias
        {
            get
            {
                return GetAlias(AliasLine);
            }
            // Writes only the in-memory alias; WriteLabelsToRegistry is what persists it.
            set
            {
                SetAlias(AliasLine, value);
            }
        }

        public string DeviceName
        {
            get
            {
                // Roles 0 and 1 (Speakers, S/PDIF Out) are looked up in outputOptions, and roles 2
                // to 4 in inputOptions.
                ArrayListDataSet options = (_Devices.ChosenIndex <= (int)devices.SPDIFOut) ? outputOptions : inputOptions;

                try
                {
                    // An index past the end of the list, or any other failure, falls to the catch
                    // and returns Unknown Device without a dialog.
                    return (string)options[deviceIndex[_Devices.ChosenIndex]];    
                }
                catch 
                {
                    return "Unknown Device";
                }

            }
        }
        
        // Mute exclusive lines accessors
        public bool MutExcLines
        {
            get { return bMutExc; }
            set { bMutExc = value; }
        }

        // Line In accessors
        public bool LineInOn
        {
            // These four accessors are markup's path to each unmutedLine slot; setting them does
            // not write the registry, unlike ToggleLine.
            get { return unmutedLine[(int)inputLines.LineIn]; }
            set { unmutedLine[(int)inputLines.LineIn] = value; }
        }

        // Mic accessors
        public bool MicOn
        {
            get { return unmutedLine[(int)inputLines.Mic]; }
            set { unmutedLine[(int)inputLines.Mic] = value; }    
        }

        // S/PDIF In accessors
        public bool SPDIFOn
        {
            get { return unmutedLine[(int)inputLines.SPDIF]; }
            set { unmutedLine[(int)inputLines.SPDIF] = value; }
        }

        // CD In accessors
        public bool CDInOn
        {
            get { return unmutedLine[(int)inputLines.CD]; }
            set { unmutedLine[(int)inputLines.CD] = value; }
        }

        // S/PDIF Out accessors
        public bool SPDIFOut
        {
            // Setting the flag here skips the registry write that ToggleSPDIFOut performs.
            get { return bSPDIFOut; }
            set { bSPDIFOut = value; }    
        }

        // This MUST get called.
        public void InitAudio()
        {
            // Order matters: both device lists must be filled before SetDeviceIndexes reads them,
            // and flags and volumes must be loaded before SaveValues takes the undo snapshot. Each
            // call appends to the device and caption lists without clearing them first.
            try
            {
                // Get all the values from the registry
                // Get output and input devices

                int i;

                // With true, the count is taken for the render devices that feed outputOptions.
                int numDevices = GetDeviceCount(true);

                if (numDevices < 1)
                {
                    outputOptions.Add("No Output Devices Available");
                }
                else
                {
                    // An index whose name call returns non-zero is skipped, so list positions can
                    // fall behind the native index i.
                    for (i = 0; i < numDevices; ++i)
                    {
                        // Get the name of the next device.
                        StringBuilder szBuffer = new StringBuilder(60);

                        // The buffer holds 60 characters, and the same length is passed as its
                        // size.
                        if (GetDeviceName(true, i, szBuffer, 60) == 0)
                        {
                            outputOptions.Add(szBuffer.ToString());
                        }
                    }
                }


                // The same scan is repeated for capture devices into inputOptions.
                numDevices = GetDeviceCount(false);

                if (numDevices < 1)
                {
                    inputOptions.Add("No Input Devices Available");
                }
                else
                {
                    for (i = 0; i < numDevices; ++i)
                    {
                        // Get the name of the next device.
                        StringBuilder szBuffer = new StringBuilder(60);

                        if (GetDeviceName(false, i, szBuffer, 60) == 0)
                        {
                            inputOptions.Add(szBuffer.ToString());
                        }
                    }
                }

                // Resolves all five role indexes against the lists just built, and may write newly
                // found device names back to the registry.
                SetDeviceIndexes();

                // Initialize our Choice XML
                deviceList.Add("Speakers");
                deviceList.Add("S/PDIF Out");
                deviceList.Add("Line In");
                deviceList.Add("Microphone In");
                deviceList.Add("S/PDIF In");

                // The Choice shows deviceList and starts on Speakers, the role that DeviceName and
                // ChangeDeviceIndex then act on.
                _Devices.Options = deviceList;
                _Devices.ChosenIndex = 0;

                GetLabelsFromRegistry();

                GetSettingsFromRegistry();

                // Volumes are read before SaveValues so the undo snapshot starts equal to the
                // values just loaded.
                LoadVolumes();

                SaveValues();
            }
            catch
            {
                // A failure at any step skips the remaining steps and shows error 29 instead.
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#29).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }

        }

        /// <summary>
        /// Each role first tries an exact match on its saved name, then falls back to a name
        /// fragment; output roles search outputOptions and input roles search inputOptions.
        /// Example: if LineInDevice is absent and no input equals the default text, the first input
        /// whose name contains Line In is chosen and written back.
        /// </summary>
        public void SetDeviceIndexes()
        {
            try
            {
                deviceIndex[(int)devices.Speakers] = FindDeviceIndex(true, "SpeakerDevice", DeviceDefaultString[(int)devices.Speakers], "Speakers");
                deviceIndex[(int)devices.SPDIFOut] = FindDeviceIndex(true, "SPDIFOutDevice", DeviceDefaultString[(int)devices.SPDIFOut], "SPDIF");
                deviceIndex[(int)devices.LineIn] = FindDeviceIndex(false, "LineInDevice", DeviceDefaultString[(int)devices.LineIn], "Line In");
                deviceIndex[(int)devices.MicIn] = FindDeviceIndex(false, "MicDevice", DeviceDefaultString[(int)devices.MicIn], "Mic");
                deviceIndex[(int)devices.SPDIFIn] = FindDeviceIndex(false, "SPDIFInDevice", DeviceDefaultString[(int)devices.SPDIFIn], "SPDIF");
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#1).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        /// <summary>
        /// Returns a list position. An exact match of the registry value, or of KeyDefault when the
        /// value is absent, wins first; otherwise the first name containing SearchString wins and
        /// is saved under KeyName; otherwise the result is 0 and options[0] is saved. After
        /// InitAudio each list holds at least one entry, and with exactly one the lookup is skipped
        /// and that entry is saved.
        /// </summary>
        public int FindDeviceIndex(bool bOutputDevice, string KeyName, string KeyDefault, string SearchString)
        {
            try
            {
                ArrayListDataSet options = bOutputDevice ? outputOptions : inputOptions;

                // There should always be devices in these lists.
                if (options.Count > 1)
                {
                    // Get last device that this program used (from registry).
                    string deviceName = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", KeyName, KeyDefault);

                    // See if it is in the list.
                    for (int i = 0; i < options.Count; i++)
                    {
                        // An exact match returns without touching the registry; for example, saved
                        // name B in the list A, B, C gives 1.
                        if (deviceName == (string)options[i])
                        {
                            return i;
                        }
                    }

                    // If it is NOT in the list, find a device w/ "search string" in the name.
                    for (int i = 0; i < options.Count; i++)
                    {

                        // String.Contains is ordinal and case-sensitive, so Mic matches Microphone
                        // but not microphone.
                        if(((string)options[i]).Contains(SearchString))
                        {                      
                            // Record the device that we found in the registry.
                            RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", KeyName, (string)options[i]);

                            // Return it as the chosen device index.
                            return i;
                        }
                    }
                }

                // If there is no match, use the first device in the list
                // and record it to the registry.
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", KeyName, (string)options[0]);

                return 0;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#2).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);

                return 0;
            }
        }

        /// <summary>
        /// Steps the chosen role's device index by delta and wraps it over the list that role uses;
        /// the change stays in memory until UpdateDeviceRegistry writes it. Example: Speakers at 2
        /// with three outputs and +1 gives 3, past the limit 2, so 0; 0 with -1 gives 2.
        /// </summary>
        public void ChangeDeviceIndex(int delta)
        {
            try
            {
                int deviceSelection = deviceIndex[_Devices.ChosenIndex] + delta;

                int indexLimit = (_Devices.ChosenIndex <= (int)devices.SPDIFOut) ? outputOptions.Count - 1 : inputOptions.Count - 1;
            
                if (deviceSelection < 0)
                {
                    deviceSelection = indexLimit;
                }
                else if (deviceSelection > indexLimit)
                {
                    deviceSelection = 0;
                }

                deviceIndex[_Devices.ChosenIndex] = deviceSelection;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#3).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);

            }
        }

        // Get the alias of a specified (e.g., current) line
        private string GetAliasLabel(int CurrentLine)
        {
            // Bounds are checked here instead of caught, so an out-of-range line returns UNKNOWN
            // Alias without a dialog.
            if (CurrentLine >= 0 && CurrentLine < 4)
            {
                return aliasLabels[CurrentLine];
            }
            
            return "UNKNOWN Alias";
        }
        /// <summary>
        /// An index outside 0..3 throws inside the try and shows error 5, and nothing is stored.
        /// </summary>
        private void SetAlias(int line, string alias)
        {
            try
            {
                lineAlias[line] = alias;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#5).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Get the alias of a specified (e.g., current) line
        private string GetAlias(int line)
        {
            // An out-of-range line shows error 6 and returns Unknown Line.
            try
            {
                return lineAlias[line];
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#6).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                return "Unknown Line";
            }

        }

        // Line In
        public string GetLineInAlias()
        {
            return GetAlias((int)inputLines.LineIn);
        }
        // Mic
        public string GetMicAlias()
        {
            return GetAlias((int)inputLines.Mic);
        }
        // S/PDIF In
        public string GetSPDIFAlias()
        {
            return GetAlias((int)inputLines.SPDIF);
        }
        // CD In
        public string GetCDInAlias()
        {
            return GetAlias((int)inputLines.CD);
        }
        // S/PDIF Out - No alias but has a title
        public string GetSPDIFOutAlias()
        {
            return "S/PDIF Out Routing";    
        }
       

        // Read the current volumes of the lines.
        public void LoadVolumes()
        {
            try
            {
                // Each call passes VolumeLevel with -1 as the action value and stores the float
                // result, truncated to int, as that line's volume; negative results are stored as
                // well.
                lineVolume[(int)inputLines.LineIn] = (int)ControlLine((int)ControlType.VolumeLevel, (int)inputLines.LineIn, -1.0f);
                lineVolume[(int)inputLines.CD] = (int)ControlLine((int)ControlType.VolumeLevel, (int)inputLines.CD, -1.0f);
                lineVolume[(int)inputLines.SPDIF] = (int)ControlLine((int)ControlType.VolumeLevel, (int)inputLines.SPDIF, -1.0f);
                lineVolume[(int)inputLines.Mic] = (int)ControlLine((int)ControlType.VolumeLevel, (int)inputLines.Mic, -1.0f);
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#26).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Set the volume.
        public void SetVolumes()
        {
            // Pushes each stored volume to ControlLine and then to the registry, one line at a
            // time; a failure partway leaves the earlier lines already written and shows error 27.
            try
            {
                ControlLine((int)ControlType.VolumeLevel, (int)inputLines.LineIn, lineVolume[(int)inputLines.LineIn]);
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInVolume", lineVolume[(int)inputLines.LineIn]);

                ControlLine((int)ControlType.VolumeLevel, (int)inputLines.CD, lineVolume[(int)inputLines.CD]);
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInVolume", lineVolume[(int)inputLines.CD]);

                ControlLine((int)ControlType.VolumeLevel, (int)inputLines.SPDIF, lineVolume[(int)inputLines.SPDIF]);
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFVolume", lineVolume[(int)inputLines.SPDIF]);

                ControlLine((int)ControlType.VolumeLevel, (int)inputLines.Mic, lineVolume[(int)inputLines.Mic]);
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicVolume", lineVolume[(int)inputLines.Mic]);
                
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#27).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Set the volume via the slider bar.
        public void SetLineVolume(int line, int volume)
        {
            try
            {
                // The slider value is sent as a level, and a non-negative result becomes the
                // stored volume.
                int retVal = (int)ControlLine((int)ControlType.VolumeLevel, line, volume);

                // Successful retval is gte zero.
                if (retVal >= 0)
                {
                    lineVolume[line] = retVal;
                }
                else
                {
                    // If the level call fails, a VolumeStep call with -1 is made and its
                    // non-negative result is stored; if that also fails, lineVolume keeps its old
                    // value.
                    retVal = (int)ControlLine((int)ControlType.VolumeStep, line, -1);

                    if (retVal >= 0)
                    {
                        lineVolume[line] = retVal;
                    }
                }
                }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#7).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        /// <summary>
        /// An out-of-range line shows error 8 and returns 0.
        /// </summary>
        public int GetLineVolume(int line)
        {
            try
            {
                return lineVolume[line];
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#8).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                return 0;
            }
        }
        
        // Line In
        public string GetLineInVolume()
        {
            // Text form of the volume for markup, with 0 as the fallback; out-of-range handling
            // comes from GetLineVolume. The three getters below work the same way for their own
            // lines.
            string lineInVal = "0";

            try
            {
                lineInVal = GetLineVolume((int)inputLines.LineIn).ToString();
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#9).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }

            return lineInVal;
        }
        // S/PDIF In
        public string GetSPDIFVolume()
        {
            string spdifVal = "0";
            try
            {
                spdifVal = GetLineVolume((int)inputLines.SPDIF).ToString();
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#10).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
            return spdifVal;
        }
        // CD In
        public string GetCDInVolume()
        {
            string cdVal = "0";
            try
            {
                cdVal = GetLineVolume((int)inputLines.CD).ToString();
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#11).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
            return cdVal;
        }
        // Mic
        public string GetMicVolume()
        {
            string micVal = "0";
            try
            {
                micVal = GetLineVolume((int)inputLines.Mic).ToString();
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#12).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
            return micVal;
        }

        // Increment a line
        public bool IncrementLine(int line)
        {
            try
            {
                // VolumeStep with 1 steps up; the new level is stored and true returned only for a
                // non-negative result, so callers persist only steps that succeeded.
                int retVal = (int)ControlLine((int)ControlType.VolumeStep, line, 1);

                if (retVal >= 0)
                {
                    lineVolume[line] = retVal;
                    return true;
                }

                return false;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#13).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                return false;
            }
        }

        // Decrement a line
        public bool DecrementLine(int line)
        {
            try
            {
                // Works like IncrementLine but passes 0 as the action value to step down.
                int retVal = (int)ControlLine((int)ControlType.VolumeStep, line, 0);

                if (retVal >= 0)
                {
                    lineVolume[line] = retVal;
                    return true;
                }

                return false;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#14).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                return false;
            }
        }

        // Volume Incrementers/Decrementers
        public void IncLineIn() 
        {
            try
            {
                // The registry is written only after a successful step, with the value the native
                // call returned. The other seven Inc and Dec methods follow this pattern with
                // their own registry names and error numbers.
                if (IncrementLine((int)inputLines.LineIn) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInVolume", lineVolume[(int)inputLines.LineIn]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#15).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void DecLineIn() 
        {
            try
            {
                if (DecrementLine((int)inputLines.LineIn) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInVolume", lineVolume[(int)inputLines.LineIn]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#16).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void IncMic() 
        { 
            try
            {
                if (IncrementLine((int)inputLines.Mic) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicVolume", lineVolume[(int)inputLines.Mic]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#17).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void DecMic() 
        { 
            try
            {
                if (DecrementLine((int)inputLines.Mic) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicVolume", lineVolume[(int)inputLines.Mic]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#18).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void IncSPDIF() 
        { 
            try
            {
                if (IncrementLine((int)inputLines.SPDIF) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFVolume", lineVolume[(int)inputLines.SPDIF]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#19).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void DecSPDIF() 
        { 
            try
            {
                if (DecrementLine((int)inputLines.SPDIF) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFVolume", lineVolume[(int)inputLines.SPDIF]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#20).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void IncCDIn() 
        { 
            try
            {
                if (IncrementLine((int)inputLines.CD) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInVolume", lineVolume[(int)inputLines.CD]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#21).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }
        public void DecCDIn() 
        {
            try
            {
                if (DecrementLine((int)inputLines.CD) == true)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInVolume", lineVolume[(int)inputLines.CD]);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#22).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        /// <summary>
        /// Compares each role's saved name, or its default when absent, with the name at the chosen
        /// index and writes only the roles that differ; one restart notice is shown if any were
        /// written. Example: Speakers saved as A, list A, B and index 1 gives B, so B is written
        /// and the notice appears.
        /// </summary>
        public void UpdateDeviceRegistry()
        {
            try
            {
                bool dialog = false;

                string rval = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "SpeakerDevice", DeviceDefaultString[(int)devices.Speakers]);
                if (rval != (string)outputOptions[deviceIndex[(int)devices.Speakers]])
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "SpeakerDevice", (string)outputOptions[deviceIndex[(int)devices.Speakers]]);
                    dialog = true;
                }
                rval = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOutDevice", DeviceDefaultString[(int)devices.SPDIFOut]);
                if (rval != (string)outputOptions[deviceIndex[(int)devices.SPDIFOut]])
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOutDevice", (string)outputOptions[deviceIndex[(int)devices.SPDIFOut]]);
                    dialog = true;
                }
                rval = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "LineInDevice", DeviceDefaultString[(int)devices.LineIn]);
                if (rval != (string)inputOptions[deviceIndex[(int)devices.LineIn]])
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "LineInDevice", (string)inputOptions[deviceIndex[(int)devices.LineIn]]);
                    dialog = true;
                }
                rval = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "MicDevice", DeviceDefaultString[(int)devices.MicIn]);
                if (rval != (string)inputOptions[deviceIndex[(int)devices.MicIn]])
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "MicDevice", (string)inputOptions[deviceIndex[(int)devices.MicIn]]);
                    dialog = true;
                }
                rval = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFInDevice", DeviceDefaultString[(int)devices.SPDIFIn]);
                if (rval != (string)inputOptions[deviceIndex[(int)devices.SPDIFIn]])
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFInDevice", (string)inputOptions[deviceIndex[(int)devices.SPDIFIn]]);
                    dialog = true;
                }

                if (dialog == true)
                {
                    host.MediaCenterEnvironment.Dialog("You must restart Media Center for your changes to take effect.", "DEVICE(S) CHANGED",
                                                        Microsoft.MediaCenter.DialogButtons.Ok, 15, true);
                }
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#4).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Get the value of KeyName from the registry.
        // If KeyName does NOT exist, create it, saving
        // KeyVal into registry.
        public void GetLabelsFromRegistry()
        {
            try
            {
                // Defaults are Line In, Microphone, S\PDIF In and CD In; the S/PDIF default is
                // written with a backslash.
                lineAlias[(int)inputLines.LineIn] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "LineInAlias", "Line In");
                lineAlias[(int)inputLines.Mic] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "MicAlias", "Microphone");
                lineAlias[(int)inputLines.SPDIF] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFAlias", "S\\PDIF In");
                lineAlias[(int)inputLines.CD] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "CDInAlias", "CD In");
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#23).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        /// <summary>
        /// Writes all four aliases, changed or not; edits made through CurrentAlias stay in memory
        /// until this runs.
        /// </summary>
        public void WriteLabelsToRegistry()
        {
            try
            {
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "LineInAlias", lineAlias[(int)inputLines.LineIn]);
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "MicAlias", lineAlias[(int)inputLines.Mic]);
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "SPDIFAlias", lineAlias[(int)inputLines.SPDIF]);
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "CDInAlias", lineAlias[(int)inputLines.CD]);
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#24).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        public void GetSettingsFromRegistry()
        {
            try
            {
                // Each flag is true only for a stored 1; 0, any other number, or whatever
                // GetRegDWORD returns for an absent value gives false.
                bMutExc = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MutExc") == 1) ? true : false;
                unmutedLine[(int)inputLines.LineIn] = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInOn") == 1) ? true : false;
                unmutedLine[(int)inputLines.Mic] = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicOn") == 1) ? true : false;
                unmutedLine[(int)inputLines.SPDIF] = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOn") == 1) ? true : false;
                unmutedLine[(int)inputLines.CD] = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInOn") == 1) ? true : false;
                bSPDIFOut = (RegFuncs.GetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOut") == 1) ? true : false;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#25).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Restore value to last Audio-change state.
        public void RestoreValues()
        {
            try
            {
                // Volumes are restored first and sent to the device and the registry through
                // SetVolumes; each on/off flag is then restored and written to the registry.
                lineVolume[(int)inputLines.LineIn] = lineVolumeOld[(int)inputLines.LineIn];
                lineVolume[(int)inputLines.CD] = lineVolumeOld[(int)inputLines.CD];
                lineVolume[(int)inputLines.SPDIF] = lineVolumeOld[(int)inputLines.SPDIF];
                lineVolume[(int)inputLines.Mic] = lineVolumeOld[(int)inputLines.Mic];
                SetVolumes();

                unmutedLine[(int)inputLines.LineIn] = unmutedLineOld[(int)inputLines.LineIn];
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInOn", (unmutedLine[(int)inputLines.LineIn]) ? 1 : 0);

                unmutedLine[(int)inputLines.CD] = unmutedLineOld[(int)inputLines.CD];
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInOn", (unmutedLine[(int)inputLines.CD]) ? 1 : 0);

                unmutedLine[(int)inputLines.SPDIF] = unmutedLineOld[(int)inputLines.SPDIF];
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOn", (unmutedLine[(int)inputLines.SPDIF]) ? 1 : 0); 

                unmutedLine[(int)inputLines.Mic] = unmutedLineOld[(int)inputLines.Mic];
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicOn", (unmutedLine[(int)inputLines.Mic]) ? 1 : 0);

                // Also restore SPDIFOut
                bSPDIFOut = bSPDIFOutOld;
                RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOut", (bSPDIFOut) ? 1 : 0);
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#30).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Saving the "old" Values in case the user "backs out" of their
        // audio choices.
        public void SaveValues()
        {
            try
            {
                // Copies current volumes and flags into the Old fields, the state RestoreValues
                // returns to; InitAudio calls it last.
                lineVolumeOld[(int)inputLines.LineIn] = lineVolume[(int)inputLines.LineIn];
                lineVolumeOld[(int)inputLines.CD] = lineVolume[(int)inputLines.CD];
                lineVolumeOld[(int)inputLines.SPDIF] = lineVolume[(int)inputLines.SPDIF];
                lineVolumeOld[(int)inputLines.Mic] = lineVolume[(int)inputLines.Mic];

                unmutedLineOld[(int)inputLines.LineIn] = unmutedLine[(int)inputLines.LineIn];
                unmutedLineOld[(int)inputLines.CD] = unmutedLine[(int)inputLines.CD];
                unmutedLineOld[(int)inputLines.SPDIF] = unmutedLine[(int)inputLines.SPDIF];
                unmutedLineOld[(int)inputLines.Mic] = unmutedLine[(int)inputLines.Mic];

                bSPDIFOutOld = bSPDIFOut;
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#31).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
            }
        }

        // Toggle line mute status.
        public bool ToggleLine(int lineNumber)
        {
            try
            {
                // Flips the flag and saves it under the line's registry name; an index outside
                // 0..3 throws on the array access, shows error 28 and returns false.
                unmutedLine[lineNumber] = !unmutedLine[lineNumber];

                if (lineNumber == (int)inputLines.LineIn)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "LineInOn", (unmutedLine[(int)inputLines.LineIn] == true)?1:0);
                }
                else if (lineNumber == (int)inputLines.Mic)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "MicOn", (unmutedLine[(int)inputLines.Mic] == true)?1:0);
                }
                else if (lineNumber == (int)inputLines.SPDIF)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOn", (unmutedLine[(int)inputLines.SPDIF] == true)?1:0);
                }
                else if (lineNumber == (int)inputLines.CD)
                {
                    RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "CDInOn", (unmutedLine[(int)inputLines.CD] == true)?1:0);
                }
                
                // Returns the new state, which the Toggle methods use to decide whether to switch
                // the other lines off.
                return unmutedLine[lineNumber];
            }
            catch
            {
                host.MediaCenterEnvironment.Dialog("AVControl has encountered an error (#28).", "ERROR", Microsoft.MediaCenter.DialogButtons.Ok, 10, true);
                return false;
            }
        }

        // Mute exclude lines, EXCEPT, the last line sent.
        // Line In (0), Mic (1), SPDIF (2), CD (3)
        public void FlipLines(int ExcludeLine)
        {
            // Only lines that are on get toggled, so each ends up off, and lines already off are
            // untouched. Example: with Mic and CD on and ExcludeLine 0, Mic and CD are switched
            // off and their registry flags written, while Line In stays as it is.
            if ((MicOn == true) && (ExcludeLine != (int)inputLines.Mic))
            {
                ToggleLine((int)inputLines.Mic);
            }

            if ((LineInOn == true) && (ExcludeLine != (int)inputLines.LineIn))
            {
                ToggleLine((int)inputLines.LineIn);
            }

            if ((SPDIFOn == true) && (ExcludeLine != (int)inputLines.SPDIF))
            {
                ToggleLine((int)inputLines.SPDIF);
            }

            if ((CDInOn == true) && (ExcludeLine != (int)inputLines.CD))
            {
                ToggleLine((int)inputLines.CD);
            }
        }

        // Method that's called when the Line In button is hit.
        public void ToggleLineIn()
        {
            // The other lines are switched off only when this line was just turned on and
            // MutExcLines is true; turning a line off never affects the rest. The CD, S/PDIF and
            // Mic methods below repeat this for their own line.
            if (ToggleLine((int)inputLines.LineIn) == true
                && (MutExcLines == true))
            {
                FlipLines((int)inputLines.LineIn);
            }
        }

        public void ToggleCDIn()
        {
            if (ToggleLine((int)inputLines.CD) == true
                && (MutExcLines == true))
            {
                FlipLines((int)inputLines.CD);
            }
        }

        public void ToggleSPDIF()
        {
            if (ToggleLine((int)inputLines.SPDIF) == true
                && (MutExcLines == true))
            {
                FlipLines((int)inputLines.SPDIF);
            }
        }

        public void ToggleMic()
        {
            if (ToggleLine((int)inputLines.Mic) == true
                && (MutExcLines == true))
            {
                FlipLines((int)inputLines.Mic);
            }
        }

        /// <summary>
        /// S/PDIF Out is not part of the input lines' mutual-exclusion rule and is toggled on its
        /// own.
        /// </summary>
        public void ToggleSPDIFOut()
        {
            bSPDIFOut = !bSPDIFOut;
            RegFuncs.SetRegDWORD(@"SOFTWARE\LANLETRA\AVControl", "SPDIFOut", (bSPDIFOut == true) ? 1 : 0);
        }

        /******************************************
         * VIDEO STUFF
         ******************************************/

        public string UpdateChannel(string oldval, string newval)
        {
            // Builds a keypad channel string: clear removes the last character and leaves an empty
            // string empty; otherwise newval is appended while oldval has fewer than three
            // characters. Example: 12 then 3 gives 123, and a further 4 leaves 123.
            if (newval == "clear")
            {
                if (oldval.Length > 0)
                    return oldval.Substring(0, oldval.Length - 1);
                else
                    return oldval;
            }

            if (oldval.Length < 3)
            {
                return oldval + newval;
            }
            return oldval;
        }

        /// <summary>
        /// Each primary test compares the source's stored string with PRIMARY, the value InitVideo
        /// writes for the current primary source.
        /// </summary>
        public bool IsCablePrimary()
        {
            if (sourceAssignmentString[(int)VideoSources.Cable] == "PRIMARY") return true;
            return false;
        }
        public bool IsSVid1Primary()
        {
            if (sourceAssignmentString[(int)VideoSources.SVideo1] == "PRIMARY") return true;
            return false;
        }
        public bool IsSVid2Primary()
        {
            if (sourceAssignmentString[(int)VideoSources.SVideo2] == "PRIMARY") return true;
            return false;
        }
        public bool IsComp1Primary()
        {
            if (sourceAssignmentString[(int)VideoSources.Composite1] == "PRIMARY") return true;
            return false;
        }
        public bool IsComp2Primary()
        {
            if (sourceAssignmentString[(int)VideoSources.Composite2] == "PRIMARY") return true;
            return false;
        }
        public bool IsNotPrimary(int index)
        {
            if (sourceAssignmentString[index] == "PRIMARY") return false;
            return true;
        }
        /// <summary>
        /// True for any assignment except PRIMARY and NONE, such as a Channel N string from
        /// SetChannelAssignment.
        /// </summary>
        public bool IsChannelSet(int index)
        {
            if ((sourceAssignmentString[index] == "PRIMARY") || (sourceAssignmentString[index] == "NONE")) return false;
            return true;
        }

        /// <summary>
        /// These properties expose sourceAssignmentString slots to markup; setting them changes
        /// memory only, while SetChannelAssignment also writes the registry.
        /// </summary>
        public string cableChannel
        {
            get { return sourceAssignmentString[(int)VideoSources.Cable]; }
            set { sourceAssignmentString[(int)VideoSources.Cable] = value; }
        }
        public string svideo1Channel
        {
            get { return sourceAssignmentString[(int)VideoSources.SVideo1]; }
            set { sourceAssignmentString[(int)VideoSources.SVideo1] = value; }
        }
        public string svideo2Channel
        {
            get { return sourceAssignmentString[(int)VideoSources.SVideo2]; }
            set { sourceAssignmentString[(int)VideoSources.SVideo2] = value; }
        }
        public string comp1Channel
        {
            get { return sourceAssignmentString[(int)VideoSources.Composite1]; }
            set { sourceAssignmentString[(int)VideoSources.Composite1] = value; }
        }
        public string comp2Channel
        {
            get { return sourceAssignmentString[(int)VideoSources.Composite2]; }
            set { sourceAssignmentString[(int)VideoSources.Composite2] = value; }
        }
        /// <summary>
        /// Prompt-text accessors over channelAssignmentString; InitVideo overwrites all five slots.
        /// </summary>
        public string cableChannelAssign
        {
            get { return channelAssignmentString[(int)VideoSources.Cable]; }
            set { channelAssignmentString[(int)VideoSources.Cable] = value; }
        }
        public string svideo1ChannelAssign
        {
            get { return channelAssignmentString[(int)VideoSources.SVideo1]; }
            set { channelAssignmentString[(int)VideoSources.SVideo1] = value; }
        }
        public string svideo2ChannelAssign
        {
            get { return channelAssignmentString[(int)VideoSources.SVideo2]; }
            set { channelAssignmentString[(int)VideoSources.SVideo2] = value; }
        }
        public string comp1ChannelAssign
        {
            get { return channelAssignmentString[(int)VideoSources.Composite1]; }
            set { channelAssignmentString[(int)VideoSources.Composite1] = value; }
        }
        public string comp2ChannelAssign
        {
            get { return channelAssignmentString[(int)VideoSources.Composite2]; }
            set { channelAssignmentString[(int)VideoSources.Composite2] = value; }
        }



        /// <summary>
        /// Turns keypad text into an assignment and stores it for the first source whose flag is
        /// set, checked in the order cable, composite 1, composite 2, S-Video 1, S-Video 2. -1
        /// gives NONE and 1 to 999 gives Channel N; other numbers return with no change, and
        /// non-numeric text throws in Parse and is swallowed. Example: 7 with c1 set stores Channel
        /// 7 under Composite1 in both the registry and memory.
        /// </summary>
        public void SetChannelAssignment(string newChannel, bool ca, bool c1, bool c2, bool s1, bool s2)
        {
            int ch = 0;
            string chStr = "";

            try
            {
                ch = Int32.Parse(newChannel);
                if (ch == -1)
                {
                    chStr = "NONE";
                }
                else
                {
                    if ((ch < 1) || (ch > 999)) return;
                    chStr = "Channel " + ch;
                }

                if (ca)
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "Cable", chStr);
                    sourceAssignmentString[(int)VideoSources.Cable] = chStr;
                }
                else if (c1)
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "Composite1", chStr);
                    sourceAssignmentString[(int)VideoSources.Composite1] = chStr;
                }
                else if (c2)
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "Composite2", chStr);
                    sourceAssignmentString[(int)VideoSources.Composite2] = chStr;
                }
                else if (s1)
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "S-Video1", chStr);
                    sourceAssignmentString[(int)VideoSources.SVideo1] = chStr;
                }
                else if (s2)
                {
                    RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", "S-Video2", chStr);
                    sourceAssignmentString[(int)VideoSources.SVideo2] = chStr;
                }

            }
            catch
            {

            }
        }


        /// <summary>
        /// Each source setter starts Media Center playback if it has not been started, then
        /// reroutes the crossbar to that source.
        /// </summary>
        public void SetCable()
        {
            StartMedia();
            RouteTuner((int)VideoSources.Cable);
        }

        public void SetComposite1()
        {
            StartMedia();
            RouteTuner((int)VideoSources.Composite1);
        }

        public void SetComposite2()
        {
            StartMedia();
            RouteTuner((int)VideoSources.Composite2);
        }

        public void SetSVideo1()
        {

            StartMedia();
            RouteTuner((int)VideoSources.SVideo1);
        }

        public void SetSVideo2()
        {
            StartMedia();
            RouteTuner((int)VideoSources.SVideo2);

        }
        //this is the best method to call from AvControl.xml; it switches back to the most recently selected primary

        public void StartPrimary()
        {
            StartMedia();
            RouteTuner(primaryIndex);

        }

        /// <summary>
        /// Starts playback only once until AVChooseUp clears tvStarted; an exception from PlayMedia
        /// is ignored and leaves tvStarted false, so the next call tries again.
        /// </summary>
        public void StartMedia()
        {
            try
            {
                if (tvStarted == false)
                {
                    host.MediaCenterEnvironment.PlayMedia(default(MediaType), 4, false);
                    tvStarted = true;
                }
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// Builds the graph and fills the prompts, then reads Media Center's tuner settings to find
        /// the primary source, marks it PRIMARY in the registry and reloads all five source
        /// strings. If the tuning space name comes back null, the rest is skipped; a tuning space
        /// other than AuxIn1 or Cable, or an unknown channel, returns before anything is marked.
        /// </summary>
        public void InitVideo()
        {
            // build our capture graph etc
            InitCrossbar();

            // setup defaults
            channelAssignmentString[(int)VideoSources.Cable] = "Enter a channel assignment for CABLE input:";
            // One prompt per source; the primary source's prompt is replaced further down.
            channelAssignmentString[(int)VideoSources.Composite1] = "Enter a channel assignment for COMPOSITE 1 input:";
            channelAssignmentString[(int)VideoSources.Composite2] = "Enter a channel assignment for COMPOSITE 2 input:";
            channelAssignmentString[(int)VideoSources.SVideo1] = "Enter a channel assignment for S-VIDEO 1 input:";
            channelAssignmentString[(int)VideoSources.SVideo2] = "Enter a channel assignment for S-VIDEO 2 input:";


            string keyname = GetTunerKey();
            string sourceType = RegFuncs.GetRegString(keyname + @"\UserSettings\TuneRequest\Tuning Space", "Name");
            if (sourceType != null)
            {
                if (sourceType == "AuxIn1")
                {
                    // Channels 0 to 3 map to S-Video 1, Composite 1, S-Video 2 and Composite 2, an
                    // order unlike the VideoSources numbering; other values return, and -1 skips
                    // the mapping, so sourceType and primaryIndex keep their current values.
                    int numChannel = RegFuncs.GetRegDWORD(keyname + @"\UserSettings\TuneRequest", "Channel");
                    if (numChannel != -1)
                    {
                        if (numChannel == 0) { sourceType = "S-Video1"; primaryIndex = (int)VideoSources.SVideo1; }
                        else if (numChannel == 1) { sourceType = "Composite1"; primaryIndex = (int)VideoSources.Composite1; }
                        else if (numChannel == 2) { sourceType = "S-Video2"; primaryIndex = (int)VideoSources.SVideo2; }
                        else if (numChannel == 3) { sourceType = "Composite2"; primaryIndex = (int)VideoSources.Composite2; }
                        else return;
                    }
                }
                else if (sourceType != "Cable") return;

                channelAssignmentString[primaryIndex] = "To change your primary video source, go to TV Signal Setup in the Settings menu.";
                // PRIMARY is written under the source's value name before GetVideoSourceStrings
                // runs, so the reload picks it up and the primary and channel-set tests reflect
                // it.
                RegFuncs.SetRegString(@"SOFTWARE\LANLETRA\AVControl", sourceType, "PRIMARY");

                // setup source strings for internal reference
                GetVideoSourceStrings();
            }
        } // Init end

        /// <summary>
        /// Reads the five assignments, each NONE when absent; the value names match those that
        /// SetChannelAssignment and InitVideo write.
        /// </summary>
        public void GetVideoSourceStrings()
        {
            sourceAssignmentString[(int)VideoSources.Cable] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "Cable", "NONE");
            sourceAssignmentString[(int)VideoSources.SVideo1] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "S-Video1", "NONE");
            sourceAssignmentString[(int)VideoSources.SVideo2] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "S-Video2", "NONE");
            sourceAssignmentString[(int)VideoSources.Composite1] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "Composite1", "NONE");
            sourceAssignmentString[(int)VideoSources.Composite2] = RegFuncs.GetRegString(@"SOFTWARE\LANLETRA\AVControl", "Composite2", "NONE");
        }

        // Find the Tuner keyname needed to access the TV Source in MC
        public string GetTunerKey()
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it if absent; any exception,
                // such as a lack of that access, makes the method return an empty string.
                RegistryKey MainKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Service\Video\Tuners\{A799A800-A46D-11D0-A18C-00A02401DCD4}");
            
                if (MainKey == null) { return ""; }

                string[] kname = MainKey.GetSubKeyNames();
                foreach (string s in kname)
                {
                    // The first subkey whose name starts with {, ends with } and has 38 characters
                    // wins, and its full path under HKLM is returned; if none match, the result is
                    // empty.
                    if (s.StartsWith(@"{") && s.EndsWith(@"}") && s.Length == 38)
                        return @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Service\Video\Tuners\{A799A800-A46D-11D0-A18C-00A02401DCD4}\"+ s;
                }
            } catch {
                return "";
            }
            return "";
        }

        // Create a filter for the specified category and DevicePath
        // (DevicePath is unique as is required in D.Show specs.)
        private IBaseFilter CreateFilterFromPath(Guid category, string devicePath)
        {
            // Returns null when no device in the category has a matching DevicePath.
            object source = null;

            // Get our current tuner guid
            Guid iid = typeof(IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                // String.CompareTo is culture-aware and returns 0 for equal strings; the loop
                // stops at the first match.
                if (device.DevicePath.CompareTo(devicePath) == 0)
                {                    
                    // Binds the device moniker to an object for the IBaseFilter interface, whose
                    // GUID is passed as iid.
                    device.Mon.BindToObject(null, null, ref iid, out source);
                    break;
                }
            }
            return (IBaseFilter)source;
        }

        /// <summary>
        /// Tries each video input device in turn, building a new graph and capture graph builder
        /// for it, and stops at the first one that exposes both a tuner and a crossbar. It then
        /// finds the crossbar's video and audio decoder output pins and saves the inputs now routed
        /// to them, for PerformRoute to restore later. DsError turns failing HRESULTs into
        /// exceptions, and this method does not catch them.
        /// </summary>
        public void InitCrossbar()
        {
            int hr;
            int p, q, ppinIdRelated;
            object o;

            foreach (DsDevice dev in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
            {
                // The filter from the previous iteration or an earlier call is released before the
                // next device is bound, so only the last device tried stays referenced.
                if (theVideoInputDevice != null)
                {
                    Marshal.ReleaseComObject(theVideoInputDevice);
                    theVideoInputDevice = null;
                }

                theVideoInputDevice = CreateFilterFromPath(FilterCategory.VideoInputDevice, dev.DevicePath);


                if (theVideoInputDevice != null)
                {
                    // Make a new filter graph
                    graphBuilder = (IGraphBuilder)new FilterGraph();

                    // Get the Capture Graph Builder
                    captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();

                    // Get the media control object
                    mediaControl = (IMediaControl)graphBuilder;

                    // Link the CGB with the graph
                    hr = captureGraphBuilder.SetFiltergraph(graphBuilder);
                    DsError.ThrowExceptionForHR(hr);

                    // Add our video input device to the graph */
                    hr = graphBuilder.AddFilter(theVideoInputDevice, dev.Name);
                    DsError.ThrowExceptionForHR(hr);

                    // Cleared for each device, so a tuner or crossbar from an earlier device does
                    // not carry over to this one.
                    tuner = null;
                    xbar = null;

                    /* Find the Tuner for the device */
                    hr = captureGraphBuilder.FindInterface(null, null, theVideoInputDevice, typeof(IAMTVTuner).GUID, out o);

                    // A crossbar is searched for only on a device with a tuner; the tuner search
                    // accepts any success code, but the crossbar search accepts only S_OK (0).
                    if (hr >= 0)
                    {
                        tuner = (IAMTVTuner)o;
                        o = null;

                        hr = captureGraphBuilder.FindInterface(null, null, theVideoInputDevice, typeof(IAMCrossbar).GUID, out o);

                        if (hr == 0)
                        {
                            xbar = (IAMCrossbar)o;
                            o = null;
                            break;
                        }
                    }
                }
            }      //Loop until found

            // Without a crossbar, the pin fields keep their earlier values, and RouteTuner and
            // PerformRoute do nothing.
            if (xbar != null)
            {
                
                // get_PinCounts reports the output count into p and the input count into
                // numInputPins; only the outputs are scanned here.
                hr = xbar.get_PinCounts(out p, out numInputPins);
                DsError.ThrowExceptionForHR(hr);

                // Loop over all the pins
                for (q = 0; q < p; q++)
                {
                    PhysicalConnectorType cType;

                    hr = xbar.get_CrossbarPinInfo(false, q, out ppinIdRelated, out cType);
                    DsError.ThrowExceptionForHR(hr);

                    // When several output pins share a type, the last one found wins.
                    if (cType == PhysicalConnectorType.Video_VideoDecoder)
                    {
                        VideoOutputPin = q;
                    }
                    else if (cType == PhysicalConnectorType.Audio_AudioDecoder)
                    {
                        AudioOutputPin = q;
                    }
                }

                // If we found at least one of each pin, attempt to get the current input pin
                if ((AudioOutputPin >= 0) && (VideoOutputPin >= 0))
                {
                    // get_IsRoutedTo gives the input now feeding each output; AVChooseUp passes
                    // these back to PerformRoute.
                    hr = xbar.get_IsRoutedTo(VideoOutputPin, out VideoInputPin);
                    DsError.ThrowExceptionForHR(hr);

                    hr = xbar.get_IsRoutedTo(AudioOutputPin, out AudioInputPin);
                    DsError.ThrowExceptionForHR(hr);
                }

            }//Crossbar found
        }

        /// <summary>
        /// Finds the input pin for newSource by connector type and order, then routes the saved
        /// video and audio decoder outputs to it. Cable takes the first tuner input, Composite1 and
        /// SVideo1 take the first input of their type, and Composite2 and SVideo2 take the second.
        /// Example: with inputs tuner, composite, S-Video, composite and Composite2 requested, pin
        /// 1 sets the flag and pin 3 matches, so video comes from 3 and audio from pin 3's related
        /// pin.
        /// </summary>
        public void RouteTuner(int newSource)
        {
            if ((xbar != null) && (numInputPins > 0))
            {
                // Loop over all the pins
                int NewInputAudPin = -1;
                int NewInputVidPin = -1;
                int p;
                int ppinRelated;
                bool bFoundComposite = false;
                bool bFoundSVideo = false;

                for (p = 0; p < numInputPins; p++)
                {
                    PhysicalConnectorType cType;
                    int hr;

                    // true asks about input pins; ppinRelated is the index of the pin paired with
                    // this one, which is used as the audio input.
                    hr = xbar.get_CrossbarPinInfo(true, p, out ppinRelated, out cType);
                    DsError.ThrowExceptionForHR(hr);

                    if ((cType == PhysicalConnectorType.Video_Tuner) && (newSource == (int)VideoSources.Cable))
                    {
                        NewInputVidPin = p;
                        NewInputAudPin = ppinRelated;
                        break;
                    }
                    else if (cType == PhysicalConnectorType.Video_Composite)
                    {
                        if ((newSource == (int)VideoSources.Composite1) && (bFoundComposite == false))
                        {
                            NewInputVidPin = p;
                            NewInputAudPin = ppinRelated;
                            break;
                        }
                        else if ((newSource == (int)VideoSources.Composite2) && (bFoundComposite == true))
                        {
                            NewInputVidPin = p;
                            NewInputAudPin = ppinRelated;
                            break;
                        }
                        else
                        {
                            bFoundComposite = true;
                        }
                    }
                    else if (cType == PhysicalConnectorType.Video_SVideo)
                    {
                        if ((newSource == (int)VideoSources.SVideo1) && (bFoundSVideo == false))
                        {
                            NewInputVidPin = p;
                            NewInputAudPin = ppinRelated;
                            break;
                        }
                        else if ((newSource == (int)VideoSources.SVideo2) && (bFoundSVideo == true))
                        {
                            NewInputVidPin = p;
                            NewInputAudPin = ppinRelated;
                            break;
                        }
                        else
                        {
                            bFoundSVideo = true;
                        }
                    }
                }//Sources Ready - Route it

                // If no pin matched, both new inputs stay -1 and PerformRoute changes nothing.
                PerformRoute(VideoOutputPin, AudioOutputPin, NewInputVidPin, NewInputAudPin);
            }
        }


        /// <summary>
        /// Routes the video output from InVid and the audio output from InAud; with no crossbar or
        /// any negative index, nothing is changed.
        /// </summary>
        public void PerformRoute(int OutVid, int OutAud, int InVid, int InAud)
        {
            if ((xbar != null) && (OutVid >= 0) && (InAud >= 0) && (InVid >= 0) && (OutAud >= 0))
            {
                // Connect the output pin to the related connection
                int hr = xbar.Route(OutVid, InVid);
                DsError.ThrowExceptionForHR(hr);

                // The video route is made first, so if the audio route then fails, the exception
                // leaves video already switched.
                hr = xbar.Route(OutAud, InAud);
                DsError.ThrowExceptionForHR(hr);
            }//Back to Media Center's TV (hopefully)
        }//END of PerformRoute Complete
    }
}
