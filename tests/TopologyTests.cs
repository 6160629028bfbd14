/*
 * Runs the Gigalink topology check over three-member configurations built from text. It checks the
 * check's result, the numbers it records and the grid it publishes as GigalinkTopology platform
 * information. Menu commands on the MpSystem node are also tested: command 14 writes Topology.inf
 * and command 5 reaches the XGridProvider feature. The Topology.inf test changes process-wide
 * environment variables and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Host;
using Xunit;

namespace Tests
{
    /// <summary>Gigalink topology check, grid information, Topology.inf and the XGrid window.</summary>
    public class TopologyTests
    {
        /// <summary>
        /// Builds a configuration with the topology check switched on and serials 1 to 3 for A, B
        /// and C. Each argument is put in as its member's extra lines; an empty string leaves that
        /// member with no Links line.
        /// </summary>
        private static string Links(string a, string b, string c)
        {
            return "[MPSystem]\nName=MP1\nTopologyCheck=True\n[A]\nSerial=1\n" + a + "\n[B]\nSerial=2\n" + b + "\n[C]\nSerial=3\n" + c + "\n";
        }

        private static IDictionary<string, IEnumerable<string>> Grid(MpSystem system)
        {
            // The grid maps each processor name to one entry per port. An entry is "NC", a peer
            // name, or "name:port".
            return (IDictionary<string, IEnumerable<string>>)system.Mp.GetPlatformInformation(PlatformInformation.GigalinkTopology);
        }

        [Fact]
        public void CheckIsSkippedWhileDisabledAndPassesARingWithItsGridList()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // While the check is disabled it passes and publishes no grid.
                Assert.True(system.Configuration.CheckMpTopology());
                Assert.False(system.Mp.HasPlatformInformation(PlatformInformation.GigalinkTopology));

                system.Configuration.TopologyCheckEnabled = true;
                Assert.True(system.Configuration.CheckMpTopology());
                // MASTER port 0 goes to SLAVE at port 1, and port 3 goes to SLAVE_B at port 3;
                // ports 1 and 2 are unconnected.
                Assert.Equal(new[] { "SLAVE:1", "NC", "NC", "SLAVE_B:3" }, Grid(system)["MASTER"]);
                Assert.Equal(new[] { "NC", "MASTER:0", "SLAVE_B:2", "NC" }, Grid(system)["SLAVE"]);
                Assert.NotNull(((IHardwareProperties)system.Mp.FindNodes(n => n.HardwareType == "MpSystem").Single()).GetProperty("GigalinkTopology"));
                // A passing ring records no numbers.
                Assert.Empty(system.Numbers);
            }
        }

        [Fact]
        public void ALinkWithoutItsReverseIsTracedAndShownWithoutPort()
        {
            // A's port 0 points to member 2 (B), but none of B's ports point back to 1. A's port 3
            // points to 3 (C), and C's port 3 points back to 1.
            using (MpSystem system = new MpSystem(Links("Links=2,0,0,3", "Links=0,0,3,0", "Links=0,0,2,1")))
            {
                Assert.True(system.Configuration.CheckMpTopology());
                // So B is shown as "SLAVE" with no port, while C gets its port 3.
                Assert.Equal(new[] { "SLAVE", "NC", "NC", "SLAVE_B:3" }, Grid(system)["MASTER"]);
            }
        }

        [Fact]
        public void CheckReportsNonMembersUnreachedMembersAndBoardsThatCannotTell()
        {
            // Each case holds the links for A, B and C, the single number expected, and the
            // expected result.
            string[][] cases =
            {
                new[] { "Links=2,0,0,3", "Links=0,1,3,0", "Links=0,9,2,1", "1820.3", "False" },
                new[] { "Links=2,0,0,0", "Links=0,1,0,0", "Links=0,0,0,0", "1820.4", "False" },
                new[] { "Links=2,0,0,3", "", "Links=0,0,2,1", "1820.1", "True" },
                new[] { "Links=2,0,0,3", "Links=0,1,3,0", "Links=0,0,2,1\nPlugged=False", "1820.2", "False" },
            };
            foreach (string[] c in cases)
            {
                using (MpSystem system = new MpSystem(Links(c[0], c[1], c[2])))
                {
                    Assert.Equal(bool.Parse(c[4]), system.Configuration.CheckMpTopology());
                    Assert.Equal(new[] { c[3] }, system.Numbers);
                }
            }
        }

        [Fact]
        public void MenuCheckWritesTopologyInfIntoTheConfigurationFolder()
        {
            // Both variables are saved here and written back in the finally block, so the changes
            // do not leak into other tests.
            string config = Environment.GetEnvironmentVariable("TORNETEC_CONFIG");
            string allUsers = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                try
                {
                    IHardwareNode mpNode = system.Mp.FindNodes(n => n.HardwareType == "MpSystem").Single();
                    Environment.SetEnvironmentVariable("TORNETEC_CONFIG", system.Folder);
                    system.Mp.InvokeMenuCommand(mpNode, 14);
                    // A successful write records these two numbers.
                    Assert.Equal(new[] { "1820.13", "1820.14" }, system.Numbers);
                    // The port lines use member names with the peer's port (B:1, C:3), the same
                    // links the grid shows under processor names.
                    Assert.Equal(new[] { "[MPSystems]", "System=MP1", "", "[MP1]", "Type=MULTIPROCESSOR", "CheckComPorts=Disabled",
                        "SystemMember=A", "SystemMember=B", "SystemMember=C", "", "[A]", "ProcessorName=MASTER",
                        "Port0=B:1", "Port1=NC", "Port2=NC", "Port3=C:3" },
                        File.ReadAllLines(Path.Combine(system.Folder, "Topology.inf")).Take(16));

                    // If TORNETEC_CONFIG names a folder that does not exist, 1820.16 is recorded.
                    Environment.SetEnvironmentVariable("TORNETEC_CONFIG", Path.Combine(system.Folder, "missing"));
                    system.Mp.InvokeMenuCommand(mpNode, 14);
                    Assert.Equal("1820.16", system.Numbers.Last());

                    // With both variables cleared, no target folder can be found and 1820.15 is
                    // recorded.
                    Environment.SetEnvironmentVariable("TORNETEC_CONFIG", null);
                    Environment.SetEnvironmentVariable("ALLUSERSPROFILE", null);
                    system.Mp.InvokeMenuCommand(mpNode, 14);
                    Assert.Equal("1820.15", system.Numbers.Last());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TORNETEC_CONFIG", config);
                    Environment.SetEnvironmentVariable("ALLUSERSPROFILE", allUsers);
                }
            }
        }

        [Fact]
        public void MenuXGridBringsTheGridWindowToTheFront()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                system.Mp.InvokeMenuCommand(system.Mp.FindNodes(n => n.HardwareType == "MpSystem").Single(), 5);
                // One command 5 call reaches the provider exactly once.
                Assert.Equal(1, ((XGridProvider)system.Host.GetFeature("XGridProvider")).Calls);
            }
        }
    }
}
