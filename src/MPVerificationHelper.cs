using System.Windows.Forms;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.PlatformManagement.Platforms.MPMessages.Messages;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;

namespace torneTec.PlatformManagement.Platforms {

  internal class MPVerificationHelper : PlatformVerificationHelper {
    #region Constructors.

    /// <summary>
    /// Constructor taking a reference to IHostInterfaceTestStand and an
    /// auto-synchronization flag
    /// </summary>
    /// <param name="owner">owner platform</param>
    /// <param name="autoSynchronize">automatic synchronization is switched on if true and switched off
    /// if false.</param>
    public MPVerificationHelper(IPlatformObject owner, IMessageWrapper messageWrapper,
                                                      bool autoSynchronize,
                                                      IObjectFactory typeFactory, double timespan)
      : base(owner) {
      // The autoSynchronize and timespan arguments are not used.
      this.messageWrapper = messageWrapper;

      // The factory serves as the feature manager only when it implements IFeatureManager;
      // otherwise error provider lookup is skipped.
      this.featureManager = typeFactory as IFeatureManager;
    }

    /// <summary>
    /// Constructor taking a reference to IHostInterfaceTestStand and a flag
    /// indicating whether to enable/disable automatic synchronization.
    /// </summary>
    /// <param name="owner">owner platform</param>
    /// <param name="messageWrapper">Internal message handler</param>
    /// <param name="autoSynchronize">Indicates whether to enable/disable automatic
    /// synchronization</param>
    public MPVerificationHelper(IPlatformObject owner, IMessageWrapper messageWrapper,
                               IObjectFactory typeFactory, bool autoSynchronize)
      : base(owner) {
      this.messageWrapper = messageWrapper;

      this.featureManager = typeFactory as IFeatureManager;
    }
    #endregion Constructors.

    /// <summary>
    /// Checks for any error in the platform and messages if any.
    /// </summary>
    /// <param name="clibAccess">ClibAccess component for automatic MicroAutoBox PPC board detection.</param>
    public void CheckError(IClibAccessManagement clibAccess) {
      if (this.VerificationEnabled) {
        // The provider is looked up once and cached; a failed lookup is tried again on the next
        // call.
        if (this.checkErrorProvider == null && this.featureManager != null) {
          this.checkErrorProvider = this.featureManager.GetFeature(PlatformManagementConstants.VerifyAndCheckErrorProvider)
            as IVerifyCheckErrorProvider;
        }

        // The owner must be an IMPConfiguration whose Platforms are all PhsBasePlatformNG,
        // otherwise the cast or loop throws.
        IMPConfiguration mpConfig = OwnerPlatform as IMPConfiguration;
        foreach (PhsBasePlatformNG phsMaster in mpConfig.Platforms) {
          phsMaster.CheckError(clibAccess, true);
        }
      }
    }

    /// <summary>
    /// Verify multiprocessor system. Message dialogs are disabled if false is passed as an arguent.
    /// </summary>
    ///<param name="clibAccess">A reference to ClibAccessManagement needed for MicroAutoBox auto
    ///detection.</param> 
    public void Verify(IClibAccessManagement clibAccess) {
      if (this.VerificationEnabled) {
        // The parameterless check runs first; the board-level pass follows under its own message
        // context.
        this.Verify();

        // This context's callback always returns false, while the parameterless Verify uses a lazy
        // context.
        using (IContext lContext = this.messageWrapper.CreateContext(new WarningMemberUnplugged(), true, (show, context) => false)) {
          IMPConfiguration mpConfig = OwnerPlatform as IMPConfiguration;
          // Masters without a PhsPlatformVerificationHelper are skipped rather than failing the
          // pass.
          foreach (BasePlatformNG phsMaster in mpConfig.Platforms) {
            PhsPlatformVerificationHelper phsVerificationHelper = phsMaster.VerificationHelper as PhsPlatformVerificationHelper;
            if (phsVerificationHelper != null) {
              phsVerificationHelper.Verify(clibAccess);
            }
          }
        }

      }
    }

    /// <summary>
    /// This method verifies the hardware control connection to a torneTec system, which must be "powered on".
    /// Message dialogs are enabled for display.
    /// </summary>
    public override void Verify() {
      if (this.VerificationEnabled) {
        base.Verify();

        using (IContext lContext = this.messageWrapper.CreateLazyContext(new WarningMemberUnplugged())) {
          IMPConfiguration mpConfig = OwnerPlatform as IMPConfiguration;
          foreach (BasePlatformNG phsMaster in mpConfig.Platforms) {
            PhsPlatformVerificationHelper phsVerificationHelper = phsMaster.VerificationHelper as PhsPlatformVerificationHelper;
            if (phsVerificationHelper != null) {
              phsVerificationHelper.Verify();
            }
          }
        }
      }
    }

    /// <summary>
    /// <see cref="torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces.IVerificationHelper.DetectBoard()"/>
    /// </summary>
    public override DetectionInfo DetectBoard() {
      DetectionInfo retVal = base.DetectBoard();
      // Starts as detected so that the result is true only when every master is detected; with no
      // masters it stays true.
      retVal.Detected = true;
      IMPConfiguration mpConfig = OwnerPlatform as IMPConfiguration;
      foreach (BasePlatformNG phsMaster in mpConfig.Platforms) {
        // Every master is queried, even after one has already failed detection.
        DetectionInfo ret = phsMaster.VerificationHelper.DetectBoard();
        retVal.Detected = retVal.Detected && ret.Detected;
      }
      return retVal;
    }

    #region private Fields

    private IMessageWrapper messageWrapper;
    private IVerifyCheckErrorProvider checkErrorProvider;
    private IFeatureManager featureManager;
    #endregion private Fields

  }
}
