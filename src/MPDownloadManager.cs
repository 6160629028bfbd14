/*
 * Loads a multiprocessor real-time application by parsing the file with the "SdfParserProvider"
 * feature, matching each enabled processor entry to a member platform by name, and loading each
 * member's target file one after another. Before loading, it checks the system type, that at least
 * one entry is enabled, that the platform type matches, and whether the same build is already
 * present, asking the steerer how to proceed. A load may reset the physical boards, stops every
 * member's processor, writes or clears the optional CPU array, and raises progress events from 0
 * to 100. The last application loaded through the out overload is kept and returned by
 * GetLoadedApplications until StopRtp clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using torneTec.CmnDSTypes;
using torneTec.Common.Foundation.Misc;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.PlatformManagement.Platforms.MPMessages.Messages;
using Microsoft.Win32;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.PlatformManagement.Foundation.Utils;

namespace torneTec.PlatformManagement.Platforms
{
    /// <summary>
    /// Supports the download of real-time applications in the platform.
    /// </summary>
    public sealed class MPDownloadManager : BaseDownloadManagerNG<object>
    {
        #region Private Fields

        /// <summary>
        /// Supplies the SDF parser. If the feature is missing or is not an ISdfParser2, loading
        /// returns failure without submitting any message.
        /// </summary>
        private IFeatureManager featureManager;
        /// <summary>
        /// Set by the out overload of LoadRealTimeApplication on success or terminated. Cleared by
        /// StopRtp unless the steerer cancels the stop.
        /// </summary>
        private IRealTimeApplication loadedApplication;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MPDownloadManager"/> class. 
        /// </summary>
        public MPDownloadManager(IPlatformObject platform, MessageWrapper msgWrapper, IFeatureManager featureManager,
            EventHandler<RtaLoadProgressEventArgs> progressEventHandler)
            : base(platform, platform, msgWrapper, progressEventHandler)
        {
            this.featureManager = featureManager;
            // Subscribes the caller's handler to this class's own event. Dispose removes the same
            // handler.
            if (this.progressEventHandler != null)
            {
                this.DownloadProgressed += this.progressEventHandler;
            }
        }
        #endregion

        #region Public Properties

        #region Public Methods
        #endregion

        #region IDownloadManager Members

        /// <summary>
        /// Returns either an empty list or a list holding the single remembered application.
        /// </summary>
        public override IEnumerable<IRealTimeApplication> GetLoadedApplications()
        {
            List<IRealTimeApplication> ret = new List<IRealTimeApplication>();
            if (loadedApplication != null)
            {
                ret.Add(loadedApplication);
            }
            return ret;
        }

        /// <summary>
        /// Only the first member decides whether the system is physical. If there are no members,
        /// or the first member is virtual, no reset is done. On physical hardware, a flash load
        /// always resets. Otherwise a reset is needed only when some member is an MC device.
        /// </summary>
        private bool IsResetNeeded(bool flash)
        { 
            bool ret = false;
            IPlatformObject platform = (OwnerPlatform as MPPlatform).Platforms.FirstOrDefault();
            if (platform != null && platform.ProvidedPlatformType != PlatformType.VirtualPlatform)
            {
                if (flash)
                {
                    ret = true;
                }
                else
                {
                    IEnumerable<IMCInformation> platforms = (OwnerPlatform as MPPlatform).Platforms.Cast<IMCInformation>();
                    ret = platforms.FirstOrDefault(x => x.InstanceIsMCDevice()) != null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs the plain overload, then records the application. The terminated result also counts
        /// here, because it is returned when the existing load is kept. The build time taken for
        /// the record is the file's creation time, not its last write time.
        /// </summary>
        public override PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer, out IRealTimeApplication loadedApplication)
        {
            loadedApplication = null;
            PNGDownloadResult result =  LoadRealTimeApplication(application, steerer);
            if (result == PNGDownloadResult.success || result == PNGDownloadResult.terminated)
            {
                loadedApplication = new RealTimeApplication(application, Path.GetFileNameWithoutExtension(application), File.GetCreationTime(application));
                this.loadedApplication = loadedApplication;
            }
            return result;
        }

        /// <summary>
        /// Result is failure if the mapped platform is not an IMultiprocessorMember, canceled if
        /// LoadMPApplication returns null, and success otherwise. The ref element is only read.
        /// </summary>
        private static PNGDownloadResult LoadMemberRTApplication(LoadOption loadOptions, ref KeyValuePair<IRtpInfo, IPlatformObject> mappingElement)
        {
            PNGDownloadResult result = PNGDownloadResult.failure;
            string targetPath = mappingElement.Key.TargetPath;
            IMultiprocessorMember mpMember = mappingElement.Value as IMultiprocessorMember;
            if (mpMember != null)
            {
                IRealTimeApplication rta = mpMember.LoadMPApplication(targetPath, loadOptions);
                if (rta == null)
                {
                    result = PNGDownloadResult.canceled;
                }
                else
                {
                    result = PNGDownloadResult.success;
                }
            }
            return result;
        }

        /// <summary>
        /// A lambda cannot capture a ref parameter, so the key/value pair is passed as the task's
        /// state object, which boxes a copy. The result stays canceled unless the platform is
        /// non-controllable and LoadRTApplication returns an application.
        /// </summary>
        private static Task<PNGDownloadResult> BeginLoadMemberRTApplication(LoadOption loadOptions, ref KeyValuePair<IRtpInfo, IPlatformObject> mappingElement)
        {
            Task<PNGDownloadResult> result = new Task<PNGDownloadResult>(
                (obj) =>
                    {
                        PNGDownloadResult loadResult = PNGDownloadResult.canceled;
                        KeyValuePair<IRtpInfo, IPlatformObject> mapping = (KeyValuePair<IRtpInfo, IPlatformObject>)obj;
                        string targetPath = mapping.Key.TargetPath;
                        INonControllableRTApplicationSupportingPlatform nonControllablePlatform = mapping.Value as INonControllableRTApplicationSupportingPlatform;
                        if (nonControllablePlatform != null)
                        {
                            IRealTimeApplication rta = nonControllablePlatform.LoadRTApplication(targetPath, loadOptions);
                            if (rta != null)
                            {
                                loadResult = PNGDownloadResult.success;
                            }
                        }
                        return loadResult;
                    }, mappingElement
            );
            // The task is built unstarted, so it has to be started here before the caller reads
            // its Result.
            result.Start();
            return result;
        }

        /// <summary>
        /// Board-level steps (ResetRtp, StartHardwareCheckLoop, ResetIO) go only to non-MC members
        /// and to core 0 of MC devices. The keyword write and the wait go to every member. The
        /// order is reset, pause, keyword, start the check loop, wait, then reset IO.
        /// </summary>
        private void ResetAllPhysicalBoards(bool loadToFlash)
        { 
            // This Where query is deferred, so each ToList below runs the filter again and calls
            // InstanceIsMCDevice and GetCurrentCoreNumber again.
            IEnumerable<IMCInformation> platforms = (OwnerPlatform as MPPlatform).Platforms.Cast<IMCInformation>().Where(x =>
                {
                    bool result = false;
                    bool isMcDevice = x.InstanceIsMCDevice();
                    if (!isMcDevice)
                    {
                        result = true;
                    }
                    else
                    {
                        result = (x.GetCurrentCoreNumber() == 0);
                    }
                    return result;
                });
            try
            {
                // The wait cursor is restored in the finally block even if a member call throws.
                Cursor.Current = Cursors.WaitCursor;
                platforms.Cast<IMultiprocessorMember>().ToList().ForEach(mpMember =>
                    {
                        mpMember.ResetRtp();
                    });
                // Waits 100 ms after the resets before any member receives the hardware-check
                // keyword.
                Thread.Sleep(100);
                (OwnerPlatform as MPPlatform).Platforms.Cast<IMultiprocessorMember>().ToList().ForEach(mpMember =>
                {
                    mpMember.WriteHWCheckKeyword();
                });
                platforms.Cast<IMultiprocessorMember>().ToList().ForEach(mpMember =>
                    {
                        mpMember.StartHardwareCheckLoop();
                    });
                (OwnerPlatform as MPPlatform).Platforms.Cast<IMultiprocessorMember>().ToList().ForEach(mpMember =>
                {
                    // Each member is waited on in turn with the argument 15000. The waits run one
                    // after another, not in parallel.
                    mpMember.WaitForHardwareCheckLoop(15000);
                });
                platforms.Cast<IMultiprocessorMember>().ToList().ForEach(mpMember =>
                    {
                        mpMember.ResetIO();
                    });
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Occurs when the loading of a real-time application notifies the progress.
        /// </summary>
        public override event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;

        /// <summary>
        /// Raises 0% with inProgress status. The error callback passed to the invoker is empty, so
        /// nothing is done with a reported handler exception.
        /// </summary>
        private void StartDownloadProgress(string application)
        {
            if (DownloadProgressed != null)
            {
                DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, new RtaLoadProgressEventArgs(0)
                {
                    Application = application,
                    Message = "",
                    Status = PNGDownloadStatus.inProgress,
                }, (exInfo) => { });
            }
        }

        /// <summary>
        /// Raises 100% with completed status. It is called from a finally block, so listeners get
        /// completion even after a failure or an exception.
        /// </summary>
        private void StopDownloadProgress(string application)
        {
            if (DownloadProgressed != null)
            {
                DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, new RtaLoadProgressEventArgs(100)
                {
                    Application = application,
                    Message = "",
                    Status = PNGDownloadStatus.completed
                }, (exInfo) => { });
            }
        }

        /// <summary>
        /// Raises an intermediate inProgress event with the given percentage and text.
        /// </summary>
        private void UpdateDownloadProgress(string application, int progress, string message)
        {
            if (DownloadProgressed != null)
            {
                DynamicDelegateInvoker.InvokeEvent<RtaLoadProgressEventArgs, Exception>(DownloadProgressed, this, new RtaLoadProgressEventArgs(progress)
                {
                    Application = application,
                    Message = message,
                    Status = PNGDownloadStatus.inProgress
                }, (exInfo) => { });
            }
        }

        /// <summary>
        /// Every early return leaves the result as failure, except the terminated and canceled
        /// answers from the steerer. Those early returns also skip StopPerformanceTimer.
        /// </summary>
        public override PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer)
        {
            PerformanceTimerHelper perfTimer = new PerformanceTimerHelper();
            perfTimer.StartPerformanceTimer("LoadRealTimeApplication");
            bool mpTerminate = false;
            PNGDownloadResult result = PNGDownloadResult.failure;
            ISdfParser2 parser = featureManager.GetFeature("SdfParserProvider") as ISdfParser2;
            if (parser != null)
            {
                ISdfParseResult2 parseResult = parser.ParseCompleteFile(application);
                SystemType sType = parseResult.SystemType;
                // Only multiprocessor descriptions are handled. Any other type submits
                // ErrorWrongSystemType and returns failure.
                if (sType == SystemType.Multiprocessor)
                {
                    if (!parseResult.RtpInfos.Any(x => x.Enabled))
                    {
                        this.MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ErrorNoRtpEnabled(), OwnerPlatform.PoName));
                        return result;
                    }
                    // Compares the first member's platform type with the first RTP entry's type,
                    // even if that entry is disabled.
                    PlatformType ptype = (OwnerPlatform as MPPlatform).Platforms.First().ProvidedPlatformType;
                    int filePtype = parseResult.RtpInfos.First().PlatformType;
                    if (ptype != (PlatformType)filePtype)
                    {
                        this.MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ErrorWrongPlatformType(((PlatformType)filePtype).ToString(), ptype.ToString()), OwnerPlatform.PoName));
                        return result;
                    }
                    IEnumerable<IMultiprocessorMember> platforms = (OwnerPlatform as MPPlatform).Platforms.Cast<IMultiprocessorMember>();
                    Dictionary<IRtpInfo, IPlatformObject> mapping = new Dictionary<IRtpInfo, IPlatformObject>();
                    bool unmappedLibFiles = false;
                    // Entries are visited in ServiceId order. Processor names match
                    // case-insensitively under the current culture.
                    foreach (IRtpInfo rtpInfo in parseResult.RtpInfos.OrderBy(x => x.ServiceId))
                    {
                        if (rtpInfo.Enabled)
                        {
                            string processorName = rtpInfo.Name;
                            IMultiprocessorMember platform = platforms.FirstOrDefault(x => string.Equals(x.ProcessorName, processorName, StringComparison.CurrentCultureIgnoreCase));
                            if (platform == null)
                            {
                                // An unmatched name is reported here but still stored as null. The
                                // check below then aborts the whole load.
                                this.MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ErrorNoProcessorName(processorName, processorName), OwnerPlatform.PoName));
                            }
                            mapping[rtpInfo] = platform as IPlatformObject;
                        }
                        else
                        {
                            // A disabled entry is kept with a null platform. The flag later
                            // selects writing the optional CPU array instead of clearing it.
                            unmappedLibFiles = true;
                            mapping[rtpInfo] = null;
                        }
                    }
                    // For example, entries "P1" and "P2" are enabled but only a member named "p1"
                    // exists. One ErrorNoProcessorName is submitted for P2, then
                    // ErrorUnsufficientMembers, and the result is failure.
                    if (mapping.Any(x => x.Key.Enabled && x.Value == null))
                    {
                        this.MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ErrorUnsufficientMembers(), OwnerPlatform.PoName));
                        return result;
                    }
                    IEnumerable<INonControllableRTApplicationSupportingPlatform> nonCtlPlatforms
                        = (OwnerPlatform as MPPlatform).Platforms.Cast<INonControllableRTApplicationSupportingPlatform>();
                    // The reload check and the steerer questions happen only when some member
                    // already holds an application. Otherwise loading starts directly.
                    if (nonCtlPlatforms.Any(x => x.RTApplications.Count != 0))
                    {
                        bool reloadApplication = false;
                        // A reload is needed if any enabled entry maps to a member that is not
                        // non-controllable or has no application. It is also needed if the
                        // member's first application differs from the target file in name or by
                        // one second or more in time.
                        foreach (KeyValuePair<IRtpInfo, IPlatformObject> mappingElement in mapping)
                        {
                            if (mappingElement.Key.Enabled)
                            {
                                INonControllableRTApplicationSupportingPlatform nonCtlPlatform = mappingElement.Value as INonControllableRTApplicationSupportingPlatform;
                                if (nonCtlPlatform != null)
                                {
                                    if (nonCtlPlatform.RTApplications.Count == 0)
                                    {
                                        reloadApplication = true;
                                        break;
                                    }
                                    DateTime lastWriteTime = File.GetLastWriteTime(mappingElement.Key.TargetPath);
                                    // Shifts the file time by one hour when its daylight-saving
                                    // state differs from the current one. For example, a file
                                    // written at 10:00 standard time, checked during daylight
                                    // saving time, is compared as 11:00.
                                    if (lastWriteTime.IsDaylightSavingTime() != TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                                    {
                                        if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                                        {
                                            lastWriteTime = lastWriteTime.AddHours(1);
                                        }
                                        else
                                        {
                                            lastWriteTime = lastWriteTime.AddHours(-1);
                                        }
                                    }
                                    // 10,000,000 ticks of 100 ns make one second. For example, a
                                    // build time of 12:00:00.4 against a file time of 12:00:00.9
                                    // differs by 0.5 s. If the file names also match, the entry
                                    // counts as unchanged.
                                    if (Math.Abs(nonCtlPlatform.RTApplications[0].BuildDateTime.Subtract(lastWriteTime).Ticks) < 10000000
                                        && String.Equals(Path.GetFileName(nonCtlPlatform.RTApplications[0].FullPath),
                                        Path.GetFileName(mappingElement.Key.TargetPath), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        continue;
                                    }
                                }
                                reloadApplication = true;
                            }
                        }
                        if (!reloadApplication)
                        {
                            // With a terminated member, the steerer's integer answer picks one of
                            // three paths. Terminate returns terminated. Zero returns canceled.
                            // Any other value continues to the load and skips the stop question.
                            if (IsAnyMemberApplicationTerminated())
                            {
                                int ret = (int)steerer.Query("ApplicationAlreadyLoadedTerminated", application);
                                if (RTApplicationQueryResult.Terminate == (RTApplicationQueryResult)ret)
                                {
                                    return PNGDownloadResult.terminated;
                                }
                                else if (ret == 0)
                                {
                                    return PNGDownloadResult.canceled;
                                }
                                else
                                {
                                    mpTerminate = true;
                                }
                            }
                            else
                            {
                                // Answering false keeps the existing load and returns terminated,
                                // which the out overload records as loaded. Answering true falls
                                // through to stop and reload.
                                bool rslt = (bool)steerer.Query("ApplicationAlreadyLoaded");
                                if (!rslt)
                                {
                                    result = PNGDownloadResult.terminated;
                                    return result;
                                }
                            }
                        }
                        if (!mpTerminate)
                        { 
                            // Declining to stop the running application returns failure.
                            bool ret = (bool)steerer.Query("StopRunningMPApplication");
                            if (!ret)
                            {
                                return result;
                            }
                        }
                    }
                    { 
                        // StartDownloadProgress runs first inside the try, so the finally block
                        // always pairs it with a completion event.
                        try
                        {
                            StartDownloadProgress(application);
                            // The flash answer decides both the board reset and the WriteToFlash
                            // load option.
                            bool flash = (bool)steerer.Query("ApplicationTargetFlash", null);
                            bool reset = IsResetNeeded(flash);
                            if (reset)
                            {
                                UpdateDownloadProgress(application, 1, "Resetting processor boards...");
                                ResetAllPhysicalBoards(flash);
                            }
                            UpdateDownloadProgress(application, 20, "Stopping real-time processors...");
                            // Every member's processor is stopped through its own
                            // PhsDownloadManager, including members not used by this application.
                            foreach (INonControllableRTApplicationSupportingPlatform nonCtlPlatform in nonCtlPlatforms)
                            {
                                PhsDownloadManager downloadManager = (nonCtlPlatform as BasePlatformNG).DownloadManager as PhsDownloadManager;
                                downloadManager.StopRtp();
                            }
                            // Builds one slot per mapping key. Disabled entries give 0, and
                            // enabled entries give their member's OptionalCPUValue. For example,
                            // with three entries and the second disabled, member values 5 and 7
                            // give [5, 0, 7] in the mapping's key order. The whole array goes to
                            // every mapped member.
                            if (unmappedLibFiles)
                            {
                                List<int> cpuArray = new List<int>();
                                foreach (IRtpInfo rtpInfo in mapping.Keys)
                                {
                                    int cpuValue = 0;
                                    if (rtpInfo.Enabled)
                                    {
                                        IPlatformInformation platformInfo = mapping[rtpInfo] as IPlatformInformation;
                                        if (platformInfo != null)
                                        {
                                            cpuValue = (int)platformInfo.GetPlatformInformation(PlatformInformation.OptionalCPUValue);
                                        }
                                    }
                                    cpuArray.Add(cpuValue);
                                }
                                foreach (IMultiprocessorMember member in mapping.Values.Where(x => x != null).Cast<IMultiprocessorMember>())
                                {
                                    member.WriteOptionalCPUArray(cpuArray);
                                }
                            }
                            else
                            {
                                // With no disabled entries, each mapped member's optional CPU
                                // array is cleared instead.
                                foreach (IMultiprocessorMember member in mapping.Values.Where(x => x != null).Cast<IMultiprocessorMember>())
                                {
                                    member.ClearOptionalCPUArray();
                                }
                            }
                            // Members are always compiled and loaded synchronously. Flash is added
                            // only when the steerer asked for it.
                            LoadOption loadingOptions = LoadOption.Compile | LoadOption.Sync;
                            if (flash)
                            {
                                loadingOptions |= LoadOption.WriteToFlash;
                            }
                            // Splits 60 points evenly by integer division across mapped members.
                            // For 3 members, each member advances progress by 20: 40, 60, 80, 100.
                            // For 7 members the step is 8, so the last member reaches 96 before
                            // the completion event.
                            int remainingMemberCount = mapping.Values.Where(x => x != null).Count();
                            if (remainingMemberCount > 0)
                            {
                                remainingMemberCount = 60 / remainingMemberCount;
                            }
                            int memberProgress = 40;
                            // Starts as success. Any member that does not succeed turns the result
                            // into failure, but the remaining members are still loaded.
                            result = PNGDownloadResult.success;
                            // Loads in the file's entry order, not ServiceId order. Disabled
                            // entries map to null and are skipped.
                            foreach (IRtpInfo rtpInfo in parseResult.RtpInfos)
                            {
                                KeyValuePair<IRtpInfo, IPlatformObject> element = new KeyValuePair<IRtpInfo, IPlatformObject>(rtpInfo, mapping[rtpInfo]);
                                if (element.Value != null)
                                {
                                    string applicationName = new FileInfo(element.Key.TargetPath).Name;
                                    string platformName = (element.Value as BasePlatform).PlatformName;
                                    UpdateDownloadProgress(application, memberProgress, "Loading real-time application " + applicationName + " on " + platformName);
                                    // Each member loads synchronously before the next one starts.
                                    PNGDownloadResult mpRslt = LoadMemberRTApplication(loadingOptions, ref element);
                                    if (mpRslt != PNGDownloadResult.success)
                                    {
                                        result = PNGDownloadResult.failure;
                                    }
                                    memberProgress += remainingMemberCount;
                                    UpdateDownloadProgress(application, memberProgress, "Loading real-time application " + applicationName + " on " + platformName);
                                }
                            }
                        }
                        finally
                        {
                            StopDownloadProgress(application);
                        }
                    }
                }
                else
                {
                    this.MessageWrapper.Submit(BasePlatformNG.NewMessageWithModuleName(new ErrorWrongSystemType(), OwnerPlatform.PoName));
                }
            }
            // Only reached on paths that do not return early.
            perfTimer.StopPerformanceTimer("LoadRealTimeApplication");
            return result;
        }

        /// <summary>
        /// Stops at the first member that reports a terminated application.
        /// </summary>
        private bool IsAnyMemberApplicationTerminated()
        {
            bool ret = false;
            IEnumerable<IMultiprocessorMember> members = (OwnerPlatform as MPPlatform).Platforms.Cast<IMultiprocessorMember>();
            foreach (IMultiprocessorMember mp in members)
            {
                if (mp.IsMemberApplicationTerminated())
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// The steerer is asked only when some member is paused or running. Declining returns
        /// canceled and changes nothing. Otherwise the boards are reset on physical MC hardware, or
        /// each non-controllable member is stopped individually.
        /// </summary>
        public PNGDownloadResult StopRtp(ISteerer steerer)
        {
            PerformanceTimerHelper perfTimer = new PerformanceTimerHelper();
            perfTimer.StartPerformanceTimer("StopRtp");
            PNGDownloadResult result = PNGDownloadResult.success;
            IEnumerable<IPlatformInformation> platforms = (OwnerPlatform as MPPlatform).Platforms.Cast<IPlatformInformation>();
            if (platforms.Any(x =>
            {
                int state = (int)x.GetPlatformInformation(PlatformInformation.ProcessorState);
                return state == (int)ProcessorState.Paused || state == (int)ProcessorState.Running;
            }))
            {
                bool cont = (bool)steerer.Query("StopMPRtp");
                if (!cont)
                {
                    result = PNGDownloadResult.canceled;
                }
            }
            if (result == PNGDownloadResult.success)
            {
                bool reset = IsResetNeeded(false);
                if (reset)
                {
                    ResetAllPhysicalBoards(false);
                }
                else
                {
                    // Only members whose IsNonControllablePlatform information is true are stopped
                    // here.
                    IEnumerable<INonControllableRTApplicationSupportingPlatform> nonCtrlPlatforms = platforms.Where(x =>
                        (bool)x.GetPlatformInformation(PlatformInformation.IsNonControllablePlatform)).Cast<INonControllableRTApplicationSupportingPlatform>();
                    foreach (INonControllableRTApplicationSupportingPlatform platform in nonCtrlPlatforms)
                    {
                        try
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            PhsDownloadManager downloadManager = (platform as BasePlatformNG).DownloadManager as PhsDownloadManager;
                            bool ok = downloadManager.StopRtp();
                            if (!ok)
                            {
                                // A failed stop marks the result as failure, but the loop still
                                // stops the remaining members.
                                result = PNGDownloadResult.failure;
                            }
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }
                    }
                }
                // The remembered application is cleared even when a member stop reported failure.
                this.loadedApplication = null;
            }
            perfTimer.StopPerformanceTimer("StopRtp");
            return result;
        }

        #endregion

        #endregion

        #region Protected Methods
        /// <summary>
        /// Removes the handler the constructor subscribed before the base class is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.progressEventHandler != null)
            {
                this.DownloadProgressed -= this.progressEventHandler;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
