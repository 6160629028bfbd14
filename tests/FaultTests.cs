/*
 * Guards against regressions in MPPlatform, each one driven through a fresh MpSystem. The tests
 * cover removing, replacing and clearing members, StopRtp refused by a held transaction, a failed
 * member load followed by later ones, and verification switched back on after a stop or after host
 * load transactions.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformObjects;
using Xunit;

namespace Tests
{
    /// <summary>Faults once found in the platform, each through MPPlatform as the example joins it.</summary>
    public class FaultTests
    {
        [Fact]
        public void RemovedMemberLeavesTheTree()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // Removing a member also drops its ProcessorBoard node from the platform tree.
                system.Configuration.Platforms.Remove("B");
                Assert.Equal(new[] { "A", "C" }, system.Mp.FindNodes(n => n.HardwareType == "ProcessorBoard").Select(n => n.Name));
            }
        }

        [Fact]
        public void VerificationResumesAfterAStop()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                Assert.NotNull(((IRTApplicationSupportingPlatform)system.Mp).LoadRTApplication(system.Sdf("Multiprocessor", "MASTER", "SLAVE", "SLAVE_B"), LoadOption.Normal));
                Assert.True(system.Mp.StopRtp());
                // Unplugging B after a stop must mark the system unplugged, which only happens if
                // verification runs again after the stop.
                system.Board("B").Present = false;
                system.Mp.Verify(MpSystem.Clib);
                Assert.False((bool)system.Mp.GetPlatformInformation(PlatformInformation.PlugState));
            }
        }

        [Fact]
        public void StopWithARefusedTransactionReturnsFalse()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                ((IRTApplicationSupportingPlatform)system.Mp).LoadRTApplication(system.Sdf("Multiprocessor", "MASTER", "SLAVE", "SLAVE_B"), LoadOption.Normal);
                // A reset transaction is held on B, so the stop transaction is refused. StopRtp
                // returns false and B keeps running.
                Assert.True(system.Host.RequestTransaction(TransactionType.TtReset, new[] { "B" }));
                Assert.False(system.Mp.StopRtp());
                Assert.Equal(ProcessorState.PsRunningActive, system.Board("B").GetPlatformInformation(PlatformInformation.RunningState));
            }
        }

        [Fact]
        public void ReplacedMemberIsAnMpMember()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // Board D is built outside the system from a one-section INI with Serial 4 and a
                // null first argument, then created on the same host.
                Section section = new Section("D");
                section.AddProperty(new KeyValuePair<string, string>("Serial", "4"));
                PhsBasePlatformNG d = new PhsBasePlatformNG(null, section);
                d.Create(system.Host, null);
                Assert.True(system.Configuration.Platforms.Replace("B", d));
                Assert.True(d.IsMpMember);
            }
        }

        [Fact]
        public void AFailedMemberLoadIsNotHiddenByALaterOne()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // The MASTER part names missing.ppc, and Sdf writes no file for a part with an
                // explicit target. Its failure (1800.4) must stay logged, and no success message
                // (1800.3) may replace it after the other members load.
                string sdf = system.Sdf("Multiprocessor", "MASTER:missing.ppc", "SLAVE", "SLAVE_B");
                Assert.Null(((IRTApplicationSupportingPlatform)system.Mp).LoadRTApplication(sdf, LoadOption.Normal));
                Assert.Contains("1800.4", system.Numbers);
                Assert.DoesNotContain("1800.3", system.Numbers);
            }
        }

        /// <summary>RemoveAll detaches the members as Remove does.</summary>
        [Fact]
        public void RemoveAllDetachesTheMembers()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                PhsBasePlatformNG b = system.Board("B");
                Assert.True(system.Configuration.Platforms.RemoveAll());
                // Clearing the group must detach B the same way Remove does: it is no longer a
                // member and its processor name is empty.
                Assert.False(b.IsMpMember);
                Assert.Equal(string.Empty, b.ProcessorName);
            }
        }

        /// <summary>Verification resumes after a plain load and after loads of other platforms.</summary>
        [Fact]
        public void VerificationResumesAfterEveryLoad()
        {
            // Two cases: a TtLoad on MP1 itself, and a TtLoadCode on a platform "X" that is not
            // part of the system. Each is started and finished, and verification must be on again
            // afterwards.
            foreach (KeyValuePair<TransactionType, string> load in new[] {
                new KeyValuePair<TransactionType, string>(TransactionType.TtLoad, "MP1"),
                new KeyValuePair<TransactionType, string>(TransactionType.TtLoadCode, "X") })
            {
                using (MpSystem system = new MpSystem(MpSystem.Boards()))
                {
                    system.Host.StartTransaction(load.Key, new[] { load.Value }, null);
                    system.Host.FinishTransaction(load.Key, new[] { load.Value }, null);
                    Assert.True(system.Mp.VerificationHelper.VerificationEnabled);
                }
            }
        }
    }
}
