/*
 * Checks the non-download behavior of MPPlatform on fresh MpSystem instances. It covers the node
 * tree built at start, member lookup and removal through the platform group, processor names from
 * the boards file and from Register, plug state driven by Verify, CheckError access, platform
 * information taken from the first member, the automation facade, and Dispose. Some tests change
 * shared state, namely AppDomain data, and reset it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Foundation.PlatformNodes;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.Platforms.Automation;
using Xunit;

namespace Tests
{
    /// <summary>Start, members, register, verification, information, automation, dispose.</summary>
    public class PlatformTests
    {
        [Fact]
        public void StartShowsMemberRootsUnderMpSystemWithMultiCoreFirstInMergeIdOrder()
        {
            // This boards text has no MPSystem section. B and C are multi-core boards with cores 0
            // and 1, and A is a plain board.
            using (MpSystem system = new MpSystem("[A]\nSerial=1\n[B]\nSerial=9\nCore=0\n[C]\nSerial=4\nCore=1\n"))
            {
                IPlatformNode mpNode = system.Mp.PlatformRootNode.Children.Single();
                Assert.Equal("Interface", system.Mp.PlatformRootNode.Type);
                Assert.Equal("MpSystem", mpNode.Type);
                // The test expects the multi-core members first, with C ahead of B even though B
                // comes first in the file, and the plain board A last.
                Assert.Equal(new[] { "MultiCore MultiCore C", "MultiCore MultiCore B", "ProcessorBoard A" },
                    mpNode.Children.Select(n => n.Type + " " + n.Name));
                Assert.Equal("ProcessorBoard", mpNode.Children.First().Children.Single().Type);
                Assert.Equal("MPSystem [Multiprocessor]", system.Mp.DisplayName);
            }
        }

        [Fact]
        public void MembersAreFoundByNameAndPositionAndRemovedThroughTheGroup()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                IPlatformObjectGroup group = system.Configuration.Platforms;
                IPlatformCollection collection = (IPlatformCollection)group;
                PhsBasePlatformNG b = system.Board("B");
                // Item with an int is a zero-based position, so 1 is B. The long 7 lies past the
                // three members and gives null.
                Assert.Same(b, group.Item(1));
                Assert.Null(group.Item(7L));
                Assert.Same(b, group.Find(p => p.PoName == "B"));
                Assert.Equal(new[] { "A", "C" }, group.FindAll(p => p.PoName != "B").Select(p => p.PoName));
                // Contains takes a name or a position. With three members, positions 0 to 2 exist
                // and 3 does not.
                Assert.True(collection.Contains("C") && collection.Contains(2) && !collection.Contains(3) && group.ContainsKey("A"));
                Assert.Equal("SLAVE", system.Configuration.GetProcessorName(1));
                // GetProcessorName takes the same positions, but for one out of range it throws a
                // COMException instead of returning null.
                Assert.Throws<COMException>(() => system.Configuration.GetProcessorName(3));
                Assert.Equal(PlatformType.PpcBoard, system.Configuration.SystemType);
                Assert.Throws<NotSupportedException>(() => group.Add(PlatformType.PpcBoard));

                Assert.True(group.Remove("B"));
                // A second Remove of the same name returns false, because B is already gone.
                Assert.False(group.Remove("B"));
                Assert.False(b.IsMpMember);
                Assert.Equal(string.Empty, b.ProcessorName);
                Assert.False(group.ContainsKey("B"));
                Assert.True(system.Board("A").IsMpMember);
            }
        }

        [Fact]
        public void RegisterGivesProcessorNamesBySerialAndNullClearsThem()
        {
            // Names are given by serial: 1 is MASTER, 2 is SLAVE and 3 is SLAVE_B. The
            // ProcessorName key in B's section overrides its default with CORE2.
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraB: "ProcessorName=CORE2")))
            {
                Assert.Equal(new[] { "MASTER", "CORE2", "SLAVE_B" }, new[] { "A", "B", "C" }.Select(n => system.Board(n).ProcessorName));

                PlatformRegisterInfo info = new PlatformRegisterInfo(string.Empty);
                PlatformRegisterInfo child = new PlatformRegisterInfo("3");
                child.Configuration["ProcessorName"] = "THIRD";
                info.ChildList.Add(child);
                // Child "3" matches C's serial and renames it THIRD. Child "99" matches no board
                // and changes nothing.
                info.ChildList.Add(new PlatformRegisterInfo("99"));
                system.Mp.Register(info);
                Assert.Equal(new[] { "MASTER", "CORE2", "THIRD" }, new[] { "A", "B", "C" }.Select(n => system.Board(n).ProcessorName));

                // Register with null clears every processor name to an empty string.
                system.Mp.Register(null);
                Assert.All(new[] { "A", "B", "C" }, n => Assert.Equal(string.Empty, system.Board(n).ProcessorName));
            }
        }

        [Fact]
        public void VerifyPlugsTheSystemOnlyWhileEveryBoardIsDetected()
        {
            // C starts unplugged, so the system as a whole is unplugged.
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraC: "Plugged=False")))
            {
                int plugged = 0, unplugged = 0;
                system.Mp.PlatformPlugged += (s, e) => plugged++;
                system.Mp.PlatformUnplugged += (s, e) => unplugged++;
                Assert.False((bool)system.Mp.GetPlatformInformation(PlatformInformation.PlugState));

                system.Board("C").Present = true;
                system.Mp.Verify(MpSystem.Clib);
                Assert.True((bool)system.Mp.GetPlatformInformation(PlatformInformation.PlugState));
                Assert.True((bool)system.Board("C").GetPlatformInformation(PlatformInformation.PlugState));

                system.Board("A").Present = false;
                system.Mp.Verify(MpSystem.Clib);
                Assert.False((bool)system.Mp.GetPlatformInformation(PlatformInformation.PlugState));
                // The unplugged event fires only when A drops out; C's missing state at start
                // raises none.
                Assert.Equal(1, plugged);
                Assert.Equal(1, unplugged);
                // An absent board keeps its node in the tree.
                Assert.Equal(3, system.Mp.FindNodes(n => n.HardwareType == "ProcessorBoard").Count());
            }
        }

        [Fact]
        public void CheckErrorHandsTheDriverAccessToEveryMaster()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                system.Mp.CheckError(MpSystem.Clib);
                // Every member must get the very same ClibAccessManagement instance from the
                // dictionary.
                Assert.All(new[] { "A", "B", "C" }, n => Assert.Same(MpSystem.Clib["ClibAccessManagement"], system.Board(n).LastClibAccess));
            }
        }

        [Fact]
        public void InformationComesFromTheFirstMemberAndTheMpSystemNodeFromThePlatform()
        {
            // The information comes from A, the first member, so its sample time and connection
            // type are what the platform reports.
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraA: "SampleTime=0.002\nConnection=Bus")))
            {
                MpSystemInfo(system, PlatformInformation.DowloadTimeout, 6);
                MpSystemInfo(system, PlatformInformation.NominalSampleTimeInSec, 0.002);
                MpSystemInfo(system, PlatformInformation.RtApplicationSupport, "Multiprocessor");
                MpSystemInfo(system, PlatformInformation.BoardName, "PpcBoard");
                MpSystemInfo(system, PlatformInformation.ConnectionType, ConnectionType.Bus);
                Assert.False(system.Mp.HasPlatformInformation(PlatformInformation.GigalinkTopology));

                IHardwareProperties mpNode = (IHardwareProperties)system.Mp.FindNodes(n => n.HardwareType == "MpSystem").Single();
                Assert.Equal("MP1", mpNode.GetProperty("PlatformName").Value);
                Assert.Equal("MyMpPlatform", mpNode.GetProperty("PlatformType").Value);
                Assert.Null(mpNode.GetProperty("GigalinkTopology"));

                foreach (string name in new[] { "A", "B", "C" })
                {
                    system.Configuration.Platforms.Remove(name);
                }
                // With no members left, BoardName is no longer available and the connection type
                // falls back to Unknown.
                Assert.False(system.Mp.HasPlatformInformation(PlatformInformation.BoardName));
                Assert.Equal(InterfaceConnectionType.Unknown, system.Mp.GetPlatformInformation(PlatformInformation.NominalSampleTimeInSec));
                Assert.Equal(ConnectionType.Unknown, system.Mp.GetPlatformInformation(PlatformInformation.ConnectionType));
            }
        }

        private static void MpSystemInfo(MpSystem system, PlatformInformation information, object expected)
        {
            Assert.True(system.Mp.HasPlatformInformation(information));
            Assert.Equal(expected, system.Mp.GetPlatformInformation(information));
        }

        [Fact]
        public void AutomationListsTheMembersAndRefusesChanges()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                // The facade is built with a null argument, and its Platforms list wraps the
                // members.
                IPmPlatforms platforms = ((MPPlatformAutomation)((IFacadeFactory)system.Mp).NewFacade(null)).Platforms;
                Assert.Equal(3, platforms.Count);
                Assert.Equal("B", ((PhsPlatformAutomation)platforms.Item("B")).Name);
                Assert.Equal("C", ((PhsPlatformAutomation)platforms.Item(2)).Name);
                // Item and Contains take names or positions, and Contains also accepts a short.
                // Position 3 and the name "Z" match no member.
                Assert.True(platforms.Contains("A") && platforms.Contains((short)0) && !platforms.Contains(3) && !platforms.Contains("Z"));
                List<string> names = new List<string>();
                IEnumerator members = platforms.GetEnumerator();
                while (members.MoveNext())
                {
                    names.Add(((PhsPlatformAutomation)members.Current).Name);
                }
                Assert.Equal(new[] { "A", "B", "C" }, names);
                Assert.Throws<NotSupportedException>(() => platforms.Remove("A"));

                const string key = "torneTec.PlatformManagement.Automation.ConfigurationAllowed";
                // The AppDomain value is a pair of false and a message. With it set, Add must
                // throw that message and leave the count at 3. The finally block clears the value
                // so later tests can add again.
                AppDomain.CurrentDomain.SetData(key, new object[] { false, "configuration is locked" });
                try
                {
                    Assert.Equal("configuration is locked", Assert.Throws<InvalidOperationException>(() => platforms.Add(PlatformType.PpcBoard)).Message);
                    Assert.Equal(3, platforms.Count);
                }
                finally
                {
                    AppDomain.CurrentDomain.SetData(key, null);
                }
            }
        }

        [Fact]
        public void DisposeDisposesTheMembersAndEndsVerification()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards()))
            {
                int removedTrees = 0;
                system.Board("B").OnRemovePlatformTree += (s, e) => removedTrees++;
                system.Mp.Dispose();
                // Disposing the platform raises OnRemovePlatformTree once on the member and sets
                // Platforms to null.
                Assert.Equal(1, removedTrees);
                Assert.Null(system.Mp.Platforms);
                // Verify and CheckError after Dispose must return without throwing. The using
                // block then disposes the platform a second time through MpSystem.Dispose.
                system.Mp.Verify(MpSystem.Clib);
                system.Mp.CheckError(MpSystem.Clib);
            }
        }
    }
}
