// Stand-in for the host's interface definitions (platform, hardware-tree, download, transaction and
// automation contracts). Only the members that the MP platform, the stand-ins and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;

namespace torneTec.CmnDSTypes
{
    public enum SystemType { SingleProcessor, Multiprocessor }
}

namespace torneTec.PlatformManagement.Automation
{
    public enum PlatformType { Invalid = 0, VirtualPlatform = 1, MyMpPlatform = 2, PpcBoard = 10, MultiCoreBoard = 11 }

    public interface IPmPlatforms
    {
        int Count { get; }
        IEnumerator GetEnumerator();
        object Item(object Index);
        bool Contains(object Index);
        object Add(PlatformType PlatformType);
        object AddWithCustomName(PlatformType PlatformType, string PlatformName);
        bool AddProjectPlatform(object Index);
        bool AddExistingPlatform(object Index);
        bool AddExistingWithCustomName(object Index, string PlatformName);
        void Remove(object Index);
        bool RemoveAll();
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    public interface IPlatformObject : IDisposable
    {
        string PoName { get; }
        PlatformType ProvidedPlatformType { get; }
    }

    public interface ICommonPlatform : IPlatformObject
    {
        string DisplayName { get; }
        void Verify(IDictionary<string, object> verifyInfo);
        void CheckError(IDictionary<string, object> checkErrorInfo);
        void Register(IPlatformRegisterInfo registerInfo);
        void SerializeHardware(System.Xml.XmlNode parentNode);
    }

    public interface IPlatformCreationInfo { }

    public interface IPlatformRegisterInfo
    {
        string SerialNumber { get; }
        IDictionary<string, object> Configuration { get; }
        IEnumerable<IPlatformRegisterInfo> Children { get; }
    }

    public interface IPlatformRegister
    {
        IPlatformRegisterInfo RegisterInfo { get; }
        void Register(IPlatformRegisterInfo registerInfo);
    }

    public interface IContextMenuCallback
    {
        object InvokeMenuCommand(object source, int commandId);
        bool GetMenuItemEnabled(object source, int commandId);
    }

    public class CollectionEventArgs : EventArgs
    {
        public CollectionEventArgs(IPlatformObject platform) { Platform = platform; }
        public IPlatformObject Platform { get; private set; }
    }

    public class SetVisibilityEventArgs : EventArgs { }

    public interface IPlatformObjectGroup
    {
        IEnumerator<IPlatformObject> GetEnumerator();
        void Insert(IPlatformObject platform);
        IPlatformObject Add(PlatformType PlatformType);
        bool ContainsKey(string key);
        IPlatformObject Find(Predicate<IPlatformObject> match);
        IEnumerable<IPlatformObject> FindAll(Predicate<IPlatformObject> match);
        void InsertNoAddChildEvent(IPlatformObject platform);
        IPlatformObject Item(object index);
        bool Remove(object Index);
        bool RemoveAll();
        bool Replace(string key, IPlatformObject NewPlatform);
        bool UpdateKey(IPlatformObject ExistingPlatform, string NewKey);
    }

    public interface IPlatformCollection
    {
        bool Contains(object index);
        IEnumerator GetEnumerator();
        ICommonPlatform Item(object index);
    }

    public enum PlugState { PsUnplugged, PsPlugged }

    public enum ProcessorState
    {
        PsUnknown = 0,
        PsStopped = 1,
        PsRunningStopped = 2,
        PsRunningActive = 3,
        Paused = PsRunningStopped,
        Running = PsRunningActive
    }

    public enum ConnectionType { Unknown, Bus, Network }

    public enum InterfaceConnectionType { Unknown }

    public enum ConnectionState { Disconnected, Connected }

    [Flags]
    public enum LoadOption { Normal = 0, KeepData = 1, LoopData = 2, Compile = 4, Sync = 8, WriteToFlash = 16 }

    public enum FlashOption { ApplicationOnly, ApplicationAndData }

    public enum PNGDownloadResult
    {
        DrSucceeded,
        DrFailed,
        DrSteererCanceled,
        DrCurrentlyLoaded,
        success = DrSucceeded,
        failure = DrFailed,
        canceled = DrSteererCanceled,
        terminated = DrCurrentlyLoaded
    }

    public enum PNGDownloadStatus { inProgress, completed }

    public enum RTApplicationQueryResult { Cancel = 0, Reload = 1, Terminate = 2 }

    public interface IRealTimeApplication
    {
        string Name { get; }
        string FullPath { get; }
        DateTime BuildDateTime { get; }
    }

    public interface IRealTimeApplications : IEnumerable<IRealTimeApplication>
    {
        int Count { get; }
        IRealTimeApplication this[int index] { get; }
    }

    public interface IRTApplicationSupportingPlatform
    {
        IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options);
        IRealTimeApplications RTApplications { get; set; }
    }

    public interface INonControllableRTApplicationSupportingPlatform : IRTApplicationSupportingPlatform { }

    public interface IFlashSupportingPlatform
    {
        bool ClearFlash(FlashOption options);
        FlashOption Options { get; }
        string RTApplication { get; }
    }

    public interface IMCInformation
    {
        bool InstanceIsMCDevice();
        int GetCurrentCoreNumber();
    }

    public interface ISteerer
    {
        object Query(string query, params object[] arguments);
    }

    public interface IFeatureManager
    {
        object GetFeature(string featureName);
    }

    public interface IObjectFactory { }

    public enum TransactionType { TtLoad, TtLoadCode, TtChangeDebuggingState, TtChangeProcessorState, TtChangeRunningState, TtReset, TtStopRtp }

    public enum TransactionState { TsStarted, TsCommitted, TsCanceled }

    public class TransactionStateEventArgs : EventArgs
    {
        public TransactionStateEventArgs(TransactionType transaction, TransactionState newValue, IEnumerable<string> affectedPlatforms)
        {
            Transaction = transaction;
            NewValue = newValue;
            AffectedPlatforms = new List<string>(affectedPlatforms);
        }
        public TransactionType Transaction { get; private set; }
        public TransactionState NewValue { get; private set; }
        public IList<string> AffectedPlatforms { get; private set; }
    }

    /// <summary>The host's transaction service.</summary>
    public interface ITransactionState
    {
        bool RequestTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms);
        bool StartTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data);
        void FinishTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data);
        void CancelTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data);
        void ReleaseTransaction(IEnumerable<string> affectedPlatforms);
        event EventHandler<TransactionStateEventArgs> TransactionStateChanging;
        event EventHandler<TransactionStateEventArgs> TransactionStateChanged;
    }

    public interface IMultiprocessorMember
    {
        string ProcessorName { get; set; }
        bool IsMpMember { get; set; }
        IRealTimeApplication LoadMPApplication(string targetPath, LoadOption options);
        void ResetRtp();
        void WriteHWCheckKeyword();
        void StartHardwareCheckLoop();
        bool WaitForHardwareCheckLoop(int timeout);
        void ResetIO();
        void WriteOptionalCPUArray(List<int> cpuArray);
        void ClearOptionalCPUArray();
        bool IsMemberApplicationTerminated();
    }

    public interface IXGridProvider
    {
        void BringToFront();
    }

    public interface IFlashManagementProvider
    {
        bool ClearFlash(IPlatformObject platform);
    }

    public interface IVerifyCheckErrorProvider { }

    public static class PlatformManagementConstants
    {
        public const string VerifyAndCheckErrorProvider = "VerifyAndCheckErrorProvider";
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces
{
    using torneTec.InterfaceDefinitions.PlatformManagement;

    public enum PlatformInformation
    {
        Name, PlatformType, PlugState, RunningState, ProcessorState, SerialNumber, ProcessorName,
        GigalinkTopology, OptionalCPUValue, IsNonControllablePlatform, NominalSampleTimeInSec,
        BoardName, ConnectionType, DowloadTimeout, RtApplicationSupport
    }

    public interface IPlatformInformation
    {
        bool HasPlatformInformation(PlatformInformation poInformation);
        object GetPlatformInformation(PlatformInformation poInformation);
    }

    public interface IHardwareNode
    {
        string HardwareType { get; }
        string Name { get; }
        string DSNumber { get; }
        IHardwareNode Parent { get; }
        IHardwareTree HardwareTree { get; }
    }

    public interface IHardwareTree
    {
        IPlatformObject OwnerPlatform { get; }
        IEnumerable<IHardwareNode> FindNodes(Func<IHardwareNode, bool> match);
    }

    /// <summary>Detection result of a board or system.</summary>
    public struct DetectionInfo
    {
        public bool Detected { get; set; }
        public ProcessorState RunningState { get; set; }
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces
{
    using torneTec.InterfaceDefinitions.PlatformManagement;

    public interface IMPConfiguration
    {
        int ConfigurationMode { get; set; }
        ConnectionState ConnectionState { get; }
        string GetProcessorName(object index);
        bool IsAutomated { get; }
        IPlatformObjectGroup Platforms { get; }
        PlatformType SystemType { get; set; }
        bool CheckMpTopology();
        bool TopologyCheckEnabled { get; set; }
    }

    public interface IMultiprocessorPlatform
    {
        IPlatformCollection Platforms { get; }
    }

}

namespace torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess
{
    /// <summary>The host's access to the boards' driver library.</summary>
    public interface IClibAccessManagement { }

    public class ClibAccessException : Exception
    {
        public ClibAccessException(int dspErrorCode) : base("Driver access error " + dspErrorCode) { DspErrorCode = dspErrorCode; }
        public int DspErrorCode { get; private set; }
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Internal
{
    public interface IFacadeFactory
    {
        object NewFacade(object argument);
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Automation
{
    using torneTec.CmnDSTypes;

    public interface IRtpInfo
    {
        string Name { get; }
        int ServiceId { get; }
        int PlatformType { get; }
        bool Enabled { get; }
        string TargetPath { get; }
    }

    public interface ISdfParseResult2
    {
        SystemType SystemType { get; }
        IEnumerable<IRtpInfo> RtpInfos { get; }
    }

    public interface ISdfParser2
    {
        ISdfParseResult2 ParseCompleteFile(string sdfFile);
    }
}
