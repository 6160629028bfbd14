/*
 * Drives the download features of MPPlatform through MpSystem and checks what the host and the
 * boards report. Each test builds a fresh three-board system and writes an SDF, either with Sdf or
 * by hand. It then loads, stops or clears flash through IRTApplicationSupportingPlatform, StopRtp
 * or the menu commands, and checks the transaction events, the message numbers, the board states
 * and the verification flag. Parallel runs are switched off for the assembly because tests change
 * process-wide state, such as DownloadSteerer.UserAnswers, the open forms and AppDomain data, that
 * a concurrent test would see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.PlatformObjects.DownloadManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Load, load and start, reload, stop, clear flash and their transactions.</summary>
    public class DownloadTests
    {
        /// <summary>
        /// Sdf turns these names into targets master.ppc, slave.ppc and slave_b.ppc. The boards
        /// file names A, B and C as MASTER, SLAVE and SLAVE_B, so each part lands on the board with
        /// the same index.
        /// </summary>
        private static readonly string[] Parts = { "MASTER", "SLAVE", "SLAVE_B" };

        /// <summary>
        /// Load returns null when the platform refuses the load, and the refusal tests assert on
        /// that null.
        /// </summary>
        private static IRealTimeApplication Load(MpSystem system, string sdf, LoadOption options = LoadOption.Normal)
        {
            return ((IRTApplicationSupportingPlatform)system.Mp).LoadRTApplication(sdf, options);
        }

        /// <summary>
        /// Only transactions that start after this call are recorded, so callers subscribe after
        /// any setup they want to leave out. Each entry reads as "transaction state", for example
        /// "TtLoadCode TsStarted".
        /// </summary>
        private static List<string> Transactions(MpSystem system)
        {
            List<string> events = new List<string>();
            system.Host.TransactionStateChanged += (s, e) => events.Add(e.Transaction + " " + e.NewValue);
            return events;
        }

        private static IHardwareNode MpNode(MpSystem system)
        {
            // Single throws unless exactly one node has the MpSystem type, so the helper also
            // checks the shape of the tree.
            return system.Mp.FindNodes(n => n.HardwareType == "MpSystem").Single();
        }

        /// <summary>Fills the host's open-file dialog with the path and accepts it once it shows.</summary>
        private static void AnswerFileDialog(string path)
        {
            // This is a Windows Forms timer, so it ticks on the UI message loop. That lets it run
            // while the modal dialog opened by InvokeMenuCommand blocks the test, which means it
            // has to be started before the menu command.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The timer is disposed on the first tick that finds an open form, so the
                    // dialog is answered only once.
                    timer.Dispose();
                    List<Control> controls = new List<Control>();
                    Action<Control> collect = null;
                    // This walks the form depth first and collects every nested control, so the
                    // ComboBox index below counts boxes in that order.
                    collect = c => { controls.Add(c); foreach (Control child in c.Controls) collect(child); };
                    collect(form);
                    // Only controls of exactly the ComboBox type count, and the path goes into the
                    // second one.
                    controls.Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;
                    // Button texts can carry '&' mnemonic markers, so they are stripped before the
                    // text is compared with "Open".
                    controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                }
            };
            timer.Start();
        }

        [Fact]
        public void LoadRunsTheTransactionAndLoadsEachPartOnItsMember()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                List<string> events = Transactions(system);
                List<int> progress = new List<int>();
                bool verifiedDuringLoad = true;
                // The &= keeps the flag false once any progress report sees verification switched
                // off, so the assertion below proves it was off at least once during the load.
                system.Mp.DownloadProgress += (s, e) => { progress.Add(e.Progress); verifiedDuringLoad &= system.Mp.VerificationHelper.VerificationEnabled; };
                int updatedNodes = 0;
                system.Mp.OnUpdateNode += (s, e) => updatedNodes++;

                IRealTimeApplication app = Load(system, system.Sdf("Multiprocessor", Parts));

                Assert.Equal("app", app.Name);
                // Each board carries the part with its index: A gets master, B gets slave and C
                // gets slave_b.
                Assert.Equal(new[] { "master", "slave", "slave_b" }, new[] { "A", "B", "C" }.Select(n => system.Board(n).RTApplications[0].Name));
                Assert.Equal(ProcessorState.PsRunningActive, system.Board("C").GetPlatformInformation(PlatformInformation.RunningState));
                // With every part enabled, no CPU array is set. Compare the test with a disabled
                // part, where B gets one.
                Assert.Null(system.Board("A").OptionalCpuArray);
                Assert.Equal(new[] { "TtLoadCode TsStarted", "TtLoadCode TsCommitted" }, events);
                // The test expects nine reports, with 60, 80 and 100 each coming twice.
                Assert.Equal(new[] { 0, 20, 40, 60, 60, 80, 80, 100, 100 }, progress);
                Assert.False(verifiedDuringLoad);
                // Verification is back on once the load has finished.
                Assert.True(system.Mp.VerificationHelper.VerificationEnabled);
                Assert.Equal(3, updatedNodes);
                Assert.Equal(new[] { "1800.2", "1800.3" }, system.Numbers);
            }
        }

        [Fact]
        public void LoadIsRefusedAndTheTransactionCanceledForUnusableSystemsAndFiles()
        {
            // A key that starts with "1800" is the only message number that case must log; the
            // other keys are labels for cases that must log nothing. The first case unplugs C and
            // verifies, so the system is not plugged. The others give a deleted file, an empty
            // .txt file, a second part named MASTER on C, and a system with no members left.
            Dictionary<string, Func<MpSystem, string>> cases = new Dictionary<string, Func<MpSystem, string>>
            {
                { "1800.1", s => { s.Board("C").Present = false; s.Mp.Verify(MpSystem.Clib); return s.Sdf("Multiprocessor", Parts); } },
                { "missing", s => { string sdf = s.Sdf("Multiprocessor", Parts); File.Delete(sdf); return sdf; } },
                { "not sdf", s => { string txt = Path.ChangeExtension(s.Sdf("Multiprocessor", Parts), ".txt"); File.WriteAllText(txt, ""); return txt; } },
                { "duplicate", s => { s.Board("C").ProcessorName = "MASTER"; return s.Sdf("Multiprocessor", Parts); } },
                { "no member", s => { foreach (string n in new[] { "A", "B", "C" }) { s.Configuration.Platforms.Remove(n); } return s.Sdf("Multiprocessor", Parts); } },
            };
            foreach (KeyValuePair<string, Func<MpSystem, string>> c in cases)
            {
                using (MpSystem system = new MpSystem(MpSystem.Boards()))
                {
                    // The case runs before Transactions subscribes, so the only event recorded is
                    // the cancel of the refused load.
                    string sdf = c.Value(system);
                    List<string> events = Transactions(system);
                    Assert.Null(Load(system, sdf));
                    Assert.Equal(new[] { "TtLoadCode TsCanceled" }, events);
                    Assert.True(system.Mp.VerificationHelper.VerificationEnabled);
                    // A new load transaction on MP1 is granted, which shows that the canceled one
                    // no longer holds the platform.
                    Assert.True(system.Host.RequestTransaction(TransactionType.TtLoadCode, new[] { "MP1" }));
                    Assert.Equal(c.Key.StartsWith("1800") ? new[] { c.Key } : new string[0], system.Numbers);
                }
            }
        }

        [Fact]
        public void ApplicationsThatDoNotFitTheSystemAreReported()
        {
            // Each case is an SDF text and the message numbers expected between 1800.2 and 1800.4.
            // The texts are a single-processor type, a disabled part, a MultiCoreBoard part, and
            // two parts named X and Y that match no processor; that last case gives 1820.8 twice
            // and then 1820.9. No m.ppc file is written in any case.
            string[][] cases =
            {
                new[] { "[System]\nType=SingleProcessor\n[P]\nName=MASTER\nPlatformType=PpcBoard\nTargetPath=m.ppc", "1820.5" },
                new[] { "[System]\nType=Multiprocessor\n[P]\nName=MASTER\nPlatformType=PpcBoard\nEnabled=False\nTargetPath=m.ppc", "1820.6" },
                new[] { "[System]\nType=Multiprocessor\n[P]\nName=MASTER\nPlatformType=MultiCoreBoard\nTargetPath=m.ppc", "1820.7" },
                new[] { "[System]\nType=Multiprocessor\n[P]\nName=X\nPlatformType=PpcBoard\nTargetPath=m.ppc\n[Q]\nName=Y\nPlatformType=PpcBoard\nTargetPath=m.ppc", "1820.8 1820.8 1820.9" },
            };
            foreach (string[] c in cases)
            {
                using (MpSystem system = new MpSystem(MpSystem.Boards()))
                {
                    string sdf = Path.Combine(system.Folder, "app.sdf");
                    File.WriteAllText(sdf, c[0]);
                    Assert.Null(Load(system, sdf));
                    Assert.Equal(("1800.2 " + c[1] + " 1800.4").Split(' '), system.Numbers);
                }
            }
        }

        [Fact]
        public void ALoadedApplicationIsReloadedOnlyWhenTheUserAgrees()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                string sdf = system.Sdf("Multiprocessor", Parts);
                List<string> queries = new List<string>();
                // UserAnswers is a static hook, so it is reset in the finally block. Every query
                // is answered null except the terminated-application query, which gets Terminate
                // boxed as an int.
                DownloadSteerer.UserAnswers = q => { queries.Add(q); return q == "ApplicationAlreadyLoadedTerminated" ? (object)(int)RTApplicationQueryResult.Terminate : null; };
                try
                {
                    Load(system, sdf);
                    Assert.Equal(new[] { "ApplicationTargetFlash" }, queries);
                    Assert.NotNull(Load(system, sdf));
                    // A load while the application runs asks three queries. Even with null answers
                    // the load still goes ahead, as the NotNull check shows.
                    Assert.Equal(new[] { "ApplicationAlreadyLoaded", "StopRunningMPApplication", "ApplicationTargetFlash" }, queries.Skip(1));

                    system.Mp.StopRtp();
                    queries.Clear();
                    // After StopRtp only the terminated query is asked, the Terminate answer is
                    // logged as 1800.5, and A's member application is marked terminated.
                    Assert.NotNull(Load(system, sdf));
                    Assert.Equal(new[] { "ApplicationAlreadyLoadedTerminated" }, queries);
                    Assert.Equal("1800.5", system.Numbers.Last());
                    Assert.True(system.Board("A").IsMemberApplicationTerminated());
                }
                finally
                {
                    DownloadSteerer.UserAnswers = null;
                }
            }
        }

        [Fact]
        public void FlashingAndMultiCoreMembersResetTheBoardsAndDisabledPartsGetACpuArray()
        {
            // Each board gets a CpuValue of 1, 2 and 4.
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraA: "CpuValue=1", extraB: "CpuValue=2", extraC: "CpuValue=4")))
            {
                string sdf = system.Sdf("Multiprocessor", Parts);
                // The appended line lands at the end of the last section, so only P3 (SLAVE_B, on
                // board C) is disabled.
                File.AppendAllText(sdf, "Enabled=False\n");
                Load(system, sdf, LoadOption.WriteToFlash);
                Assert.Equal("checked", system.Board("A").HardwareCheckState);
                Assert.Equal(Path.Combine(system.Folder, "master.ppc"), system.Board("A").RTApplication);
                // The test expects A's and B's values, with 0 in the slot of the disabled part
                // instead of C's 4.
                Assert.Equal(new[] { 1, 2, 0 }, system.Board("B").OptionalCpuArray);
                Assert.Empty(system.Board("C").RTApplications);
            }
            // A and B become multi-core members. The test expects a plain load to reset board C
            // and leave it without a flash application.
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraA: "Core=0", extraB: "Core=1")))
            {
                Load(system, system.Sdf("Multiprocessor", Parts));
                Assert.Equal("checked", system.Board("C").HardwareCheckState);
                Assert.Null(system.Board("C").RTApplication);
            }
        }

        [Fact]
        public void MenuLoadsAskForTheFileAndReloadLoadsTheLastApplication()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                string sdf = system.Sdf("Multiprocessor", Parts);
                // Menu command 4 (reload) stays disabled until something has been loaded. Command
                // 2 opens the file dialog, which AnswerFileDialog must already be waiting to
                // answer.
                Assert.False(system.Mp.GetMenuItemEnabled(MpNode(system), 4));
                AnswerFileDialog(sdf);
                system.Mp.InvokeMenuCommand(MpNode(system), 2);
                Assert.Equal("master", system.Board("A").RTApplications[0].Name);
                Assert.True(system.Mp.GetMenuItemEnabled(MpNode(system), 4));

                // A deleted target makes the reload fail with 1800.4, the same number a missing
                // target gives on the first load.
                File.Delete(Path.Combine(system.Folder, "slave.ppc"));
                system.Mp.InvokeMenuCommand(MpNode(system), 4);
                Assert.Equal("1800.4", system.Numbers.Last());
            }
        }

        [Fact]
        public void StopStopsTheRunningMembersInItsTransaction()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // With nothing loaded there is nothing to stop, so StopRtp returns false.
                Assert.False(system.Mp.StopRtp());
                Load(system, system.Sdf("Multiprocessor", Parts));
                Assert.True(system.Mp.GetMenuItemEnabled(MpNode(system), 3));
                // Subscribing after the load keeps the load's own transaction events out of the
                // list.
                List<string> events = Transactions(system);

                system.Mp.InvokeMenuCommand(MpNode(system), 3);

                Assert.Equal(new[] { "TtStopRtp TsStarted", "TtStopRtp TsCommitted" }, events);
                Assert.Equal(ProcessorState.PsStopped, system.Board("B").GetPlatformInformation(PlatformInformation.RunningState));
                // Skip(2) drops 1800.2 and 1800.3, which the load logged.
                Assert.Equal(new[] { "1800.6", "1800.7" }, system.Numbers.Skip(2));
                // After a stop, both stop (3) and reload (4) are disabled.
                Assert.False(system.Mp.GetMenuItemEnabled(MpNode(system), 3));
                Assert.False(system.Mp.GetMenuItemEnabled(MpNode(system), 4));
            }
        }

        [Fact]
        public void StopOfMultiCoreMembersResetsTheBoards()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraA: "Core=0", extraB: "Core=1")))
            {
                Load(system, system.Sdf("Multiprocessor", Parts));
                Assert.True(system.Mp.StopRtp());
                Assert.Equal("checked", system.Board("C").HardwareCheckState);
                Assert.True(system.Board("B").IsMemberApplicationTerminated());
                Assert.False(system.Mp.GetMenuItemEnabled(MpNode(system), 3));
            }
        }

        [Fact]
        public void StopOfAnUnreachableMemberFails()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                Load(system, system.Sdf("Multiprocessor", Parts));
                // B drops out after the load. The stop fails with 1800.8, yet the test expects C
                // to be stopped anyway.
                system.Board("B").Present = false;
                Assert.False(system.Mp.StopRtp());
                Assert.Equal("1800.8", system.Numbers.Last());
                Assert.Equal(ProcessorState.PsStopped, system.Board("C").GetPlatformInformation(PlatformInformation.RunningState));
            }
        }

        [Fact]
        public void ClearFlashClearsEveryMember()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                Load(system, system.Sdf("Multiprocessor", Parts), LoadOption.WriteToFlash);
                Assert.NotNull(system.Board("C").RTApplication);
                // Menu command 6 clears flash on every member. Afterwards the flash option reads
                // ApplicationAndData.
                system.Mp.InvokeMenuCommand(MpNode(system), 6);
                Assert.All(new[] { "A", "B", "C" }, n => Assert.Null(system.Board(n).RTApplication));
                Assert.Equal(FlashOption.ApplicationAndData, ((IFlashSupportingPlatform)system.Mp).Options);
            }
        }
    }
}
