// Stand-in for the host framework's platform base classes: name, feature manager, message wrappers,
// plug state, verification helper, download manager, node-definition parser, hardware tree,
// platform nodes and the host's transaction events. Public surfaces that the host and automation
// call hand on to the protected members that a platform overrides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Foundation.PlatformNodes;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;

namespace torneTec.PlatformManagement.PlatformObjects
{
    public class UpdatePlatformEventArgs : EventArgs
    {
        public UpdatePlatformEventArgs(IHardwareNode node) { Node = node; }
        public IHardwareNode Node { get; private set; }
    }

    public class PlatformTreeEventArgs : EventArgs
    {
        public PlatformTreeEventArgs(IHardwareNode root) { Root = root; }
        public IHardwareNode Root { get; private set; }
    }

    public class PlatformVerificationEventArgs : EventArgs
    {
        public PlatformVerificationEventArgs(DetectionInfo detectionInfo) { DetectionInfo = detectionInfo; }
        public DetectionInfo DetectionInfo { get; private set; }
    }

    public abstract class BasePlatform : IPlatformObject
    {
        private readonly string platformName;

        protected BasePlatform(IPlatformCreationInfo creationInfo, string platformName)
        {
            CreationInfo = creationInfo;
            this.platformName = platformName;
        }

        protected IPlatformCreationInfo CreationInfo { get; private set; }
        public string PlatformName { get { return PlatformNameInternal; } }
        protected string PlatformNameInternal { get { return platformName; } }
        public string PoName { get { return platformName; } }
        public IPlatformObject OwnerPlatform { get { return this; } }
        public PlatformType ProvidedPlatformType { get { return PlatformTypeInternal; } }
        protected abstract PlatformType PlatformTypeInternal { get; }

        public void Dispose() { Dispose(true); }
        protected abstract void Dispose(bool disposing);
    }

    public abstract class BasePlatformNG : BasePlatform, ICommonPlatform, IPlatformInformation, IHardwareTree,
        IRTApplicationSupportingPlatform, IContextMenuCallback, IPlatformRegister, IFacadeFactory
    {
        private BasePlatformVerificationHelper verificationHelper;
        private bool verificationHelperDestroyed;
        private SimpleHardwareNode root;
        private PlatformNodesBuilder platformNodesBuilder;
        private ITransactionState transactionState;
        protected PlugState plugState = PlugState.PsUnplugged;

        protected BasePlatformNG(IPlatformCreationInfo creationInfo, string platformName) : base(creationInfo, platformName)
        {
            MessageWrapper = new MessageWrapper();
        }

        #region host-facing events
        public event EventHandler<UpdatePlatformEventArgs> OnUpdateNode;
        public event EventHandler<PlatformTreeEventArgs> OnRemovePlatformTree;
        public event EventHandler<PlatformTreeEventArgs> OnCreatePlatformTree;
        public event EventHandler PlatformPlugged;
        public event EventHandler PlatformUnplugged;
        public event EventHandler<RtaLoadProgressEventArgs> DownloadProgress;
        #endregion

        #region state
        protected IFeatureManager FeatureManager { get; private set; }
        public MessageWrapper MessageWrapper { get; private set; }
        protected IMessageWrapper TLSMessageWrapper { get { return MessageWrapper; } }
        protected bool Disposed { get; private set; }
        protected PlugState PlugStateInternal { get { return plugState; } }
        protected PlatformXmlParser XmlParserInternal { get; private set; }
        protected HardwareNodesBuilder HardwareNodesBuilderInternal { get; private set; }
        protected IHardwareTree HardwareTreeInternal { get { return this; } }
        protected IPNGDownloadManager DownloadManagerInternal { get; set; }
        public IHardwareNode Root { get { return root; } }

        public IPNGDownloadManager DownloadManager
        {
            get { return DownloadManagerInternal ?? (DownloadManagerInternal = NewDownloadManager()); }
        }

        /// <summary>Created on first use; destroyed with the platform.</summary>
        public BasePlatformVerificationHelper VerificationHelper
        {
            get
            {
                if (verificationHelper == null && !verificationHelperDestroyed)
                {
                    verificationHelper = CreatePlatformVerificationHelper();
                }
                return verificationHelper;
            }
        }

        /// <summary>The platform-node tree as the host shows it, built anew from the hardware tree.</summary>
        public IPlatformNode PlatformRootNode { get { return platformNodesBuilder.Build(root); } }
        #endregion

        #region what platforms provide
        protected abstract int GetSubModuleNumber();
        protected abstract IEnumerable<string> BoardProperties { get; }
        protected abstract double VerficationTimespan { get; }
        protected abstract PlatformVerificationHelper CreatePlatformVerificationHelper();
        protected abstract IPNGDownloadManager NewDownloadManager();
        protected abstract string RTApplicationFileFilter { get; }
        protected abstract HardwareNodesBuilder NewHardwareNodesBuilder(Func<string, string> uniqueStringGetter,
            Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler);
        public abstract string PlatformNodes { get; }

        protected virtual PlatformNodesBuilder NewPlatformNodesBuilder()
        {
            return new PlatformNodesBuilder(this, FeatureManager, XmlParserInternal, PlatformNodes);
        }

        public virtual ChildNodesSort<IPlatformNode> ChildNodesSorter
        {
            get { return (parent, children) => children; }
        }

        protected virtual string DisplayNameInternal { get { return PlatformNameInternal; } }
        protected virtual object NewAutomationFacade() { return null; }
        protected virtual void ConnectToHardware(ProcessorState runningState) { }
        protected virtual void TransactionStateChanging(TransactionStateEventArgs e) { }
        protected virtual void TransactionStateChanged(TransactionStateEventArgs e) { }
        #endregion

        public virtual bool Create(object featureManager, object configuration)
        {
            FeatureManager = featureManager as IFeatureManager;
            verificationHelper = CreatePlatformVerificationHelper();
            XmlParserInternal = new PlatformXmlParser(PlatformNodes);
            HardwareNodesBuilderInternal = NewHardwareNodesBuilder(name => name, (reason, node, parent) => true);
            root = HardwareNodesBuilderInternal.CreateTree();
            platformNodesBuilder = NewPlatformNodesBuilder();

            transactionState = FeatureManager as ITransactionState;
            if (transactionState != null)
            {
                transactionState.TransactionStateChanging += TransactionService_StateChanging;
                transactionState.TransactionStateChanged += TransactionService_StateChanged;
            }

            EventHandler<PlatformTreeEventArgs> created = OnCreatePlatformTree;
            if (created != null)
            {
                created(this, new PlatformTreeEventArgs(root));
            }
            return true;
        }

        private void TransactionService_StateChanging(object sender, TransactionStateEventArgs e) { TransactionStateChanging(e); }
        private void TransactionService_StateChanged(object sender, TransactionStateEventArgs e) { TransactionStateChanged(e); }

        #region verification
        internal void EvaluatePlatformStates(PlatformVerificationEventArgs e) { EvaluatePlatformStates(e, false); }

        protected virtual void EvaluatePlatformStates(PlatformVerificationEventArgs e, bool quiet)
        {
            if (e.DetectionInfo.Detected && plugState == PlugState.PsUnplugged)
            {
                plugState = PlugState.PsPlugged;
                OnPlatformPlugged(this, EventArgs.Empty);
                ConnectToHardware(e.DetectionInfo.RunningState);
            }
            else if (!e.DetectionInfo.Detected && plugState == PlugState.PsPlugged)
            {
                plugState = PlugState.PsUnplugged;
                OnPlatformUnplugged(this, EventArgs.Empty);
            }
        }

        protected void OnPlatformPlugged(object sender, EventArgs e)
        {
            if (PlatformPlugged != null)
            {
                PlatformPlugged(sender, e);
            }
        }

        protected void OnPlatformUnplugged(object sender, EventArgs e)
        {
            if (PlatformUnplugged != null)
            {
                PlatformUnplugged(sender, e);
            }
        }

        protected void DestroyVerificationHelper()
        {
            verificationHelperDestroyed = true;
            verificationHelper = null;
        }

        public virtual void Verify(IDictionary<string, object> verifyInfo) { VerificationHelper.Verify(); }

        public virtual void CheckError(IDictionary<string, object> checkErrorInfo) { }
        #endregion

        #region tree
        public IEnumerable<IHardwareNode> FindNodes(Func<IHardwareNode, bool> match)
        {
            return root == null ? Enumerable.Empty<IHardwareNode>() : root.SelfAndDescendants().Where(match).ToList();
        }

        /// <summary>Tells the host that a node's platform node needs refreshing.</summary>
        protected void UpdatePlatformNode(IHardwareNode node)
        {
            if (OnUpdateNode != null)
            {
                OnUpdateNode(this, new UpdatePlatformEventArgs(node));
            }
        }

        protected void OnOnRemovePlatformTree(object sender, PlatformTreeEventArgs e)
        {
            if (OnRemovePlatformTree != null)
            {
                OnRemovePlatformTree(sender, e);
            }
        }
        #endregion

        #region information, menu, register, support info
        public string DisplayName { get { return DisplayNameInternal; } }

        public bool HasPlatformInformation(PlatformInformation poInformation) { return HasPlatformInformationInternal(poInformation); }

        public object GetPlatformInformation(PlatformInformation poInformation) { return GetPlatformInformationInternal(poInformation); }

        protected virtual bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            return poInformation == PlatformInformation.Name || poInformation == PlatformInformation.PlatformType
                || poInformation == PlatformInformation.PlugState;
        }

        protected virtual object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            switch (poInformation)
            {
                case PlatformInformation.Name: return PoName;
                case PlatformInformation.PlatformType: return ProvidedPlatformType.ToString();
                case PlatformInformation.PlugState: return plugState == PlugState.PsPlugged;
                default: return null;
            }
        }

        public virtual object InvokeMenuCommand(object source, int commandId) { return null; }

        public virtual bool GetMenuItemEnabled(object source, int commandId) { return true; }

        public IPlatformRegisterInfo RegisterInfo { get; private set; }

        public virtual void Register(IPlatformRegisterInfo registerInfo) { RegisterInfo = registerInfo; }

        public virtual void SerializeHardware(XmlNode parentNode) { }

        protected bool CheckValueToWriteIntoSupportFile(string propertyName, object value)
        {
            return value != null && !string.IsNullOrEmpty(value.ToString());
        }

        public static BaseMessage NewMessageWithModuleName(BaseMessage message, string moduleName)
        {
            message.ModuleName = moduleName;
            return message;
        }

        object IFacadeFactory.NewFacade(object argument) { return NewAutomationFacade(); }
        #endregion

        #region real-time application
        IRealTimeApplication IRTApplicationSupportingPlatform.LoadRTApplication(string applicationFullPath, LoadOption options)
        {
            return LoadRTApplication(applicationFullPath, options, false);
        }

        protected virtual IRealTimeApplication LoadRTApplication(string applicationFullPath, LoadOption options, bool silent)
        {
            return LoadRtApplicationInternal(applicationFullPath, options, (platforms, data) => true, (platforms, data) => { }, (platforms, data) => { });
        }

        protected virtual IRealTimeApplication LoadRtApplicationInternal(string applicationFullPath, LoadOption options,
            Func<IEnumerable<string>, object, bool> startTransactionFunctor, Action<IEnumerable<string>, object> finishTransactionFunctor,
            Action<IEnumerable<string>, object> cancelTransactionFunctor)
        {
            return null;
        }

        public virtual IRealTimeApplications RTApplications
        {
            get { return new RealTimeApplications(DownloadManager.GetLoadedApplications()); }
            set { }
        }

        /// <summary>Asks the user for an application file; null when the dialog is cancelled.</summary>
        protected string GetRTApplicationPathInterActive()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = RTApplicationFileFilter;
                dialog.CheckFileExists = true;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        protected void DownloadManager_DownloadProgressed(object sender, RtaLoadProgressEventArgs e)
        {
            if (DownloadProgress != null)
            {
                DownloadProgress(this, e);
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                if (transactionState != null)
                {
                    transactionState.TransactionStateChanging -= TransactionService_StateChanging;
                    transactionState.TransactionStateChanged -= TransactionService_StateChanged;
                }
                OnOnRemovePlatformTree(this, new PlatformTreeEventArgs(root));
                if (DownloadManagerInternal != null)
                {
                    DownloadManagerInternal.Dispose();
                }
                Disposed = true;
            }
        }
    }

    /// <summary>Detects the platform's board and hands the result to the owner.</summary>
    public abstract class BasePlatformVerificationHelper
    {
        protected BasePlatformVerificationHelper(IPlatformObject owner)
        {
            OwnerPlatform = owner;
            VerificationEnabled = true;
        }

        public IPlatformObject OwnerPlatform { get; private set; }
        public bool VerificationEnabled { get; set; }
        public DetectionInfo LastDetectionInfo { get; private set; }

        public virtual void Verify()
        {
            if (!VerificationEnabled)
            {
                return;
            }
            LastDetectionInfo = DetectBoard();
            BasePlatformNG owner = OwnerPlatform as BasePlatformNG;
            if (owner != null)
            {
                owner.EvaluatePlatformStates(new PlatformVerificationEventArgs(LastDetectionInfo));
            }
        }

        public virtual DetectionInfo DetectBoard() { return new DetectionInfo(); }
    }

    public class PlatformVerificationHelper : BasePlatformVerificationHelper
    {
        public PlatformVerificationHelper(IPlatformObject owner) : base(owner) { }
    }

    /// <summary>Requests, starts and ends one transaction of the host's transaction service.</summary>
    public sealed class TransactionHelperAdvanced : IDisposable
    {
        private readonly ITransactionState transactionState;
        private readonly TransactionType transactionType;
        private readonly MessageWrapper messageWrapper;
        private readonly bool silent;
        private IEnumerable<string> requested;
        private bool ended;

        public TransactionHelperAdvanced(ITransactionState transactionState, TransactionType transactionType, MessageWrapper messageWrapper, bool silent)
        {
            this.transactionState = transactionState;
            this.transactionType = transactionType;
            this.messageWrapper = messageWrapper;
            this.silent = silent;
        }

        public bool RequestTransaction(IEnumerable<string> affectedPlatforms)
        {
            List<string> platforms = affectedPlatforms.ToList();
            if (!transactionState.RequestTransaction(transactionType, platforms))
            {
                if (!silent)
                {
                    messageWrapper.Submit(new ErrorTransactionRefused(transactionType.ToString()));
                }
                return false;
            }
            requested = platforms;
            return true;
        }

        public bool StartTransaction(IEnumerable<string> affectedPlatforms, object data)
        {
            return transactionState.StartTransaction(transactionType, affectedPlatforms, data);
        }

        public void FinishTransaction(IEnumerable<string> affectedPlatforms, object data)
        {
            ended = true;
            transactionState.FinishTransaction(transactionType, affectedPlatforms, data);
        }

        public void CancelTransaction(IEnumerable<string> affectedPlatforms, object data)
        {
            ended = true;
            transactionState.CancelTransaction(transactionType, affectedPlatforms, data);
        }

        public void Dispose()
        {
            if (requested != null && !ended)
            {
                transactionState.ReleaseTransaction(requested);
            }
            requested = null;
        }
    }
}
