using torneTec.Common.MessageHandler;

namespace torneTec.PlatformManagement.Platforms.MPMessages.Messages
{
    // These message classes are in a single source code file, for easier hanling and to keep the file count
    // low within the project.

    /// <summary>
    /// Type of a check topology skipped precondition message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.1<br />
    /// Message code: 1 (Warning)
    /// </remarks>
    public class TopologyCheckSkippedPrecondition : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyCheckSkippedPrecondition"/> class.
        /// </summary>
        public TopologyCheckSkippedPrecondition() : base(Severity.Warning)
        {
            ModuleName = "MultiprocessorPlatform";
            // Every topology message uses main module 6 and sub-module 1820; only the code tells
            // them apart, so codes must stay unique in this file.
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 1;
            // Modeless, so the warning does not block the user.
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a check topology failed precondition message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.2<br />
    /// Message code: 2 (Error)
    /// </remarks>
    public class TopologyCheckFailedPrecondition : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyCheckFailedPrecondition"/> class.
        /// </summary>
        public TopologyCheckFailedPrecondition() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 2 gives message 1820.2.
            MessageCode = 2;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a check topology failed non members message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.3<br />
    /// Message code: 3 (Error)
    /// </remarks>
    public class TopologyCheckFailedNonMembers : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyCheckFailedNonMembers"/> class.
        /// </summary>
        public TopologyCheckFailedNonMembers() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 3 gives 1820.3, the error for links that lead outside the member set.
            MessageCode = 3;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a check topology failed message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.4<br />
    /// Message code: 4 (Error)
    /// </remarks>
    public class TopologyCheckFailedNotConnected : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyCheckFailedNotConnected"/> class.
        /// </summary>
        public TopologyCheckFailedNotConnected() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 4 gives 1820.4, the error when a member is not reached by the links.
            MessageCode = 4;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a wrong system type message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.5<br />
    /// Message code: 5 (Error)
    /// </remarks>
    public class ErrorWrongSystemType : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorWrongSystemType"/> class.
        /// </summary>
        public ErrorWrongSystemType() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 5 gives 1820.5.
            MessageCode = 5;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of an at least one an RTP process enabled required message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.6<br />
    /// Message code: 6 (Error)
    /// </remarks>
    public class ErrorNoRtpEnabled : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorNoRtpEnabled"/> class.
        /// </summary>
        public ErrorNoRtpEnabled() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 6 gives 1820.6.
            MessageCode = 6;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a wrong platform type message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.7<br />
    /// Message code: 7 (Error)
    /// </remarks>
    public class ErrorWrongPlatformType : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorWrongPlatformType"/> class.
        /// </summary>
        /// <param name="platformType1">The platform type 1.</param>
        /// <param name="platformType2">The platform type 2.</param>
        public ErrorWrongPlatformType(string platformType1, string platformType2) : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 7;
            DialogFormat = DialogFormat.Modeless;
            // Parameters are added in order, so the first platform type fills the first
            // placeholder in the message text.
            AddParameter(platformType1);
            AddParameter(platformType2);
        }
    }

    /// <summary>
    /// Type of a wrong processor name message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.8<br />
    /// Message code: 8 (Error)
    /// </remarks>
    public class ErrorNoProcessorName : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorNoProcessorName"/> class.
        /// </summary>
        /// <param name="processorName1">processor name 1.</param>
        /// <param name="processorName2">processor name 2.</param>
        public ErrorNoProcessorName(string processorName1, string processorName2) : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 8;
            DialogFormat = DialogFormat.Modeless;
            // As above, the argument order fixes which processor name fills which placeholder.
            AddParameter(processorName1);
            AddParameter(processorName2);
        }
    }

    /// <summary>
    /// Type of a unsuffuicent members message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.9<br />
    /// Message code: 9 (Error)
    /// </remarks>
    public class ErrorUnsufficientMembers : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorUnsufficientMembers"/> class.
        /// </summary>
        public ErrorUnsufficientMembers() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 9 gives 1820.9.
            MessageCode = 9;
            DialogFormat = DialogFormat.Modeless;
        }
    }

    /// <summary>
    /// Type of a member unplugged warning message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.10<br />
    /// Message code: 10 (Warning)
    /// </remarks>
    public class WarningMemberUnplugged : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WarningMemberUnplugged"/> class.
        /// </summary>
        public WarningMemberUnplugged() : base(Severity.Warning)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 10;
            // From code 10 on, the messages show a details button instead of the plain modeless
            // dialog.
            DialogFormat = DialogFormat.DetailsButton;
        }
    }

    /// <summary>
    /// Type of a member information message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.11<br />
    /// Message code: 11 (Information)
    /// </remarks>
    public class MemberMessages : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemberMessages"/> class.
        /// </summary>
        public MemberMessages() : base(Severity.Info)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 11 gives 1820.11, an information message.
            MessageCode = 11;
            DialogFormat = DialogFormat.DetailsButton;
        }
    }

    /// <summary>
    /// Type of a topology failed message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.12<br />
    /// Message code: 12 (Error).
    /// </remarks>
    public class TopologyCheckFailed : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyCheckFailed"/> class.
        /// </summary>
        public TopologyCheckFailed() : base(Severity.Error)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 12 gives 1820.12, the overall topology failure.
            MessageCode = 12;
            DialogFormat = DialogFormat.DetailsButton;
        }
    }

    /// <summary>
    /// Type of a topology suuceeded message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.13<br />
    /// Message code: 13 (Information)
    /// </remarks>
    public class TopologySucceeded : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologySucceeded"/> class.
        /// </summary>
        public TopologySucceeded() : base(Severity.Info)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 13 gives 1820.13, the success counterpart of code 12.
            MessageCode = 13;
            DialogFormat = DialogFormat.DetailsButton;
        }
    }

    /// <summary>
    /// Type of a topology topology inf written message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.14<br />
    /// Message code: 14 (Information)
    /// </remarks>
    public class TopologyInfLocation : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyInfLocation"/> class.
        /// </summary>
        public TopologyInfLocation(string param1) : base(Severity.Info)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 14;
            // Shows a details link as well as the button; the single parameter fills the message's
            // one placeholder.
            DialogFormat = DialogFormat.DetailsLinkAndButton;
            AddParameter(param1);
        }
    }

    /// <summary>
    /// Type of a topology topology inf skipped message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.15<br />
    /// Message code: 15 (Information)
    /// </remarks>
    public class TopologyInfSkipped : BaseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TopologyInfSkipped"/> class.
        /// </summary>
        public TopologyInfSkipped() : base(Severity.Info)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            // Code 15 gives 1820.15.
            MessageCode = 15;
            DialogFormat = DialogFormat.DetailsButton;
        }
    }

    /// <summary>
    /// Type of a exception while writing topology inf message.
    /// </summary>
    /// <seealso cref="torneTec.Common.MessageHandler.BaseMessage" />
    /// <remarks>
    /// Message number: 1820.16<br />
    /// Message code: 16 (Warning)
    /// </remarks>
    public class ExceptionWhileWritingTopologyInf : BaseMessage
    {
        #region Constructor + Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionWhileWritingTopologyInf"/> class.
        /// </summary>
        public ExceptionWhileWritingTopologyInf() : base(Severity.Warning)
        {
            ModuleName = "MultiprocessorPlatform";
            MainModuleNumber = 6;
            SubModuleNumber = 1820;
            MessageCode = 16;
            // Code 16 gives 1820.16; a warning with a link and a details button.
            DialogFormat = DialogFormat.DetailsLinkAndButton;
        }
        #endregion
    }
}
