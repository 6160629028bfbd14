// Stand-in for the host program's services: the feature manager with its providers (SDF parser,
// XGrid window, flash management), the transaction service, the driver access handed to
// verification, and the registry entries and creation info that the host gives platforms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.CmnDSTypes;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.Utils;

namespace torneTec.PlatformManagement.Host
{
    public class PlatformCreationInfo : IPlatformCreationInfo { }

    public class ClibAccessManagement : IClibAccessManagement { }

    public class PlatformRegisterInfo : IPlatformRegisterInfo
    {
        public PlatformRegisterInfo(string serialNumber)
        {
            SerialNumber = serialNumber;
            Configuration = new Dictionary<string, object>();
            ChildList = new List<IPlatformRegisterInfo>();
        }
        public string SerialNumber { get; private set; }
        public IDictionary<string, object> Configuration { get; private set; }
        public List<IPlatformRegisterInfo> ChildList { get; private set; }
        public IEnumerable<IPlatformRegisterInfo> Children { get { return ChildList; } }
    }

    /// <summary>The host's one feature manager; it is also its object factory and transaction service.</summary>
    public class HostServices : IFeatureManager, IObjectFactory, ITransactionState
    {
        private readonly Dictionary<string, object> features = new Dictionary<string, object>();
        private readonly HashSet<string> heldPlatforms = new HashSet<string>();

        public HostServices()
        {
            features["SdfParserProvider"] = new SdfParser();
            features["XGridProvider"] = new XGridProvider();
            features["FlashManagementProvider"] = new FlashManagementProvider();
        }

        public object GetFeature(string featureName)
        {
            object feature;
            return features.TryGetValue(featureName, out feature) ? feature : null;
        }

        #region transactions
        public event EventHandler<TransactionStateEventArgs> TransactionStateChanging;
        public event EventHandler<TransactionStateEventArgs> TransactionStateChanged;

        /// <summary>Holds the platforms for one transaction; refused while another holds one of them.</summary>
        public bool RequestTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms)
        {
            lock (heldPlatforms)
            {
                if (affectedPlatforms.Any(heldPlatforms.Contains))
                {
                    return false;
                }
                heldPlatforms.UnionWith(affectedPlatforms);
                return true;
            }
        }

        public bool StartTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data)
        {
            Raise(transaction, TransactionState.TsStarted, affectedPlatforms);
            return true;
        }

        public void FinishTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data)
        {
            ReleaseTransaction(affectedPlatforms);
            Raise(transaction, TransactionState.TsCommitted, affectedPlatforms);
        }

        public void CancelTransaction(TransactionType transaction, IEnumerable<string> affectedPlatforms, object data)
        {
            ReleaseTransaction(affectedPlatforms);
            Raise(transaction, TransactionState.TsCanceled, affectedPlatforms);
        }

        public void ReleaseTransaction(IEnumerable<string> affectedPlatforms)
        {
            lock (heldPlatforms)
            {
                heldPlatforms.ExceptWith(affectedPlatforms);
            }
        }

        private void Raise(TransactionType transaction, TransactionState state, IEnumerable<string> affectedPlatforms)
        {
            TransactionStateEventArgs args = new TransactionStateEventArgs(transaction, state, affectedPlatforms);
            if (TransactionStateChanging != null)
            {
                TransactionStateChanging(this, args);
            }
            if (TransactionStateChanged != null)
            {
                TransactionStateChanged(this, args);
            }
        }
        #endregion
    }

    /// <summary>The host's grid window; this stand-in only says that it comes to the front.</summary>
    public class XGridProvider : IXGridProvider
    {
        public int Calls { get; private set; }

        public void BringToFront()
        {
            Calls++;
            Console.WriteLine("XGrid: the host's grid window comes to the front");
        }
    }

    public class FlashManagementProvider : IFlashManagementProvider
    {
        public bool ClearFlash(IPlatformObject platform)
        {
            IFlashSupportingPlatform flash = (IFlashSupportingPlatform)platform;
            return flash.ClearFlash(flash.Options);
        }
    }

    public class RtpInfo : IRtpInfo
    {
        public string Name { get; set; }
        public int ServiceId { get; set; }
        public int PlatformType { get; set; }
        public bool Enabled { get; set; }
        public string TargetPath { get; set; }
    }

    public class SdfParseResult : ISdfParseResult2
    {
        public SystemType SystemType { get; set; }
        public IEnumerable<IRtpInfo> RtpInfos { get; set; }
    }

    /// <summary>
    /// Parses a plain INI-style .sdf: [System] Type=Multiprocessor; every other section is one part
    /// with Name, ServiceId, PlatformType, Enabled and TargetPath (relative to the .sdf).
    /// </summary>
    public class SdfParser : ISdfParser2
    {
        public ISdfParseResult2 ParseCompleteFile(string sdfFile)
        {
            IniFile file = IniFile.Read(sdfFile);
            string folder = Path.GetDirectoryName(Path.GetFullPath(sdfFile));
            Section system = file.Sections.FirstOrDefault(s => s.Name == "System");
            return new SdfParseResult
            {
                SystemType = (SystemType)Enum.Parse(typeof(SystemType), system == null ? "SingleProcessor" : system["Type"], true),
                RtpInfos = file.Sections.Where(s => s != system).Select(s => (IRtpInfo)new RtpInfo
                {
                    Name = s["Name"],
                    ServiceId = int.Parse(s["ServiceId"] ?? "0"),
                    PlatformType = (int)Enum.Parse(typeof(PlatformType), s["PlatformType"], true),
                    Enabled = !string.Equals(s["Enabled"], "False", StringComparison.OrdinalIgnoreCase),
                    TargetPath = Path.GetFullPath(Path.Combine(folder, s["TargetPath"]))
                }).ToList()
            };
        }
    }
}
