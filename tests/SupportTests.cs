/*
 * Checks two things against a three-board multiprocessor system. First, the hardware serialization
 * writes each member's support properties into an XML platform element. Second, a menu command
 * invoked on a node reaches the board that owns the node. Each test builds its own system and
 * disposes it at the end.
 */
using System.Linq;
using System.Xml;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using Xunit;

namespace Tests
{
    /// <summary>Support info and the context menu of member nodes.</summary>
    public class SupportTests
    {
        [Fact]
        public void SupportInfoHasOneMemberElementABoardWithItsSupportProperties()
        {
            string vcm = "VcmModuleVersion=<VcmModuleVersion><Module Name=\"Firmware\" Version=\"3.2\"/></VcmModuleVersion>";
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraA: vcm + "\nIOBoards=ADC1,DAC1", extraB: "BoardType=MultiCoreBoard")))
            {
                XmlDocument document = new XmlDocument();
                XmlNode platform = document.AppendChild(document.CreateElement("Platform"));
                // The serialization writes into the element passed in, so the assertions below
                // read its child elements directly.
                system.Mp.SerializeHardware(platform);

                Assert.Equal("TopologyCheckEnabled", platform.FirstChild.Name);
                Assert.Equal("False", platform.FirstChild.InnerText);
                XmlNode a = platform.SelectSingleNode("MEMBER[Name='A']");
                // Only A gets the VcmModuleVersion and IOBoards extras, so only A's element has
                // these eight children, in this order.
                Assert.Equal(new[] { "Name", "Type", "SubModuleNumber", "SerialNumber", "BoardName", "ProcessorName", "VcmModuleVersion", "IOBoards" },
                    a.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
                Assert.Equal("1820", a["SubModuleNumber"].InnerText);
                Assert.Equal("000001", a["SerialNumber"].InnerText);
                Assert.Equal("3.2", a.SelectSingleNode("VcmModuleVersion/Module/@Version").Value);
                Assert.Equal(new[] { "ADC1", "DAC1" }, a.SelectNodes("IOBoards/IOBOARD/Name").Cast<XmlNode>().Select(n => n.InnerText));
                // Positions follow the order of the IOBoards list: ADC1 is first and DAC1 second,
                // which gives 2.
                Assert.Equal("2", a.SelectSingleNode("IOBoards/IOBOARD[Name='DAC1']/Position").InnerText);
                XmlNode b = platform.SelectSingleNode("MEMBER[Name='B']");
                Assert.Equal("MultiCoreBoard", b["Type"].InnerText);
                Assert.Equal("SLAVE", b["ProcessorName"].InnerText);
                // B got no IOBoards extra, so its element has no IOBoards child at all, not even
                // an empty one.
                Assert.Null(b["IOBoards"]);
                Assert.Equal(3, platform.SelectNodes("MEMBER").Count);
            }
        }

        [Fact]
        public void MenuOnAMemberNodeGoesToThatBoard()
        {
            using (MpSystem system = new MpSystem(MpSystem.Boards(extraB: "IOBoards=ADC1")))
            {
                ((IRTApplicationSupportingPlatform)system.Mp).LoadRTApplication(system.Sdf("Multiprocessor", "MASTER", "SLAVE", "SLAVE_B"), LoadOption.Normal);
                // ADC1 is set up only on board B, so Single finds exactly one node and the command
                // below has to reach B.
                IHardwareNode io = system.Mp.FindNodes(n => n.Name == "ADC1").Single();

                Assert.Equal("command 3 on ADC1: stopped", system.Mp.InvokeMenuCommand(io, 3));
                Assert.Equal(ProcessorState.PsStopped, system.Board("B").GetPlatformInformation(PlatformInformation.RunningState));
                // Only B stops and A keeps running, so the command does not act on the whole
                // system.
                Assert.Equal(ProcessorState.PsRunningActive, system.Board("A").GetPlatformInformation(PlatformInformation.RunningState));

                IHardwareNode board = system.Mp.FindNodes(n => n.HardwareType == "ProcessorBoard" && n.Name == "C").Single();
                // A processor board node returns "no action" for command 9.
                Assert.Equal("command 9 on C: no action", system.Mp.InvokeMenuCommand(board, 9));
            }
        }
    }
}
