// Stand-in for the host framework's download layer: download manager base, the steerer that answers
// the manager's questions (the host would ask the user; this one confirms), loaded applications and
// progress events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;

namespace torneTec.PlatformManagement.PlatformObjects.DownloadManager
{
    public class RtaLoadProgressEventArgs : EventArgs
    {
        public RtaLoadProgressEventArgs(int progress) { Progress = progress; }
        public int Progress { get; private set; }
        public string Application { get; set; }
        public string Message { get; set; }
        public PNGDownloadStatus Status { get; set; }
    }

    public class RealTimeApplication : IRealTimeApplication
    {
        public RealTimeApplication(string fullPath, string name, DateTime buildDateTime)
        {
            FullPath = fullPath;
            Name = name;
            BuildDateTime = buildDateTime;
        }
        public string Name { get; private set; }
        public string FullPath { get; private set; }
        public DateTime BuildDateTime { get; private set; }
    }

    public class RealTimeApplications : IRealTimeApplications
    {
        private readonly List<IRealTimeApplication> applications;
        public RealTimeApplications(IEnumerable<IRealTimeApplication> applications) { this.applications = applications.ToList(); }
        public int Count { get { return applications.Count; } }
        public IRealTimeApplication this[int index] { get { return applications[index]; } }
        public IEnumerator<IRealTimeApplication> GetEnumerator() { return applications.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IPNGDownloadManager : IDisposable
    {
        IEnumerable<IRealTimeApplication> GetLoadedApplications();
        PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer, out IRealTimeApplication loadedApplication);
        PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer);
        event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;
    }

    public abstract class BaseDownloadManagerNG<T> : IPNGDownloadManager
    {
        protected readonly EventHandler<RtaLoadProgressEventArgs> progressEventHandler;

        protected BaseDownloadManagerNG(IPlatformObject owner, T context, MessageWrapper messageWrapper,
            EventHandler<RtaLoadProgressEventArgs> progressEventHandler)
        {
            OwnerPlatform = owner;
            Context = context;
            MessageWrapper = messageWrapper;
            this.progressEventHandler = progressEventHandler;
        }

        public IPlatformObject OwnerPlatform { get; private set; }
        protected T Context { get; private set; }
        public MessageWrapper MessageWrapper { get; private set; }

        public abstract IEnumerable<IRealTimeApplication> GetLoadedApplications();
        public abstract PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer, out IRealTimeApplication loadedApplication);
        public abstract PNGDownloadResult LoadRealTimeApplication(string application, ISteerer steerer);
        public abstract event EventHandler<RtaLoadProgressEventArgs> DownloadProgressed;

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Answers the download manager's questions. The host asks the user; this stand-in confirms each
    /// question, or gives the user's answer when one is set, says so on the console, and takes the flash
    /// target from the load option.
    /// </summary>
    public class DownloadSteerer : ISteerer
    {
        private readonly LoadOption options;

        public DownloadSteerer(LoadOption options, MessageWrapper messageWrapper, IPlatformObject platform)
        {
            this.options = options;
        }

        /// <summary>What the user answers to a question; null, or no answer, confirms.</summary>
        public static Func<string, object> UserAnswers { get; set; }

        public object Query(string query, params object[] arguments)
        {
            object answer = UserAnswers == null ? null : UserAnswers(query);
            switch (answer == null ? query : null)
            {
                case "ApplicationTargetFlash":
                    answer = (options & LoadOption.WriteToFlash) != 0;
                    break;
                case "ApplicationAlreadyLoadedTerminated":
                    answer = (int)RTApplicationQueryResult.Reload;
                    break;
                case null:
                    break;
                default:
                    answer = true;
                    break;
            }
            Console.WriteLine("steerer: {0} -> {1}", query, answer);
            return answer;
        }
    }
}
