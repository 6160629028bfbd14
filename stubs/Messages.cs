// Stand-in for the host's message handler: messages, the message wrapper with its contexts, and the
// framework's messages that platforms submit. Submit keeps each message and writes one line to the
// console; the host would show it in its message viewer.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.MessageHandler;

namespace torneTec.Common.MessageHandler
{
    public enum Severity { Info, Warning, Error }

    public enum DialogFormat { Modeless, DetailsButton, DetailsLinkAndButton, DialogAlways }

    public class BaseMessage
    {
        private readonly List<object> parameters = new List<object>();

        public BaseMessage(Severity severity) { Severity = severity; }

        public Severity Severity { get; private set; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }
        public IList<object> Parameters { get { return parameters; } }
        public string Number { get { return SubModuleNumber + "." + MessageCode; } }

        public void AddParameter(object parameter) { parameters.Add(parameter); }

        public override string ToString()
        {
            return string.Format("{0} {1} [{2}] {3}: {4}", Severity, Number, ModuleName, GetType().Name,
                string.Join(", ", parameters));
        }
    }

    /// <summary>Carries a message that a platform raises instead of an answer.</summary>
    public class PlatformMessageException : Exception
    {
        public PlatformMessageException(BaseMessage message) : base(message.ToString()) { }
    }
}

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    public interface IContext : IDisposable { }

    public interface IMessageWrapper
    {
        void Submit(BaseMessage message);
        IContext CreateContext();
        IContext CreateContext(BaseMessage message);
        IContext CreateContext(BaseMessage message, bool lazy, Func<bool, IContext, bool> closing);
        IContext CreateLazyContext(BaseMessage message);
    }

    public class MessageWrapper : IMessageWrapper
    {
        private readonly List<BaseMessage> messages = new List<BaseMessage>();
        private readonly List<Context> openContexts = new List<Context>();

        public IList<BaseMessage> Messages { get { return messages; } }

        public void Submit(BaseMessage message)
        {
            // A lazy context writes its head message before the first message inside it.
            foreach (Context pending in openContexts.Where(c => c.Pending))
            {
                pending.Pending = false;
                Write(pending.Message, openContexts.IndexOf(pending));
            }
            Write(message, openContexts.Count);
        }

        private void Write(BaseMessage message, int depth)
        {
            messages.Add(message);
            Console.WriteLine(new string(' ', 2 * depth) + message);
        }

        public IContext CreateContext() { return CreateContext(null, false, null); }

        public IContext CreateContext(BaseMessage message) { return CreateContext(message, false, null); }

        public IContext CreateLazyContext(BaseMessage message) { return CreateContext(message, true, null); }

        public IContext CreateContext(BaseMessage message, bool lazy, Func<bool, IContext, bool> closing)
        {
            Context context = new Context(this, message, closing);
            if (message != null && !lazy)
            {
                Submit(message);
            }
            context.Pending = message != null && lazy;
            openContexts.Add(context);
            return context;
        }

        private class Context : IContext
        {
            private readonly MessageWrapper owner;
            private readonly Func<bool, IContext, bool> closing;
            private readonly int count;

            public Context(MessageWrapper owner, BaseMessage message, Func<bool, IContext, bool> closing)
            {
                this.owner = owner;
                this.closing = closing;
                Message = message;
                count = owner.messages.Count;
            }

            public BaseMessage Message { get; private set; }
            public bool Pending { get; set; }

            public void Dispose()
            {
                owner.openContexts.Remove(this);
                if (closing != null)
                {
                    closing(owner.messages.Count > count, this);
                }
            }
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Messages
{
    /// <summary>Framework message: sub-module 1800 of the host's platform objects.</summary>
    public abstract class FrameworkMessage : BaseMessage
    {
        protected FrameworkMessage(Severity severity, int code, params object[] parameters) : base(severity)
        {
            ModuleName = "PlatformObjects";
            MainModuleNumber = 6;
            SubModuleNumber = 1800;
            MessageCode = code;
            DialogFormat = DialogFormat.Modeless;
            foreach (object parameter in parameters)
            {
                AddParameter(parameter);
            }
        }
    }

    public class ErrorUnplugged : FrameworkMessage { public ErrorUnplugged(string platform) : base(Severity.Error, 1, platform) { } }
    public class InfoLoadingApplication : FrameworkMessage { public InfoLoadingApplication(string application, string platform) : base(Severity.Info, 2, application, platform) { } }
    public class InfoDownloadSucceeded : FrameworkMessage { public InfoDownloadSucceeded(string application) : base(Severity.Info, 3, application) { } }
    public class ErrorDownloadFailed : FrameworkMessage { public ErrorDownloadFailed(string application) : base(Severity.Error, 4, application) { } }
    public class InfoDownloadAlreadyLoaded : FrameworkMessage { public InfoDownloadAlreadyLoaded(string application, string platform) : base(Severity.Info, 5, application, platform) { } }
    public class InfoStopRtp : FrameworkMessage { public InfoStopRtp(string platform) : base(Severity.Info, 6, platform) { } }
    public class InfoStopRtpSucceeded : FrameworkMessage { public InfoStopRtpSucceeded(string platform) : base(Severity.Info, 7, platform) { } }
    public class ErrorStopRtp : FrameworkMessage { public ErrorStopRtp(string platform) : base(Severity.Error, 8, platform) { } }
    public class ClibError : FrameworkMessage { public ClibError(int dspErrorCode) : base(Severity.Error, 9, dspErrorCode) { } }
    public class ErrorTopologyCheck : FrameworkMessage { public ErrorTopologyCheck() : base(Severity.Error, 10) { } }
    public class ErrorTransactionRefused : FrameworkMessage { public ErrorTransactionRefused(string transaction) : base(Severity.Error, 11, transaction) { } }
}
