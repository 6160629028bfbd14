// Stand-in for a processor board (a device) and its platform: one board made from a section of a
// boards file (see boards.ini). It keeps its application, flash, CPU array and hardware-check state
// in memory and says on the console what it does; no hardware is touched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.Utils;

namespace torneTec.PlatformManagement.PlatformObjects
{
    /// <summary>
    /// A board made from a boards-file section: Name, Serial, BoardType, Links (four serials, 0 for
    /// not connected; no key: the board can't tell), Plugged, Core (multi-core core number),
    /// CpuValue, VcmModuleVersion (XML), IOBoards (comma list), Connection, SampleTime.
    /// </summary>
    public class PhsBasePlatformNG : BasePlatformNG, IMultiprocessorMember, INonControllableRTApplicationSupportingPlatform,
        IMCInformation, IFlashSupportingPlatform
    {
        private readonly int serial;
        private readonly PlatformType boardType;
        private readonly int[] links;
        private readonly int core;
        private readonly int cpuValue;
        private readonly string vcmModuleVersion;
        private readonly string[] ioBoards;
        private readonly ConnectionType connection;
        private readonly double sampleTime;
        private ProcessorState state = ProcessorState.PsStopped;
        private IRealTimeApplication application;
        private bool terminated;
        private IRealTimeApplication flashApplication;
        private string processorName = string.Empty;

        public PhsBasePlatformNG(IPlatformCreationInfo creationInfo, Section section)
            : base(creationInfo, section["Name"] ?? section.Name)
        {
            serial = int.Parse(section["Serial"]);
            boardType = (PlatformType)Enum.Parse(typeof(PlatformType), section["BoardType"] ?? "PpcBoard", true);
            links = section["Links"] == null ? null : section["Links"].Split(',').Select(l => int.Parse(l.Trim())).ToArray();
            Present = !string.Equals(section["Plugged"], "False", StringComparison.OrdinalIgnoreCase);
            core = section["Core"] == null ? -1 : int.Parse(section["Core"]);
            cpuValue = section["CpuValue"] == null ? 0 : int.Parse(section["CpuValue"]);
            vcmModuleVersion = section["VcmModuleVersion"] ?? "<VcmModuleVersion/>";
            ioBoards = (section["IOBoards"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(b => b.Trim()).ToArray();
            connection = section["Connection"] == null ? ConnectionType.Bus : (ConnectionType)Enum.Parse(typeof(ConnectionType), section["Connection"], true);
            sampleTime = section["SampleTime"] == null ? 0.001 : double.Parse(section["SampleTime"], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Whether the board is physically there (detection finds it).</summary>
        public bool Present { get; set; }
        public IList<int> OptionalCpuArray { get; private set; }
        public string HardwareCheckState { get; private set; }
        public IClibAccessManagement LastClibAccess { get; private set; }
        public IEnumerable<string> DynamicBoardProperties { get { return new[] { "RunningState" }; } }

        private void Say(string text) { Console.WriteLine("board {0}: {1}", PoName, text); }

        #region platform
        protected override PlatformType PlatformTypeInternal { get { return boardType; } }
        protected override int GetSubModuleNumber() { return 1700; }
        protected override IEnumerable<string> BoardProperties { get { return new[] { "SerialNumber", "BoardName", "VcmModuleVersion" }; } }
        protected override double VerficationTimespan { get { return 1000; } }
        protected override PlatformVerificationHelper CreatePlatformVerificationHelper() { return new PhsPlatformVerificationHelper(this); }
        protected override IPNGDownloadManager NewDownloadManager() { return new PhsDownloadManager(this); }
        protected override string RTApplicationFileFilter { get { return "Real-time application (*.ppc)|*.ppc"; } }
        protected override object NewAutomationFacade() { return new PhsPlatformAutomation(this); }

        protected override HardwareNodesBuilder NewHardwareNodesBuilder(Func<string, string> uniqueStringGetter,
            Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler)
        {
            return new PhsHardwareNodesBuilder(this, XmlParserInternal, uniqueStringGetter, modifyHandler);
        }

        public override string PlatformNodes
        {
            get
            {
                return "<Nodes>"
                    + "<Node Type=\"Net\"/>"
                    + "<Node Type=\"MultiCore\"><Property Name=\"Core\"/></Node>"
                    + "<Node Type=\"ProcessorBoard\"><Property Name=\"SerialNumber\"/><Property Name=\"ProcessorName\"/>"
                    + "<Property Name=\"RunningState\"/><Property Name=\"Application\"/></Node>"
                    + "<Node Type=\"IOBoard\"><Property Name=\"Position\"/></Node>"
                    + "</Nodes>";
            }
        }

        /// <summary>Answers a property of the board's ProcessorBoard node.</summary>
        internal object GetBoardProperty(string name)
        {
            switch (name)
            {
                case "SerialNumber": return serial;
                case "BoardName": return GetPlatformInformation(PlatformInformation.BoardName);
                case "ProcessorName": return processorName;
                case "RunningState": return state;
                case "Application": return application == null ? null : application.Name;
                case "VcmModuleVersion": return vcmModuleVersion;
                case "CpuValue": return cpuValue;
                case "Core": return core;
                default: return null;
            }
        }

        internal int Core { get { return core; } }
        internal int Serial { get { return serial; } }
        internal IEnumerable<string> IOBoards { get { return ioBoards; } }

        public void UpdateProperties(List<string> names)
        {
            IHardwareNode node = FindNodes(n => n.HardwareType == "ProcessorBoard").First();
            ((SimpleHardwareNode)node).UpdateProperties(names);
            UpdatePlatformNode(node);
        }

        public void CheckError(IClibAccessManagement clibAccess, bool showMessages)
        {
            LastClibAccess = clibAccess;
        }
        #endregion

        #region information
        protected override bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            return poInformation != PlatformInformation.DowloadTimeout && poInformation != PlatformInformation.RtApplicationSupport;
        }

        protected override object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            switch (poInformation)
            {
                case PlatformInformation.RunningState:
                case PlatformInformation.ProcessorState:
                    return state;
                case PlatformInformation.SerialNumber: return serial;
                case PlatformInformation.ProcessorName: return processorName;
                case PlatformInformation.OptionalCPUValue: return cpuValue;
                case PlatformInformation.IsNonControllablePlatform: return true;
                case PlatformInformation.NominalSampleTimeInSec: return sampleTime;
                case PlatformInformation.BoardName: return boardType.ToString();
                case PlatformInformation.ConnectionType: return connection;
                case PlatformInformation.GigalinkTopology:
                    if (!Present)
                    {
                        throw new PlatformMessageException(NewMessageWithModuleName(new BaseMessage(Severity.Error) { SubModuleNumber = 1700, MessageCode = 1 }, PoName));
                    }
                    if (links == null)
                    {
                        return NewMessageWithModuleName(new BaseMessage(Severity.Warning) { SubModuleNumber = 1700, MessageCode = 2 }, PoName);
                    }
                    return links.ToList();
                default:
                    return base.GetPlatformInformationInternal(poInformation);
            }
        }
        #endregion

        #region real-time application
        protected override IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options, bool silent)
        {
            return LoadMPApplication(applicationFullPath, options);
        }

        internal IRealTimeApplication Application { get { return application; } }

        /// <summary>Stops the running application; false when the board is not there.</summary>
        internal bool Stop()
        {
            if (!Present)
            {
                Say("not reachable, not stopped");
                return false;
            }
            state = ProcessorState.PsStopped;
            terminated = application != null;
            Say("stopped");
            return true;
        }
        #endregion

        #region IMultiprocessorMember
        public string ProcessorName
        {
            get { return processorName; }
            set { processorName = value ?? string.Empty; }
        }

        public bool IsMpMember { get; set; }

        public IRealTimeApplication LoadMPApplication(string targetPath, LoadOption options)
        {
            if (!File.Exists(targetPath))
            {
                Say("no file " + targetPath);
                return null;
            }
            application = new RealTimeApplication(targetPath, Path.GetFileNameWithoutExtension(targetPath), File.GetLastWriteTime(targetPath));
            terminated = false;
            state = ProcessorState.PsRunningActive;
            if ((options & LoadOption.WriteToFlash) != 0)
            {
                flashApplication = application;
            }
            Say("loaded " + Path.GetFileName(targetPath) + ((options & LoadOption.WriteToFlash) != 0 ? " into flash" : string.Empty) + ", running");
            return application;
        }

        public void ResetRtp()
        {
            Stop();
            Say("reset");
        }

        /// <summary>The keyword takes the application's place, so the core no longer runs it.</summary>
        public void WriteHWCheckKeyword()
        {
            state = ProcessorState.PsStopped;
            terminated = application != null;
            HardwareCheckState = "keyword written";
        }

        public void StartHardwareCheckLoop() { HardwareCheckState = "check loop running"; }

        public bool WaitForHardwareCheckLoop(int timeout)
        {
            bool finished = HardwareCheckState == "check loop running" || core > 0;
            HardwareCheckState = finished ? "checked" : "check timed out";
            return finished;
        }

        public void ResetIO() { Say("IO reset"); }

        public void WriteOptionalCPUArray(List<int> cpuArray) { OptionalCpuArray = cpuArray.ToList(); }

        public void ClearOptionalCPUArray() { OptionalCpuArray = null; }

        public bool IsMemberApplicationTerminated() { return application != null && terminated; }
        #endregion

        #region IMCInformation
        public bool InstanceIsMCDevice() { return core >= 0; }

        public int GetCurrentCoreNumber() { return core; }
        #endregion

        #region IFlashSupportingPlatform
        public bool ClearFlash(FlashOption options)
        {
            if (!Present)
            {
                Say("not reachable, flash not cleared");
                return false;
            }
            flashApplication = null;
            Say("flash cleared (" + options + ")");
            return true;
        }

        public FlashOption Options { get { return FlashOption.ApplicationAndData; } }

        public string RTApplication { get { return flashApplication == null ? null : flashApplication.FullPath; } }
        #endregion

        #region context menu
        public override object InvokeMenuCommand(object source, int commandId)
        {
            IHardwareNode node = source as IHardwareNode;
            string done;
            switch (commandId)
            {
                case 3:
                    done = Stop() ? "stopped" : "not stopped";
                    break;
                case 6:
                    done = ClearFlash(Options) ? "flash cleared" : "flash not cleared";
                    break;
                default:
                    done = "no action";
                    break;
            }
            string text = string.Format("command {0} on {1}: {2}", commandId, node == null ? "?" : node.Name, done);
            Say(text);
            return text;
        }

        public override bool GetMenuItemEnabled(object source, int commandId) { return commandId == 3 || commandId == 6; }
        #endregion
    }

    /// <summary>Detects the stand-in board: detected when it is there.</summary>
    public class PhsPlatformVerificationHelper : PlatformVerificationHelper
    {
        public PhsPlatformVerificationHelper(PhsBasePlatformNG owner) : base(owner) { }

        public override DetectionInfo DetectBoard()
        {
            PhsBasePlatformNG board = (PhsBasePlatformNG)OwnerPlatform;
            return new DetectionInfo
            {
                Detected = board.Present,
                RunningState = (ProcessorState)board.GetPlatformInformation(PlatformInformation.RunningState)
            };
        }

        public void Verify(IClibAccessManagement clibAccess) { Verify(); }
    }

    /// <summary>The stand-in board's download manager.</summary>
    public class PhsDownloadManager : BaseDownloadManagerNG<PhsBasePlatformNG>
    {
        public PhsDownloadManager(PhsBasePlatformNG board) : base(board, board, board.MessageWrapper, null) { }

        public override event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;

        public override IEnumerable<IRealTimeApplication> GetLoadedApplications()
        {
            return Context.Application == null ? new IRealTimeApplication[0] : new[] { Context.Application };
        }

        public override PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer, out IRealTimeApplication loadedApplication)
        {
            loadedApplication = Context.LoadMPApplication(application, LoadOption.Compile | LoadOption.Sync);
            return loadedApplication == null ? PNGDownloadResult.failure : PNGDownloadResult.success;
        }

        public override PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer)
        {
            IRealTimeApplication loaded;
            return LoadRealTimeApplication(application, steerer, out loaded);
        }

        public bool StopRtp() { return Context.Stop(); }
    }

    /// <summary>Builds the board's tree: Interface -> [Net ->] [MultiCore ->] ProcessorBoard -> IOBoard.</summary>
    internal class PhsHardwareNodesBuilder : HardwareNodesBuilder
    {
        private readonly PhsBasePlatformNG board;

        public PhsHardwareNodesBuilder(PhsBasePlatformNG board, PlatformXmlParser xmlParser, Func<string, string> uniqueStringGetter,
            Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler)
            : base(board, xmlParser, uniqueStringGetter, modifyHandler, null)
        {
            this.board = board;
        }

        protected override void CreateSubNodes(SimpleHardwareNode parent)
        {
            SimpleHardwareNode node = null;
            switch (parent.HardwareType)
            {
                case "Interface":
                    node = IsNetworkConnection() ? CreateNetNode() : NextBelowNet();
                    break;
                case "Net":
                    node = NextBelowNet();
                    break;
                case "MultiCore":
                    node = NewNode("ProcessorBoard", board.PoName, board.GetBoardProperty);
                    break;
                case "ProcessorBoard":
                    int position = 0;
                    foreach (string ioBoard in board.IOBoards)
                    {
                        int slot = ++position;
                        SimpleHardwareNode io = NewNode("IOBoard", ioBoard, name => name == "Position" ? (object)slot : null);
                        io.DsNumber = "ioboard";
                        InsertHardwareNode(io, parent);
                    }
                    return;
                default:
                    return;
            }
            if (node.HardwareType == "ProcessorBoard")
            {
                node.DsNumber = board.ProvidedPlatformType.ToString().ToLower();
            }
            InsertHardwareNode(node, parent);
            CreateSubNodes(node);
        }

        private SimpleHardwareNode NextBelowNet()
        {
            if (!board.InstanceIsMCDevice())
            {
                return NewNode("ProcessorBoard", board.PoName, board.GetBoardProperty);
            }
            SimpleHardwareNode multiCore = NewNode("MultiCore", "MultiCore " + board.PoName, board.GetBoardProperty);
            multiCore.MergeId = board.Serial;
            return multiCore;
        }
    }

    /// <summary>The stand-in board's automation facade.</summary>
    public class PhsPlatformAutomation
    {
        private readonly PhsBasePlatformNG board;
        public PhsPlatformAutomation(PhsBasePlatformNG board) { this.board = board; }
        public string Name { get { return board.PoName; } }
        public string ProcessorName { get { return board.ProcessorName; } }
        public override string ToString() { return Name + " (" + ProcessorName + ")"; }
    }
}
