/*
 * Joins a set of member platforms into one multiprocessor system whose hardware tree has an
 * MpSystem node, below which each member's root node is inserted or removed as members join, leave
 * or rebuild their trees. Verification of the boards is switched off while transactions run and
 * back on when they commit or cancel. Loading an .sdf application and stopping the real-time
 * program go through a transaction that names this platform and all members, and then through the
 * download manager. The gigalink topology check builds a graph from each member's neighbour
 * serials and reports the result as messages; it can also be saved as Topology.inf.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Foundation.PlatformNodes;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.Platforms.Automation;
using torneTec.PlatformManagement.Platforms.MPMessages.Messages;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using torneTec.PlatformManagement.PlatformObjects.Utils;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// Platform class for MP platforms
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComDefaultInterface(typeof(IRTApplicationSupportingPlatform))]
    [ComVisible(true)]
    public sealed class MPPlatform: BasePlatformNG, IMPConfiguration, IMultiprocessorPlatform,
        IFlashSupportingPlatform
    {
        #region members

        private readonly Object syncRoot = new Object();

        /// <summary>
        /// Created by both constructors through CreateMemberCollection and set to null by
        /// DestroyMemberCollection during Dispose; after that Platforms returns null and any code
        /// that walks members can no longer be used.
        /// </summary>
        private MPMemberPlatforms members;

		/// <summary>
		/// Both constructors build the member collection at once, so its insert and remove events
		/// are wired before any member can be added.
		/// </summary>
		public MPPlatform() : base(null, null)
	    {
            CreateMemberCollection();
	    }

        public MPPlatform(IPlatformCreationInfo creationInfo, string platformName) :
            base(creationInfo, platformName)
        {
            CreateMemberCollection();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Subscribing here, before the collection is handed out, means every inserted or removed
        /// member passes through members_PlatformInserted or members_PlatformRemoved.
        /// </summary>
        private void CreateMemberCollection()
        {
            members = new MPMemberPlatforms(this);
            members.PlatformInserted += members_PlatformInserted;
            members.PlatformRemoved += members_PlatformRemoved;
        }

        /// <summary>
        /// The handlers are detached first and the collection is then disposed and dropped; Dispose
        /// calls this after destroying the verification helper.
        /// </summary>
        private void DestroyMemberCollection()
        {
            members.PlatformInserted -= members_PlatformInserted;
            members.PlatformRemoved -= members_PlatformRemoved;

            members.Dispose();
            members = null;
        }

        /// <summary>
        /// Wires the new member's update, create-tree and remove-tree events to this platform, then
        /// attaches the member's root hardware node under this platform's MpSystem node.
        /// </summary>
        private void members_PlatformInserted(Object sender, CollectionEventArgs e)
        {
            BasePlatformVerificationHelper or = VerificationHelper;

            BasePlatformNG member = e.Platform as BasePlatformNG;
            member.OnUpdateNode += member_OnUpdateNode;
            member.OnRemovePlatformTree += member_OnRemovePlatformTree;
            member.OnCreatePlatformTree += member_OnCreatePlatformTree;

            // If this tree has no MpSystem node yet or the member has no root node, nothing is
            // inserted here; member_OnCreatePlatformTree and Verify insert the root later.
            IHardwareNode mpNode = FindMpNode();
            IHardwareNode rootNode = FindMemberRootNode(e.Platform as IHardwareTree);

            if (mpNode != null && rootNode != null)
            {
                // The cast holds because NewHardwareNodesBuilder creates an MPHardwareNodesBuilder
                // for this platform.
                MPHardwareNodesBuilder nbuilder = HardwareNodesBuilderInternal as MPHardwareNodesBuilder;
                nbuilder.InsertHardwareNode(
                    rootNode as SimpleHardwareNode, mpNode as SimpleHardwareNode);
            }
        }

        /// <summary>
        /// Runs when a member rebuilds its hardware tree; the member's new root is attached under
        /// MpSystem only while the last detection of this platform reports it as detected.
        /// </summary>
        private void member_OnCreatePlatformTree(Object sender, PlatformTreeEventArgs e)
        {
           if (VerificationHelper.LastDetectionInfo.Detected)
            {
                IHardwareNode mpNode = FindMpNode();
                IHardwareNode rootNode = FindMemberRootNode(
                    sender as IHardwareTree);


                if (mpNode != null && rootNode != null)
                {
                    MPHardwareNodesBuilder nbuilder = HardwareNodesBuilderInternal as MPHardwareNodesBuilder;
                    nbuilder.InsertHardwareNode(
                        rootNode as SimpleHardwareNode, mpNode as SimpleHardwareNode);
                }
            }

        }

        /// <summary>
        /// Forwards a member's tree removal to this platform's own remove-tree event, keeping the
        /// member as sender.
        /// </summary>
        private void member_OnRemovePlatformTree(Object sender, PlatformTreeEventArgs e)
        {
            OnOnRemovePlatformTree(sender, e);
        }

        /// <summary>
        /// The sender is expected to be a BasePlatformNG; its first ProcessorBoard node, or null
        /// when it has none, is passed to UpdatePlatformNode.
        /// </summary>
        private void member_OnUpdateNode(Object o, UpdatePlatformEventArgs e)
        {
            IEnumerable<IHardwareNode> nodes = ((BasePlatformNG)o).FindNodes(hwNode => hwNode.HardwareType == "ProcessorBoard");
            IHardwareNode node = nodes.FirstOrDefault();

            UpdatePlatformNode(node);
        }

        /// <summary>
        /// Mirrors members_PlatformInserted: the three member events are detached and the member's
        /// root node is taken out from under MpSystem.
        /// </summary>
        private void members_PlatformRemoved(Object sender, CollectionEventArgs e)
        {
            BasePlatformVerificationHelper or = VerificationHelper;

            BasePlatformNG member = e.Platform as BasePlatformNG;
            member.OnUpdateNode -= member_OnUpdateNode;
            member.OnRemovePlatformTree -= member_OnRemovePlatformTree;
            member.OnCreatePlatformTree -= member_OnCreatePlatformTree;

            IHardwareNode mpNode = FindMpNode();
            // The platform is unsubscribed first so it raises no further updates, and then its
            // root node is looked up in this tree.
            IHardwareNode rootNode = FindMemberRootNodeInMpTree(member);

            if (mpNode != null && rootNode != null)
            {
                MPHardwareNodesBuilder nbuilder = HardwareNodesBuilderInternal as MPHardwareNodesBuilder;
                nbuilder.RemoveHardwareNode(
                    rootNode as SimpleHardwareNode, mpNode as SimpleHardwareNode);
            }
        }

        /// <summary>
        /// Returns the first MpSystem node in this platform's own hardware tree, or null when the
        /// tree has none.
        /// </summary>
        private IHardwareNode FindMpNode()
        {
            IEnumerable<IHardwareNode> nodes = FindNodes(hwNode => hwNode.HardwareType == "MpSystem");
            return nodes.FirstOrDefault();
        }

        /// <summary>
        /// Collects ProcessorBoard nodes in this tree that no longer belong to any member tree
        /// (HardwareTree is null) and climbs from each to its top ancestor below MpSystem.
        /// </summary>
        private IEnumerable<IHardwareNode> FindObsoleteRootNodes()
        {
            List<IHardwareNode> rootNodes = new List<IHardwareNode>();

            IHardwareNode rootNode = null;

            IEnumerable<IHardwareNode> nodes = FindNodes(
                hwNode => hwNode.HardwareType == "ProcessorBoard" && hwNode.HardwareTree == null);

            foreach (IHardwareNode node in nodes)
            {
                rootNode = node;
                // The climb stops at the node whose parent is MpSystem or at a node with no
                // parent; for MpSystem > Net > MultiCore > ProcessorBoard the board yields the Net
                // node.
                while (rootNode.Parent != null && rootNode.Parent.HardwareType != "MpSystem")
                {
                    rootNode = rootNode.Parent;
                }

                rootNodes.Add(rootNode);
            }

            return rootNodes;
        }

        /// <summary>
        /// Searches this platform's tree, not the member's, for the first ProcessorBoard whose
        /// HardwareTree equals the member, then climbs to the ancestor just below MpSystem; returns
        /// null if no such board is found.
        /// </summary>
        private IHardwareNode FindMemberRootNodeInMpTree(IHardwareTree member)
        {
            IHardwareNode rootNode = null;

            IEnumerable<IHardwareNode> nodes = FindNodes(
                hwNode => (hwNode.HardwareType == "ProcessorBoard")
                    && member.Equals(hwNode.HardwareTree));

           IHardwareNode tempNode = nodes.FirstOrDefault();

           if (tempNode != null)
           {
               rootNode = tempNode;

               while (rootNode.Parent != null && rootNode.Parent.HardwareType != "MpSystem")
               {
                   rootNode = rootNode.Parent;
               }
           }

            return rootNode;
        }

        /// <summary>
        /// Searches the member's own tree and picks a root by priority: the first Net node, else
        /// the first MultiCore node, else the first ProcessorBoard; a member with MultiCore and
        /// ProcessorBoard nodes but no Net returns the first MultiCore. Returns null when none of
        /// the three types exists.
        /// </summary>
        private IHardwareNode FindMemberRootNode(IHardwareTree member)
        {
            IEnumerable<IHardwareNode> realRootNodes = member.FindNodes(hwNode => hwNode.HardwareType == "Net");
            if (realRootNodes.Count() == 0)
            {
                realRootNodes = member.FindNodes(hwNode => hwNode.HardwareType == "MultiCore");
            }

            if (realRootNodes.Count() == 0)
            {
                realRootNodes = member.FindNodes(hwNode => hwNode.HardwareType == "ProcessorBoard");
            }

            return realRootNodes.FirstOrDefault();
        }

        #endregion

        #region BasePlatform overwrites

        /// <summary>
        /// The returned delegate puts all MultiCore children first, ordered by MergeId, followed by
        /// the other children in their given order; children [Board, MultiCore MergeId 2, MultiCore
        /// MergeId 1] become [MultiCore 1, MultiCore 2, Board].
        /// </summary>
        public override ChildNodesSort<IPlatformNode> ChildNodesSorter
        {
            get
            {
                return delegate(IPlatformNode parent, IEnumerable<IPlatformNode> children)
                {
                    List<IPlatformNode> result = new List<IPlatformNode>();
                    // A separate copy of the children, so removing the MultiCore entries does not
                    // touch the sequence passed in.
                    List<IPlatformNode> all = new List<IPlatformNode>(children);

                    IEnumerable<IPlatformNode> multicores =
                        children.Where(x => x.Type == "MultiCore");

                    if (multicores.Count() > 0)
                    {
                        result.AddRange(multicores.OrderBy(
                        (x) => (x as PlatformNode<IHardwareNode>).MergeId));

                        foreach (IPlatformNode node in multicores)
                        {
                            all.Remove(node);
                        }
                    }

                    result.AddRange(all);
                    return result;
                };
            }
        }

        protected override PlatformType PlatformTypeInternal
        {
            get { return PlatformType.MyMpPlatform; }
        }

        /// <summary>
        /// Parses the DS_SUBMODUL resource string with Int32.Parse, so a non-numeric resource value
        /// throws FormatException; AppendNodesToPlatform writes this number into each MEMBER
        /// element.
        /// </summary>
        protected override int GetSubModuleNumber()
        {
            return Int32.Parse(Properties.Resources.DS_SUBMODUL);
        }

        /// <summary>
        /// The platform itself contributes no board properties; per-board data comes from the
        /// members.
        /// </summary>
        protected override IEnumerable<string> BoardProperties
        {
            get { return new string[0]; }
        }

        public override bool Create(object featureManager, object configuration)
        {
            return base.Create(featureManager, configuration);
        }

        protected override double VerficationTimespan
        {
            get { return 2500; }
        }

        /// <summary>
        /// The helper receives this platform, the TLS message wrapper, the feature manager as
        /// object factory and the VerficationTimespan value above.
        /// </summary>
        protected override PlatformVerificationHelper CreatePlatformVerificationHelper()
        {
            return new MPVerificationHelper(
               this, TLSMessageWrapper, true, FeatureManager as IObjectFactory, this.VerficationTimespan);        
        }

        /// <summary>
        /// Passing DownloadManager_DownloadProgressed lets the manager report progress through this
        /// platform; the manager is created lazily by the load, stop and menu code.
        /// </summary>
        protected override IPNGDownloadManager NewDownloadManager()
        {
            return new MPDownloadManager(this, MessageWrapper, FeatureManager,
                this.DownloadManager_DownloadProgressed);
        }

        protected override string RTApplicationFileFilter
        {
            get { return Properties.Resources.FileFilter; }
        }

        /// <summary>
        /// Runs when a transaction changes state; only the start of a transaction is acted on,
        /// before the base class handles it.
        /// </summary>
        protected override void TransactionStateChanging(TransactionStateEventArgs e)
        {
            if (e.NewValue == TransactionState.TsStarted)
            {
                switch (e.Transaction)
                {
                    case TransactionType.TtLoad:
                    case TransactionType.TtLoadCode:
                    {
                        // Verification is paused for every load regardless of the affected
                        // platforms, so polling does not run against boards while they are being
                        // written. It is turned back on in TransactionStateChanged when the load
                        // ends; for TtLoadCode on this platform after the members are refreshed.
                        VerificationHelper.VerificationEnabled = false;
                        break;
                    }
                    case TransactionType.TtChangeDebuggingState:
                    case TransactionType.TtChangeProcessorState:
                    case TransactionType.TtChangeRunningState:
                    case TransactionType.TtReset:
                    case TransactionType.TtStopRtp:
                    {
                        // State-changing transactions pause verification only when this platform
                        // is among the affected names, which GetAffectedPlatforms always includes
                        // for transactions it builds.
                        if (e.AffectedPlatforms != null && e.AffectedPlatforms.Contains(this.PoName))
                        {
                            VerificationHelper.VerificationEnabled = false;
                        }

                        break;
                    }
                }
            }

            base.TransactionStateChanging(e);
        }
        
        /// <summary>
        /// Counterpart of TransactionStateChanging: on commit or cancel verification is resumed,
        /// for the affected transaction types when this platform is named, and for the two load
        /// types in every case.
        /// </summary>
        protected override void TransactionStateChanged(TransactionStateEventArgs e)
        {
            if (e.NewValue == TransactionState.TsCommitted || e.NewValue == TransactionState.TsCanceled)
            {
                if (e.AffectedPlatforms != null && e.AffectedPlatforms.Contains(this.PoName))
                {
                    switch (e.Transaction)
                    {
                        case TransactionType.TtChangeDebuggingState:
                        case TransactionType.TtChangeProcessorState:
                        case TransactionType.TtChangeRunningState:
                        case TransactionType.TtReset:
                        case TransactionType.TtStopRtp:
                        case TransactionType.TtLoad:
                        {
                            VerificationHelper.VerificationEnabled = true;
                            break;
                        }

                        case TransactionType.TtLoadCode:
                        {
                            // Each member is cast to PhsBasePlatformNG here, so after a code load
                            // every member must be of that type.
                            foreach (IPlatformObject platform in members)
                            {
                                List<string> dynamicBoardProperties =
                                    new List<string>(((PhsBasePlatformNG)platform).DynamicBoardProperties);
                                // VcmModuleVersion is re-read together with the member's dynamic
                                // board properties after code is loaded; SerializeHardware later
                                // writes this property into each MEMBER element.
                                dynamicBoardProperties.Add("VcmModuleVersion");

                                ((PhsBasePlatformNG)platform).UpdateProperties(dynamicBoardProperties);
                            }

                            VerificationHelper.VerificationEnabled = true;
                            break;
                        }
                    }
                }
                else if (e.Transaction == TransactionType.TtLoad || e.Transaction == TransactionType.TtLoadCode)
                {
                    VerificationHelper.VerificationEnabled = true;
                }
            }

            base.TransactionStateChanged(e);
        }

        /// <summary>
        /// Requests a TtLoadCode transaction for this platform and all members and, when granted,
        /// hands the helper's start, finish and cancel methods to LoadRtApplicationInternal; a
        /// refused request returns null.
        /// </summary>
        protected override IRealTimeApplication LoadRTApplication(
            String applicationFullPath, LoadOption options, bool silent)
        {
            using (TransactionHelperAdvanced transaction = new TransactionHelperAdvanced(
                this.FeatureManager as ITransactionState, TransactionType.TtLoadCode, this.MessageWrapper, silent))
            {
                if (transaction.RequestTransaction(GetAffectedPlatforms(TransactionType.TtLoadCode)))
                {
                    return LoadRtApplicationInternal(
                        applicationFullPath, options, transaction.StartTransaction,
                        transaction.FinishTransaction, transaction.CancelTransaction);
                }
            }

            return null;
        }

        /// <summary>
        /// Runs a chain of checks, cancelling the transaction and returning null at the first
        /// failure: platform unplugged, no member plugged, no path, missing file, wrong extension,
        /// duplicate processor names. Only after all pass is the transaction started and the
        /// download run.
        /// </summary>
        protected override IRealTimeApplication LoadRtApplicationInternal(
            String applicationFullPath, LoadOption options, Func<IEnumerable<String>, Object, bool> startTransactionFunctor,
            Action< IEnumerable<String>, Object> finishTransactionFunctor, Action< IEnumerable<String>, Object> cancelTransactionFunctor)
        {
            IRealTimeApplication loadedApp = null;

            // Only the unplugged case submits its own error message; the other early exits cancel
            // without a message here.
            if (PlugStateInternal == PlugState.PsUnplugged)
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);

                this.MessageWrapper.Submit(NewMessageWithModuleName(
                     new ErrorUnplugged(this.PoName), this.PoName));
                return null;
            }

            // With checkPlugState true this passes when at least one member reports itself
            // plugged, not only when all do.
            if (!CheckBoardStates(true, false))
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                return null;
            }

            // A null or empty path, as sent by menu commands 1 and 2, asks the user to choose a
            // file; cancelling that choice leaves the path empty and the check below cancels the
            // transaction.
            if (String.IsNullOrEmpty(applicationFullPath))
            {
                 applicationFullPath = GetRTApplicationPathInterActive();
            }

            if (String.IsNullOrEmpty(applicationFullPath))
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                return null;
            }

            if (!File.Exists(applicationFullPath))
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                return null;
            }

            // The extension compare is case-insensitive, so "APP.SDF" is accepted, while a path
            // without extension gives an empty string and is rejected.
            if (Path.GetExtension(applicationFullPath).ToLower() != ".sdf")
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                return null;
            }

            // Loading is refused when any non-empty processor name is used by more than one
            // member; see CheckProcessorNames.
            IEnumerable<string> duplicateProcessorNames = CheckProcessorNames();

            if (duplicateProcessorNames.Any())
            {
                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                return null;
            }

            // The path is passed as the transaction payload; if starting fails, neither finish nor
            // cancel is called here and null is returned.
            if (startTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), applicationFullPath))
            {
                using (IContext context = MessageWrapper.CreateLazyContext(
                    NewMessageWithModuleName(new InfoLoadingApplication(
                       applicationFullPath, this.PoName), this.PoName)))
                {
                    try
                    {
                        // The wait cursor is put back in the finally block even when the download
                        // throws.
                        Cursor.Current = Cursors.WaitCursor;

                        // The download manager is created once on first use and reused for later
                        // loads and stops.
                        if (this.DownloadManagerInternal == null)
                        {
                            this.DownloadManagerInternal = NewDownloadManager();
                        }

                        DownloadSteerer steerer = new DownloadSteerer(options, this.MessageWrapper, this);

                        // loadedApp is filled through the out parameter and is what this method
                        // returns for any result.
                        PNGDownloadResult result = this.DownloadManagerInternal.LoadRealTimeApplication(
                            applicationFullPath, steerer, out loadedApp);

                        switch (result)
                        {
                            case PNGDownloadResult.DrSucceeded:
                            {
                                // Detection is refreshed before the transaction is finished, and
                                // only then does TransactionStateChanged switch verification back
                                // on.
                                VerificationHelper.Verify();

                                if (result == PNGDownloadResult.DrSucceeded)
                                {
                                    this.MessageWrapper.Submit(NewMessageWithModuleName(
                                        new InfoDownloadSucceeded(applicationFullPath),
                                        this.PoName));
                                }

                                finishTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), applicationFullPath);
                                break;
                            }
                            // A cancel from the steerer cancels the transaction without submitting
                            // a message.
                            case PNGDownloadResult.DrSteererCanceled:
                            {
                                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                                break;
                            }
                            case PNGDownloadResult.DrFailed:
                            {
                                this.MessageWrapper.Submit(NewMessageWithModuleName(
                                    new ErrorDownloadFailed(applicationFullPath),
                                    this.PoName));

                                cancelTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), null);
                                
                                break;
                            }

                            // An application that is already loaded is handled like a success:
                            // verification, an info message and a finished transaction.
                            case PNGDownloadResult.DrCurrentlyLoaded :
                            {
                                VerificationHelper.Verify();

                                if (result == PNGDownloadResult.DrCurrentlyLoaded)
                                {
                                    this.MessageWrapper.Submit(NewMessageWithModuleName(
                                        new InfoDownloadAlreadyLoaded(applicationFullPath, this.PoName),
                                        this.PoName));
                                }

                                finishTransactionFunctor(GetAffectedPlatforms(TransactionType.TtLoadCode), applicationFullPath);
                                break;
                            }
                        }
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }

            return loadedApp;
        }

        protected override PlatformObjects.Utils.PlatformNodesBuilder NewPlatformNodesBuilder()
        {
            return new PlatformObjects.Utils.PlatformNodesBuilder(
                this, this.FeatureManager, this.XmlParserInternal, Properties.Resources.PlatformNodes);
        }

        public override IRealTimeApplications RTApplications
        {
            get
            {
                return base.RTApplications;
            }
            set 
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds the MP-specific hardware node builder, which the member insert and remove
        /// handlers rely on through their casts.
        /// </summary>
        protected override HardwareNodesBuilder NewHardwareNodesBuilder(
            Func<String, String> uniqueStringGetter, Func<HardareNodeModifyReason, IHardwareNode, Object, bool> modifyHandler)
        {
            return new MPHardwareNodesBuilder(this, XmlParserInternal, uniqueStringGetter, modifyHandler, HardwareNode_PropertiesUpdated);
        }

        void HardwareNode_PropertiesUpdated(object sender, PropertiesUpdatedEventArgs e)
        {
           
        }

        /// <summary>
        /// Acts only on a change: detected while unplugged marks the platform plugged, raises the
        /// plugged event and connects with the reported running state; not detected while plugged
        /// marks it unplugged and raises the unplugged event. Any other combination changes
        /// nothing.
        /// </summary>
        protected override void EvaluatePlatformStates(PlatformVerificationEventArgs e, bool quiet)
        {
            if (e.DetectionInfo.Detected && this.plugState == PlugState.PsUnplugged)
            {
                this.plugState = PlugState.PsPlugged;

                OnPlatformPlugged(this, new EventArgs());

                ConnectToHardware(e.DetectionInfo.RunningState);

                return;
            }
            else if (!e.DetectionInfo.Detected && this.plugState == PlugState.PsPlugged)
            {
                this.plugState = PlugState.PsUnplugged;

                OnPlatformUnplugged(this, new EventArgs());

                return;
            }
        }

        /// <summary>
        /// The automation facade is created on the first call and cached; Dispose disposes it and
        /// clears the field.
        /// </summary>
        protected override Object NewAutomationFacade()
        {
            if (automationFacade == null)
            {
                this.automationFacade = new  MPPlatformAutomation(this);
            }

            return this.automationFacade;
        }

        public override String PlatformNodes
        {
            get { return Properties.Resources.PlatformNodes; }
        }

        /// <summary>
        /// Shows the platform name followed by the type string in brackets, as in "Name [type]".
        /// </summary>
        protected override String DisplayNameInternal
        {
            get { return this.PlatformNameInternal + " [" + Properties.Resources.PlatformTypeString + "]"; }
        }

        /// <summary>
        /// Error checking is skipped after disposal, while verification is switched off, or when
        /// the dictionary has no ClibAccessManagement entry of the expected interface type.
        /// </summary>
        public override void CheckError(IDictionary<string, object> checkErrorInfo)
        {
            if (Disposed)
            {
                return;
            }

            object objRef;

            if (VerificationHelper.VerificationEnabled && checkErrorInfo != null &&
                checkErrorInfo.TryGetValue("ClibAccessManagement", out objRef))
            {
                IClibAccessManagement clibAccessManagement = objRef as IClibAccessManagement;
                if (clibAccessManagement != null)
                {
                    ((MPVerificationHelper)VerificationHelper).CheckError(clibAccessManagement);
                }
            }
        }

        /// <summary>
        /// Builds the transaction scope: this platform's name always comes first and, for code
        /// loads and RTP stops, every member name follows; with members P1 and P2, TtLoadCode gives
        /// [MP, P1, P2] while TtReset gives only [MP].
        /// </summary>
        private IEnumerable<String> GetAffectedPlatforms(TransactionType transactionType)
        {
            List<String> affectedPlatforms = new List<String>();

            //The MP object at index 0 represents the root node of the MP platform and
            //has to be added.
            affectedPlatforms.Add(this.PoName);

            switch (transactionType)
            {
                case TransactionType.TtLoadCode:
                case TransactionType.TtStopRtp:
                {
                    affectedPlatforms.AddRange(members.Platforms.Select(q => q.PoName));
                    break;
                }
            }

            return affectedPlatforms;
        }

        /// <summary>
        /// With a ClibAccessManagement entry the MP verification helper runs; when the detected
        /// flag flips, every member root missing from this tree is inserted under MpSystem. A
        /// dictionary without that key falls through to base.Verify, while a key holding another
        /// type does nothing.
        /// </summary>
        public override void Verify(IDictionary<string, object> verifyInfo)
        {
            if (this.Disposed)
            {
                return;
            }

            Object objRef;

            if (verifyInfo != null &&
                verifyInfo.TryGetValue("ClibAccessManagement", out objRef))
            {
                IClibAccessManagement clibAccessManagement = objRef as IClibAccessManagement;
                if (clibAccessManagement != null)
                {
                    DetectionInfo detectionInfoOld = VerificationHelper.LastDetectionInfo;
                    ((MPVerificationHelper)VerificationHelper).Verify(clibAccessManagement);
                    DetectionInfo detectionInfoNew = VerificationHelper.LastDetectionInfo;

                    if (detectionInfoOld.Detected != detectionInfoNew.Detected)
                    {
                        IHardwareNode mpNode = FindMpNode();

                        if (mpNode != null)
                        {
                            IHardwareNode childRoot;
                            foreach (IPlatformObject platform in members)
                            {
                                if (platform is BasePlatformNG)
                                {                           
                                    childRoot = FindMemberRootNode(platform as IHardwareTree);

                                    if (childRoot != null)
                                    {
                                        // The check against this tree keeps a member root from
                                        // being inserted a second time when it is already under
                                        // MpSystem.
                                        if (!FindNodes(
                                            z => z.Equals(childRoot)).Any())
                                        {
                                            this.HardwareNodesBuilderInternal.InsertHardwareNode(
                                                (SimpleHardwareNode)childRoot, (SimpleHardwareNode)mpNode);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                base.Verify(verifyInfo);
            }
        }
      
        /// <summary>
        /// The public entry point stops with LoopData, while menu command 3 uses KeepData.
        /// </summary>
        public bool StopRtp()
        {
            return StopRtp(LoadOption.LoopData);
        }

        /// <summary>
        /// Requires a plugged member and a member in a running state, then posts an info context,
        /// requests and starts a TtStopRtp transaction and asks the download manager to stop.
        /// Returns true only for DrSucceeded.
        /// </summary>
        private bool StopRtp(LoadOption options)
        {
            if (!CheckBoardStates(true, true))
            {
                return false;
            }

            PNGDownloadResult result = PNGDownloadResult.DrFailed;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                using (IContext context = MessageWrapper.CreateContext(
                    NewMessageWithModuleName(new InfoStopRtp(this.PoName), OwnerPlatform.PoName)))
                {
                    //nothing to do here
                }

                using (TransactionHelperAdvanced transaction = new TransactionHelperAdvanced(
                    this.FeatureManager as ITransactionState, TransactionType.TtStopRtp, this.MessageWrapper, true))
                {
                    if (transaction.RequestTransaction(GetAffectedPlatforms(TransactionType.TtStopRtp)))
                    {
                        if (transaction.StartTransaction(GetAffectedPlatforms(TransactionType.TtStopRtp), null))
                        {
                            try
                            {
                                if (this.DownloadManagerInternal == null)
                                {
                                    this.DownloadManagerInternal = NewDownloadManager();
                                }

                                DownloadSteerer steerer = new DownloadSteerer(options, this.MessageWrapper, this);

                                result = ((MPDownloadManager)this.DownloadManagerInternal).StopRtp(steerer);


                                if (result == PNGDownloadResult.DrSucceeded)
                                {
                                    this.MessageWrapper.Submit(NewMessageWithModuleName(
                                        new InfoStopRtpSucceeded(this.PoName), this.PoName));
                                }
                                else if (result == PNGDownloadResult.DrFailed)
                                {
                                    this.MessageWrapper.Submit(NewMessageWithModuleName(
                                        new ErrorStopRtp(this.PoName), this.PoName));
                                }
                            }
                            finally
                            {
                                // Once started, the transaction is always finished, also when
                                // stopping failed or threw; this method never cancels it.
                                transaction.FinishTransaction(GetAffectedPlatforms(TransactionType.TtStopRtp), null);
                            }
                        }
                    }
                }
            }
            finally
            {
                // This outer finally runs after the board check has passed, whether or not the
                // transaction was granted, so detection is refreshed and the cursor restored on
                // every such path.
                VerificationHelper.Verify();
                Cursor.Current = Cursors.Default;
            }

            // A request or start that is refused leaves result at its initial DrFailed value, so
            // the method returns false.
            return result == PNGDownloadResult.DrSucceeded;
        }
        
        /// <summary>
        /// Each enabled check passes when at least one member matches, not all; with three members
        /// of which one is plugged the plug check passes, and with no members at all Any returns
        /// false and the check fails.
        /// </summary>
        private bool CheckBoardStates(bool checkPlugState, bool checkRunningState)
        {
            IEnumerable<IPlatformInformation> platforms = members.Platforms.Cast<IPlatformInformation>();

            if (checkPlugState)
            {
                if (!platforms.Any(x =>
                    (Boolean)x.GetPlatformInformation(PlatformInformation.PlugState)))
                {
                    return false;
                }
            }

            if (checkRunningState)
            {
                if (!platforms.Any(x =>
                {
                    // The returned object is unboxed as ProcessorState; only PsRunningStopped and
                    // PsRunningActive count as running.
                    ProcessorState state = (ProcessorState)x.GetPlatformInformation(PlatformInformation.RunningState);

                    return state == ProcessorState.PsRunningStopped || state == ProcessorState.PsRunningActive;
                }))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null and empty names are ignored; every repeat after the first occurrence is listed, so
        /// names [A, B, A, "", A] yield [A, A]. An empty result means the names are unique.
        /// </summary>
        private IEnumerable<String> CheckProcessorNames()
        {
            List<String> duplicateProcessorNames = new List<String>();
            List<String> processorNames = new List<String>();
            HashSet<String> existingProcessorNames = new HashSet<String>();

            IEnumerable<IPlatformInformation> platforms = members.Platforms.Cast<IPlatformInformation>();
            platforms.ToList().ForEach(info => processorNames.Add(info.GetPlatformInformation(PlatformInformation.ProcessorName) as String));

            foreach (String processorName in processorNames)
            {
                if (!String.IsNullOrEmpty(processorName))
                {
                    if (!existingProcessorNames.Add(processorName))
                    {
                        duplicateProcessorNames.Add(processorName);
                    }
                }
            }
            return duplicateProcessorNames;
        }

        /// <summary>
        /// Commands on the MpSystem node are handled here; clicks on any other hardware node are
        /// passed to the tree of the nearest ProcessorBoard at or above the clicked node. A source
        /// that is not a hardware node returns null.
        /// </summary>
        public override object InvokeMenuCommand(object source, int commandId)
        {
            object result = null;

            IHardwareNode clickedNode = source as IHardwareNode;

            if (clickedNode != null)
            {
                if (clickedNode.HardwareType == "MpSystem")
                {
                    switch (commandId)
                    {
                        case 1: // Load
                        {
                            LoadRTApplication(null, LoadOption.KeepData, false);
                            break;
                        }
                        case 2: // Load & Start
                        {
                            LoadRTApplication(null, LoadOption.Normal, false);
                            break;
                        }
                        case 3:
                        {
                            StopRtp(LoadOption.KeepData);
                            break;
                        }
                        // Reloads the first application the download manager reports as loaded,
                        // with the Normal option; GetMenuItemEnabled for command 4 creates the
                        // download manager when it is missing.
                        case 4:
                        {
                            IRealTimeApplication app =
                                DownloadManagerInternal.GetLoadedApplications().FirstOrDefault();

                            if (app == null)
                            {
                                break;
                            }

                            LoadRTApplication(app.FullPath, LoadOption.Normal, false);
                            break;
                        }
                        case 5:
                        {
                            IXGridProvider provider = FeatureManager.GetFeature("XGridProvider") as IXGridProvider;
                            if (provider == null)
                            {
                                break;
                            }
                            provider.BringToFront();

                            break;
                        }
                        case 6:
                        {
                            IFlashManagementProvider provider = FeatureManager.GetFeature("FlashManagementProvider")
                                as IFlashManagementProvider;
                            if (provider == null)
                            {
                                break;
                            }
                            provider.ClearFlash(this);

                            break;
                        }

                        // Forces the topology check to show its messages as dialogs; on success
                        // reports it and, when a graph exists, writes Topology.inf, for which
                        // GetMPTopologyFile runs the check a second time.
                        case 14:
                        {
                            bool success = CheckMpTopologyInternal(true);

                            if (!success)
                            {
                                break;
                            }

                            this.MessageWrapper.Submit(NewMessageWithModuleName(
                                                        new TopologySucceeded(), this.PoName));
                            if (topologyGraph == null)
                            {
                                break;
                            }

                            SaveTopologyInfFile();
                            
                            break;
                        }
                        default:
                        {
                            result = base.InvokeMenuCommand(source, commandId);
                            break;
                        }
                    }
                }
                else
                {
                    // The climb tests lastParent before moving up, so the clicked node itself is
                    // used when it is a ProcessorBoard; a board with no parent is never reached
                    // because the loop does not run or ends first, leaving rootNode and result
                    // null.
                    IHardwareNode currentNode = clickedNode.Parent;
                    IHardwareNode lastParent = clickedNode;
                    IHardwareNode rootNode = null;

                    while (currentNode != null)
                    {
                        if (lastParent.HardwareType == "ProcessorBoard")
                        {
                            rootNode = lastParent;
                            currentNode = null;
                        }
                        else
                        {
                            lastParent = currentNode;
                            currentNode = currentNode.Parent;
                        }
                    }

                    if (rootNode != null)
                    {
                        IContextMenuCallback contextMenuCallback =
                            rootNode.HardwareTree as IContextMenuCallback;

                        if (contextMenuCallback != null)
                        {
                            result = contextMenuCallback.InvokeMenuCommand(source, commandId);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies to any hardware node source, not only MpSystem: Load is always enabled, Stop
        /// only when some member is running, Reload only when the download manager reports a loaded
        /// application, and other commands follow the base class.
        /// </summary>
        public override bool GetMenuItemEnabled(object source, int commandId)
        {
            bool enabled = false;

            IHardwareNode clickedNode = source as IHardwareNode;

            if (clickedNode != null)
            {
                switch (commandId)
                {
                    case 1: // Load
                    {
                        enabled = true;
                        break;
                    }

                    case 3:
                    {
                        IEnumerable<IPlatformInformation> platforms = Platforms.Cast<IPlatformInformation>();
                        enabled = platforms.Any(x =>
                        {
                            ProcessorState state = (ProcessorState)x.GetPlatformInformation(PlatformInformation.RunningState);

                            return state == ProcessorState.PsRunningStopped || state == ProcessorState.PsRunningActive;
                        });

                        break;
                    }

                    // Creating the download manager here lets InvokeMenuCommand case 4 use
                    // DownloadManagerInternal directly.
                    case 4:
                    {
                        if (DownloadManagerInternal == null)
                        {
                            DownloadManagerInternal = NewDownloadManager();
                        }

                        enabled = DownloadManagerInternal.GetLoadedApplications().Any();
                        break;
                    }

                    default:
                    {
                        enabled = base.GetMenuItemEnabled(source, commandId);
                        break;
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// A fixed set of values is always offered; BoardName only while members exist, and
        /// GigalinkTopology only after a topology check has built a graph.
        /// </summary>
        protected override bool HasPlatformInformationInternal(PlatformInformation poInformation)
        {
            bool hasInfo = false;

            switch (poInformation)
            {
                case PlatformInformation.DowloadTimeout:
                case PlatformInformation.NominalSampleTimeInSec:
                case PlatformInformation.RtApplicationSupport:
                case PlatformInformation.ConnectionType:
                {
                    hasInfo = true;
                    break;
                }

                case PlatformInformation.BoardName:
                {
                    hasInfo = this.members != null && this.members.Count > 0;
                    break;
                }
                case PlatformInformation.GigalinkTopology:
                {
                    hasInfo = topologyGraph != null;
                    break;
                }
                default:
                {
                    hasInfo = base.HasPlatformInformationInternal(poInformation);
                    break;
                }
            }

            return hasInfo;
        }

        /// <summary>
        /// Sample time and connection type come from the first member, and BoardName from the
        /// member at index 0; GigalinkTopology is the graph's grid list, or null when no check has
        /// run.
        /// </summary>
        protected override object GetPlatformInformationInternal(PlatformInformation poInformation)
        {
            object info = null;

            switch (poInformation)
            {
                case PlatformInformation.DowloadTimeout:
                {
                    // A fixed download timeout value of 6 is reported for the whole MP system.
                    info = 6;
                    break;
                }

                case PlatformInformation.GigalinkTopology:
                {
                    if (topologyGraph == null)
                    {
                        break;
                    }

                    info = topologyGraph.GetGridList();
                    break;
                }

                case PlatformInformation.NominalSampleTimeInSec:
                {
                    if (members != null && members.Count > 0)
                    {
                        info = ((members.Platforms.First() as IPlatformInformation).GetPlatformInformation(poInformation));
                    }
                    else
                    {
                        info = InterfaceConnectionType.Unknown;
                    }

                    break;
                }

                case PlatformInformation.RtApplicationSupport:
                {
                    info = Properties.Resources.PlatformTypeString;
                    break;
                }

                case PlatformInformation.BoardName:
                {                   
                    if (members != null && members.Count > 0)
                    {
                        info = ((members.Item(0) as IPlatformInformation).GetPlatformInformation(poInformation));
                    }

                    break;
                }

                case PlatformInformation.ConnectionType:
                {
                    if (members != null && members.Count > 0)
                    {
                        info = ((members.Platforms.First() as IPlatformInformation).GetPlatformInformation(poInformation));
                    }
                    else
                    {
                        info = ConnectionType.Unknown;
                    }

                    break;
                }

                default:
                {
                    info = base.GetPlatformInformationInternal(poInformation);
                    break;
                }
            }

            return info;
        }

        #endregion

        #region IMPConfiguration Members

        int IMPConfiguration.ConfigurationMode
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        ConnectionState IMPConfiguration.ConnectionState
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Only an int index is supported; an index with no member (past the end or negative)
        /// throws COMException with the out-of-range text, and any other index type ends in
        /// NotImplementedException. With two members, index 2 throws.
        /// </summary>
        string IMPConfiguration.GetProcessorName(object index)
        {
            if (index is int)
            {
                int currentIndex = (int)index;
                if (Platforms.ElementAtOrDefault(currentIndex) != null)
                {
                    IMultiprocessorMember member = (IMultiprocessorMember)Platforms.ElementAt(currentIndex);

                    if (member != null)
                    {
                        return member.ProcessorName;
                    }
                }
                else
                {
                    throw new COMException(PlatformObjects.Properties.Resources.IDS_EXCEPT_PROP_ARGUMENT_OUT_OF_RANGE);
                }
            }

            throw new NotImplementedException();
        }
        
        bool IMPConfiguration.IsAutomated
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Hands out the member collection itself, the same object used by
        /// IMultiprocessorPlatform.Platforms.
        /// </summary>
        IPlatformObjectGroup IMPConfiguration.Platforms
        {
            get { return members; }
        }

        /// <summary>
        /// Reports the type provided by the member at index 0, or Invalid when there are no
        /// members; assigned values are ignored.
        /// </summary>
        PlatformType IMPConfiguration.SystemType
            {
            get
            {
                if (members.Count == 0)
                {
                    return PlatformType.Invalid;
                }

                return members.Item(0).ProvidedPlatformType;
            }
            set
            {
             }
        }

        /// <summary>
        /// When the check is disabled, which is the field's default false value, the topology is
        /// reported valid without building a graph.
        /// </summary>
        bool IMPConfiguration.CheckMpTopology()
        {
            if (!topologyCheckEnabled)
            {
                return true;
            }

            return CheckMpTopologyInternal();
        }

        /// <summary>
        /// checks the gigalink topology of the multiprocessor members
        /// </summary>
        /// <returns>true if the topology is valid or the check was skipped</returns>
        private bool CheckMpTopologyInternal(bool bForceMessageBox = false) 
        { 
            // Each call replaces topologyGraph with a new graph, adds every member's serial and
            // neighbour serials, then runs the graph checks and reports the outcome through
            // messages. bForceMessageBox makes each message a dialog; otherwise the message keeps
            // its own format.
            bool isValid = true;

            using (IContext context = MessageWrapper.CreateContext())
            {
                // The graph's name resolver matches a serial against each platform's registered
                // serial string, so serial 1234 matches "1234", and gives that member's processor
                // name or "Unknown".
                topologyGraph = new MPTopologyGraph((int serial) =>
                    {
                        IPlatformObject platform = Platforms.Where(x => ((IPlatformRegister)x).RegisterInfo.SerialNumber ==
                                                    serial.ToString()).FirstOrDefault();

                        if (platform != null)
                        {
                            IMultiprocessorMember member = platform as IMultiprocessorMember;

                            if (member != null)
                            {
                                return member.ProcessorName;
                            }
                       }

                        return "Unknown";
                    });

                foreach (IPlatformObject platform in members)
                {
                    // Check for precondition serial number and ring topology available
                    int serial = (int)(platform as IPlatformInformation).GetPlatformInformation(PlatformInformation.SerialNumber);
                    IEnumerable<int> neighbours = null;
                    try
                    {
                        object topology = (platform as IPlatformInformation).GetPlatformInformation(PlatformInformation.GigalinkTopology);
                        // A member answering with a message instead of a neighbour list means the
                        // precondition is missing: the whole check ends as valid at once, leaving
                        // the new graph with only the members added so far.
                        BaseMessage bm = topology as BaseMessage;

                        if (bm != null)
                        {               
                            BaseMessage skippedMessage = NewMessageWithModuleName(
                                new TopologyCheckSkippedPrecondition(),
                                this.PoName);

                            skippedMessage.DialogFormat = bForceMessageBox ? DialogFormat.DialogAlways : skippedMessage.DialogFormat;

                            MessageWrapper.Submit(skippedMessage);

                            return true;
                        }
                        else
                        {
                            // A value that is neither a message nor a sequence of ints leaves
                            // neighbours null, and the check below returns false without a
                            // message.
                            neighbours = topology as IEnumerable<int>;
                        }
                    }
                    catch (ClibAccessException cae)
                    {
                        this.MessageWrapper.Submit(NewMessageWithModuleName(
                            new ClibError(cae.DspErrorCode), this.PoName));

                        neighbours = null;

                        BaseMessage errorMessage = NewMessageWithModuleName(
                            new ErrorTopologyCheck(), this.PoName);

                        errorMessage.DialogFormat = bForceMessageBox ? DialogFormat.DialogAlways : errorMessage.DialogFormat;

                        MessageWrapper.Submit(errorMessage);
                        
                        return false;
                    }
                    catch (PlatformMessageException)
                    {
                        BaseMessage preconditionMessage = NewMessageWithModuleName(
                                new TopologyCheckFailedPrecondition(),
                                this.PoName);

                        preconditionMessage.DialogFormat = bForceMessageBox ? DialogFormat.DialogAlways : preconditionMessage.DialogFormat;

                        MessageWrapper.Submit(preconditionMessage);

                        return false;
                    }                    

                    // The early returns in this loop leave before the GigalinkTopology property at
                    // the end is refreshed.
                    if (neighbours == null)
                    {
                        return false;
                    }

                    topologyGraph.AddMember(serial, neighbours);
                }

                // A true result from PerformDFS is reported as a processor connected to a
                // non-member and makes the topology invalid.
                bool anyNonMembers = topologyGraph.PerformDFS();

                Trace.WriteLine("[MPPlatform] gigalink topology as follows:");
                foreach (KeyValuePair<int, MPTopologyNode> item in topologyGraph.Members)
                {
                    // Indexes 0 to 3 are read, so each member's neighbour list is expected to have
                    // four entries.
                    int[] n = item.Value.Neighbours.ToArray();
                    string traceLine = string.Format("[MPPlatform] {0}: 0:{1} 1:{2} 2:{3} 3:{4}",
                        item.Key, n[0], n[1], n[2], n[3]);
                    Trace.WriteLine(traceLine);
                }

                if (anyNonMembers)
                {
                    BaseMessage nonMembersMessage = NewMessageWithModuleName(
                        new TopologyCheckFailedNonMembers(),
                        this.PoName);

                    nonMembersMessage.DialogFormat = bForceMessageBox ? DialogFormat.DialogAlways : nonMembersMessage.DialogFormat;

                    MessageWrapper.Submit(nonMembersMessage);
                    Trace.WriteLine("[MPPlatform] At least one processor is connected to a non mp member.");
                    isValid = false;
                }
                else
                {
                    // With no non-member links, validity depends on AllMembersConnected, and a
                    // false result is reported as not connected.
                    isValid = topologyGraph.AllMembersConnected();

                    if (!isValid)
                    {
                        BaseMessage notConnectedMessage = NewMessageWithModuleName(
                        new TopologyCheckFailedNotConnected(),
                        this.PoName);

                        notConnectedMessage.DialogFormat = bForceMessageBox ? DialogFormat.DialogAlways : notConnectedMessage.DialogFormat;

                        MessageWrapper.Submit(notConnectedMessage);
                    }                    
                }
            }

            // Writing the TopologyCheck result to an non visible node in the automation object model
            List<string> gigaNode = new List<string>();
            // Reached only when the check ran to its end; First() requires an MpSystem node in the
            // root tree.
            gigaNode.Add("GigalinkTopology");
            ((IHardwareProperties)Root.HardwareTree.FindNodes(node => 
                node.HardwareType == "MpSystem").First()).UpdateProperties(gigaNode);

            return isValid;
        }

        /// <summary>
        /// The flag is also written by SerializeHardware as the TopologyCheckEnabled element.
        /// </summary>
        bool IMPConfiguration.TopologyCheckEnabled
        {
            get
            {
                return topologyCheckEnabled;
            }
            set
            {
                topologyCheckEnabled = value;
            }
        }

        #endregion IMPConfiguration Members

        #region IMultiprocessorPlatform Members

        /// <summary>
        /// Returns null once the member collection has been destroyed in Dispose.
        /// </summary>
        public IEnumerable<IPlatformObject> Platforms 
        {
            get
            {
                if (this.members == null)
                {
                    return null;
                }

                return this.members.Platforms;
            }
        }

        IPlatformCollection IMultiprocessorPlatform.Platforms
        {
            get { return members; }
        }

        #endregion

        #region ICommonPlatform Members

        /// <summary>
        /// With register info, each child is matched to a member by serial number as a string and
        /// that member takes the ProcessorName from the child's configuration; children without a
        /// matching member are skipped. Without register info every member's processor name is
        /// cleared. The base registration runs in both cases.
        /// </summary>
        public override void Register(IPlatformRegisterInfo registerInfo)
        {
            if (registerInfo != null)
            {
                foreach (IPlatformRegisterInfo info in registerInfo.Children)
                {
                    IPlatformObject platform = this.Platforms.FirstOrDefault(
                        x => ((Int32)(x as IPlatformInformation).GetPlatformInformation(PlatformInformation.SerialNumber)).ToString().Equals(info.SerialNumber));

                    IMultiprocessorMember member = platform as IMultiprocessorMember;

                    if (member != null)
                    {
                        object processorName = null;
                        if (info.Configuration.TryGetValue("ProcessorName", out processorName))
                        {
                            member.ProcessorName = processorName as String;
                        }
                    }
                }
            }
            else
            {
                IEnumerable<IMultiprocessorMember> mpMembers =
                    this.Platforms.Cast<IMultiprocessorMember>();
                foreach (IMultiprocessorMember member in mpMembers)
                {
                    member.ProcessorName = String.Empty;
                }
            }

            base.Register(registerInfo);
        }

        #endregion ICommonPlatform Members

        #region dispose
        /// <summary>
        /// Runs once: the verification helper goes first, then the member collection with its
        /// handlers, then the automation facade, and last the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !Disposed)
            {
                DestroyVerificationHelper();
                DestroyMemberCollection();

                if (automationFacade != null)
                {
                    automationFacade.Dispose();
                    automationFacade = null;
                }

                base.Dispose(disposing);
            }
        }

        #endregion dispose

        #region XML serialization

        /// <summary>
        /// After the base output and the TopologyCheckEnabled element, writes one MEMBER element
        /// per ProcessorBoard with name, type, sub-module number, support-info properties and IO
        /// boards. The property list is looked up from the first board's DSNumber plus "_NG", so
        /// DSNumber "ABC" uses "ABC_NG"; when nothing is found no MEMBER elements are written.
        /// </summary>
        public override void SerializeHardware(XmlNode parentNode)
        {
            base.SerializeHardware(parentNode);

            // First of all, serialize the spcial MP tags:
            AppendSpecialMpTags(parentNode);
            
            IEnumerable<IHardwareNode> nodes = HardwareTreeInternal.FindNodes(
                hwNode => hwNode.HardwareType == "ProcessorBoard");

            PlatformXmlParser parser = new PlatformXmlParser(
                PlatformObjects.Properties.Resources.SupportInfoFile);

            IEnumerable<SupportInfoProperty> properties = null;
          
            if (parser != null && nodes != null && nodes.Any())
            {
                string dsNumber = nodes.First().DSNumber + "_NG";
                properties = parser.GetSupportInfoProperties(dsNumber);
            }

            if (properties != null)
            {
                foreach (IHardwareNode node in nodes)
                {
                    XmlNode platformNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                                "MEMBER", null);

                    // A board whose tree has no owner platform still gets a MEMBER element, only
                    // without Name and Type.
                    IPlatformObject platform = node.HardwareTree.OwnerPlatform;

                    if (platform != null)
                    {
                        XmlNode element = platformNode.OwnerDocument.CreateNode(
                           XmlNodeType.Element, "Name", null);
                        element.InnerText = (platform.PoName != null) ? platform.PoName.ToString() : string.Empty;
                        platformNode.AppendChild(element);

                        element = platformNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                            "Type", null);
                        element.InnerText = platform.ProvidedPlatformType.ToString();
                        platformNode.AppendChild(element);
                    }
                   
                    AppendNodesToPlatform(platformNode);

                    foreach (SupportInfoProperty property in properties)
                    {
                        IHardwareProperty hwProp = ((IHardwareProperties)node).GetProperty(property.Name);
                        bool supportInfo = true;

                        if (hwProp != null)
                        {
                            // The VcmModuleVersion value is XML text; the first node read is
                            // parsed with no resolver, so external resources are not fetched, and
                            // its inner markup is copied as child XML. An empty inner XML adds no
                            // element.
                            if (property.Name.Equals("VcmModuleVersion"))
                            {
                                XmlTextReader reader = new XmlTextReader(new StringReader(hwProp.Value.ToString()));

                                if (reader != null)
                                {
                                    reader.XmlResolver = null;
                                    XmlDocument doc = new XmlDocument();
                                    XmlNode node1 = doc.ReadNode(reader);

                                    if (!String.IsNullOrEmpty(node1.InnerXml))
                                    {
                                        XmlNode subNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                                            property.Name, null);
                                        subNode.InnerText = string.Empty;
                                        subNode.InnerXml = node1.InnerXml;
                                        platformNode.AppendChild(subNode);
                                    }
                                }
                            }
                            else
                            {
                                // Other properties are written only when the base check accepts
                                // the value, formatted with the property's format string and the
                                // value's format provider, and trimmed.
                                supportInfo = base.CheckValueToWriteIntoSupportFile(property.Name, hwProp.Value);
                                if (supportInfo)
                                {
                                    IHardwareProperty newHwProperty = HardwarePropertyFactory.GetNew(hwProp.Value, null);

                                    XmlNode subNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                                        property.Name, null);

                                    string propertyValue = String.Format(newHwProperty.FormatProvider,
                                        property.Format, newHwProperty);
                                    subNode.InnerText = propertyValue.Trim();
                                    platformNode.AppendChild(subNode);
                                }
                            }
                        }
                    }

                    // The IOBoards wrapper is added only when the member tree holds at least one
                    // IOBoard node.
                    IEnumerable<IHardwareNode> ioBoards = node.HardwareTree.FindNodes(
                        hwNode => hwNode.HardwareType == "IOBoard");

                    if (ioBoards != null && ioBoards.Count() > 0)
                    {
                        XmlNode ioBoardsNode = parentNode.OwnerDocument.CreateNode(
                            XmlNodeType.Element, "IOBoards", null);
                        SupportInfoSerializer.Serialize(parser, ioBoards, ioBoardsNode, false);
                        platformNode.AppendChild(ioBoardsNode);
                    }

                    parentNode.AppendChild(platformNode);
                }
            }
        }

        /// <summary>
        /// Writes the topology check flag as the text "True" or "False".
        /// </summary>
        private void AppendSpecialMpTags(XmlNode mpSpecialNodes)
        {
            XmlNode element = mpSpecialNodes.OwnerDocument.CreateNode(XmlNodeType.Element,
                "TopologyCheckEnabled", null);

            element.InnerText = topologyCheckEnabled ? "True" : "False";
            mpSpecialNodes.AppendChild(element);
        }

        /// <summary>
        /// Adds the SubModuleNumber element holding the number parsed from resources by
        /// GetSubModuleNumber.
        /// </summary>
        private void AppendNodesToPlatform(XmlNode mpNode)
        {
            XmlNode element = mpNode.OwnerDocument.CreateNode(XmlNodeType.Element,
                    "SubModuleNumber", null);
            element.InnerText = GetSubModuleNumber().ToString() != null ?
                GetSubModuleNumber().ToString() : string.Empty ;
            mpNode.AppendChild(element);
        }
        #endregion XML serialization

        #region Member fieldnames

        /// <summary>
        /// False until set through IMPConfiguration.TopologyCheckEnabled; while false,
        /// IMPConfiguration.CheckMpTopology skips the check.
        /// </summary>
        private bool topologyCheckEnabled;
        /// <summary>
        /// Replaced by every run of CheckMpTopologyInternal; null until the first run, which makes
        /// GigalinkTopology unavailable.
        /// </summary>
        private MPTopologyGraph topologyGraph = null;

        private MPPlatformAutomation automationFacade;

        #endregion

        #region IFlashSupportingPlatform Members

        /// <summary>
        /// Every member's ClearFlash is called even after one fails, because &amp;= does not
        /// short-circuit; the result is true only if all succeed, and true when there are no
        /// members.
        /// </summary>
        bool IFlashSupportingPlatform.ClearFlash(FlashOption options)
        {
            bool result = true;
            foreach (IPlatformObject member in Platforms)
            {
                result &= (member as IFlashSupportingPlatform).ClearFlash(options);
            }

            return result;
        }
      
        FlashOption IFlashSupportingPlatform.Options
        {
            // Taken from the first member; First() throws InvalidOperationException when there are
            // no members.
            get { return (Platforms.First() as IFlashSupportingPlatform).Options; }
        }

        string IFlashSupportingPlatform.RTApplication
        {
            get { return null; }
        }

        #endregion
       
        /// <summary>
        /// Runs the topology check regardless of the enabled flag and returns null when it fails.
        /// Otherwise builds the INI data: an MPSystems section naming this system, a section for
        /// this system with its type, disabled COM port checks and one SystemMember line per
        /// member, and one section per member with its processor name and ports.
        /// </summary>
        public IIniFile GetMPTopologyFile()
        {
            IniFile mpTopologyFile = null;
            if (CheckMpTopologyInternal() &&
                topologyGraph != null)
            {
                mpTopologyFile = new IniFile("Topology.inf");

                Dictionary<int, String> serialPlatformName = new Dictionary<int, string>();
                Dictionary<int, String> serialProcessorName = new Dictionary<int, string>();

                IPlatformInformation pInfo;
                Object serial, processorName;
                foreach (IPlatformObject platform in members)
                {
                    pInfo = platform as IPlatformInformation;
                    if (pInfo != null)
                    {
                        // Members lacking a serial number or processor name are left out of the
                        // file; two members with the same serial make Dictionary.Add throw
                        // ArgumentException.
                        if (pInfo.HasPlatformInformation(PlatformInformation.SerialNumber)
                            && pInfo.HasPlatformInformation(PlatformInformation.ProcessorName))
                        {
                            serial = pInfo.GetPlatformInformation(PlatformInformation.SerialNumber);
                            serialPlatformName.Add((int)serial, platform.PoName);

                            processorName = pInfo.GetPlatformInformation(PlatformInformation.ProcessorName);
                            serialProcessorName.Add((int)serial, (string)processorName);
                        }
                    }
                }

                Section clusterSection = new Section("MPSystems");
                mpTopologyFile.AddSection(clusterSection);
                clusterSection.AddProperty(new KeyValuePair<string, string>("System", this.PoName));

                clusterSection = new Section(this.PoName);
                mpTopologyFile.AddSection(clusterSection);

                // add system type
                clusterSection.AddProperty(new KeyValuePair<string, string>("Type", "MULTIPROCESSOR"));

                // disable COM port checks
                clusterSection.AddProperty(new KeyValuePair<string, string>("CheckComPorts", "Disabled"));

                foreach (int key in serialPlatformName.Keys)
                {
                    string ppName = string.Empty;
                    if (serialPlatformName.TryGetValue(key, out ppName))
                    {
                        // add serial - PHS map to cluster section
                        clusterSection.AddProperty(new KeyValuePair<string, string>(
                            "SystemMember", ppName));
                    }
                }

                // Both loops walk the same unchanged dictionary, so member sections appear in the
                // same order as the SystemMember lines.
                foreach (int key in serialPlatformName.Keys)
                {
                    string ppName = string.Empty;
                    if (serialPlatformName.TryGetValue(key, out ppName))
                    {
                        clusterSection = new Section(ppName);
                        mpTopologyFile.AddSection(clusterSection);

                        string procName = string.Empty;
                        if (serialProcessorName.TryGetValue(key, out procName))
                        {
                            // add mp management name
                            clusterSection.AddProperty(new KeyValuePair<string, string>(
                                "ProcessorName", procName));

                            MPTopologyNode value = null;
                            if (topologyGraph.Members.TryGetValue(key, out value))
                            {
                                int port = 0;
                                int neighborIndex = 0;

                                foreach (int target in value.Neighbours)
                                {
                                    string targetAddr = string.Empty;
                                    // A neighbour serial of 0 means an unconnected port and is
                                    // written as "NC". For serial 100 with neighbours [200, 0] and
                                    // serial 200 with neighbours [0, 100], serial 100 gets Port0 =
                                    // "<name of 200>:1" and Port1 = "NC"; a neighbour whose list
                                    // lacks this serial gives IndexOf -1.
                                    if (target != 0)
                                    {
                                        serialPlatformName.TryGetValue(target, out targetAddr);

                                        MPTopologyNode neighbour = null;
                                        if (topologyGraph.Members.TryGetValue(target, out neighbour) &&
                                            neighbour != null)
                                        {
                                            neighborIndex = neighbour.Neighbours.IndexOf(key);
                                        }
                                    }

                                    string portValue = (target == 0) ? "NC" : targetAddr + ":" + neighborIndex;

                                    clusterSection.AddProperty(new KeyValuePair<string, string>(
                                                      "Port" + port, portValue));
                                    port++;
                                }
                            }
                        }
                    }
                }
            }

            return mpTopologyFile;
        }

        /// <summary>
        /// Writes the file built by GetMPTopologyFile, which reruns the topology check; a null
        /// result writes nothing, and any exception while building or writing is reported as a
        /// message instead of being rethrown.
        /// </summary>
        private void SaveTopologyInfFile()
        {
            // The folder is TORNETEC_CONFIG when it is set; otherwise it is a fixed subfolder
            // under ALLUSERSPROFILE. When neither variable is set, nothing is written.
            string fileName = Environment.GetEnvironmentVariable("TORNETEC_CONFIG");
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                if (!String.IsNullOrEmpty(fileName))
                {
                    fileName += "\\Application Data\\torneTec\\PlatformManagement";
                }
            }
            if (String.IsNullOrEmpty(fileName))
            {
                this.MessageWrapper.Submit(new TopologyInfSkipped());
                return;
            }

            fileName += "\\Topology.inf";
            this.MessageWrapper.Submit(new TopologyInfLocation(fileName));
            try
            {
                IIniFile iniFile = GetMPTopologyFile();
                if (iniFile != null)
                {
                    // The full target path set here replaces the bare "Topology.inf" name given
                    // when the file was created.
                    iniFile.Path = fileName;
                    IniFileWriter.Write(iniFile, false);
                }
            }
            catch (Exception)
            {
                this.MessageWrapper.Submit(new ExceptionWhileWritingTopologyInf());
            }
        }
    }
}
