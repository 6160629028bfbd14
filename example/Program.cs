// The host's part, in short: reads a boards file, creates the host services, the MP platform and
// its member boards, registers and verifies them, then takes typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Foundation.PlatformNodes;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.Platforms;
using torneTec.PlatformManagement.Platforms.Automation;

namespace Example
{
    /// <summary>
    /// Console host that builds a multiprocessor platform from a boards file, prints its tree, then
    /// runs one typed command per input line until "quit" or end of input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The same dictionary goes to both Verify and CheckError on every verification, so all of
        /// them share this one ClibAccessManagement instance.
        /// </summary>
        private static readonly Dictionary<string, object> clibInfo = new Dictionary<string, object>
        {
            { "ClibAccessManagement", new ClibAccessManagement() }
        };

        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly one argument naming an existing file is accepted; anything else prints the
            // usage and exits with code 1 before any platform is created.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("usage: Example.exe <boards file>");
                return 1;
            }
            MPPlatform mp = Start(IniFile.Read(args[0]), new HostServices());
            Print(mp.PlatformRootNode, 0);
            string line;
            // ReadLine returns null at end of input, which ends the loop just as "quit" does, so
            // Dispose is still reached.
            while ((line = Console.ReadLine()) != null)
            {
                // Commands read from a file are not shown by the console, so each one is echoed
                // with "> " to keep the output readable as a transcript.
                if (Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + line);
                }
                // Empty entries are dropped, so "  tree " and "tree" are the same command, and a
                // blank or space-only line gives no words and is skipped.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "quit")
                {
                    break;
                }
                // An exception from any command, such as a missing argument
                // (IndexOutOfRangeException) or a non-number (FormatException), is printed and the
                // loop goes on to the next line.
                try
                {
                    Run(mp, words);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("failed: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            // Reached on "quit" and at end of input; an exception thrown in Start is outside the
            // try and ends the program before this line.
            mp.Dispose();
            Console.WriteLine("disposed");
            return 0;
        }

        /// <summary>Creates the MP platform and its members from a boards file, registers and verifies.</summary>
        public static MPPlatform Start(IniFile boards, HostServices host)
        {
            // FirstOrDefault takes the first MPSystem section when there are several, and gives
            // null when there is none.
            Section system = boards.Sections.FirstOrDefault(s => s.Name == "MPSystem");
            // The name comes from the section's Name key and falls back to "MPSystem" when the
            // section or the key is missing.
            MPPlatform mp = new MPPlatform(new PlatformCreationInfo(), system != null && system["Name"] != null ? system["Name"] : "MPSystem");
            mp.Create(host, null);
            // The handlers print mp.PoName rather than the sender, so every message names the MP
            // platform.
            mp.PlatformPlugged += (sender, e) => Console.WriteLine(mp.PoName + " plugged");
            mp.PlatformUnplugged += (sender, e) => Console.WriteLine(mp.PoName + " unplugged");
            mp.DownloadProgress += (sender, e) => Console.WriteLine("progress {0}% {1}", e.Progress, e.Message);
            IMPConfiguration configuration = mp;
            // Only a TopologyCheck value of "True", in any letter case, turns the check on; a
            // missing section, a missing key or any other value leaves it off.
            configuration.TopologyCheckEnabled = system != null && string.Equals(system["TopologyCheck"], "True", StringComparison.OrdinalIgnoreCase);

            // Collects one child entry per member in file order, so the register info of the MP
            // platform follows the member list.
            PlatformRegisterInfo mpInfo = new PlatformRegisterInfo(string.Empty);
            int index = 0;
            // Every section except the one found above becomes a member board; when there is no
            // MPSystem section, no section is skipped.
            foreach (Section section in boards.Sections.Where(s => s != system))
            {
                PhsBasePlatformNG board = new PhsBasePlatformNG(new PlatformCreationInfo(), section);
                board.Create(host, null);
                configuration.Platforms.Insert(board);
                PlatformRegisterInfo info = new PlatformRegisterInfo(section["Serial"]);
                // A ProcessorName key wins; otherwise a default is built from the member's
                // position, counted from 0, so the third member section without the key gets index
                // 2.
                info.Configuration["ProcessorName"] = section["ProcessorName"] ?? MPPlatformHelper.CreateDefaultProcessorNameByIndex(index);
                board.Register(info);
                // The same info object is registered on the board and also listed as a child of
                // the MP info.
                mpInfo.ChildList.Add(info);
                // Only member sections are counted, so an MPSystem section does not shift the
                // default names.
                index++;
            }
            // The MP platform is registered only after all of its members have been registered.
            mp.Register(mpInfo);
            Verify(mp);
            return mp;
        }

        private static void Verify(MPPlatform mp)
        {
            mp.Verify(clibInfo);
            mp.CheckError(clibInfo);
            // The PlugState answer must be a boxed bool; null or any other type makes the cast
            // throw.
            Console.WriteLine("{0}: {1}", mp.DisplayName, (bool)mp.GetPlatformInformation(PlatformInformation.PlugState) ? "plugged" : "unplugged");
        }

        private static void Run(MPPlatform mp, string[] words)
        {
            IMPConfiguration configuration = mp;
            switch (words[0])
            {
                case "tree":
                    Console.WriteLine(mp.DisplayName);
                    Print(mp.PlatformRootNode, 0);
                    break;
                case "verify":
                    Verify(mp);
                    break;
                case "menu":
                    // "menu 3 Board A" gives id 3 and node "Board A"; because the later words are
                    // joined with single spaces, a name containing runs of spaces cannot match.
                    int commandId = int.Parse(words[1]);
                    string nodeName = words.Length > 2 ? string.Join(" ", words.Skip(2)) : null;
                    // With no name given, the first node whose HardwareType is "MpSystem" is used;
                    // otherwise the first node whose Name matches exactly, with case counting.
                    IHardwareNode node = mp.FindNodes(n => nodeName == null ? n.HardwareType == "MpSystem" : n.Name == nodeName).FirstOrDefault();
                    if (node == null)
                    {
                        Console.WriteLine("no node " + nodeName);
                        break;
                    }
                    bool enabled = mp.GetMenuItemEnabled(node, commandId);
                    Console.WriteLine("menu {0} on {1}: {2}", commandId, node.Name, enabled ? "enabled" : "disabled");
                    // A command is invoked only when it is enabled; for a disabled item, only the
                    // state line is printed.
                    if (enabled)
                    {
                        object result = mp.InvokeMenuCommand(node, commandId);
                        if (result != null)
                        {
                            Console.WriteLine(result);
                        }
                    }
                    break;
                case "load":
                    // "keep" gives KeepData and "flash" gives WriteToFlash; any other third word,
                    // or none, gives Normal.
                    string option = words.Length > 2 ? words[2] : null;
                    IRealTimeApplication loaded = ((IRTApplicationSupportingPlatform)mp).LoadRTApplication(Path.GetFullPath(words[1]),
                        option == "keep" ? LoadOption.KeepData : option == "flash" ? LoadOption.WriteToFlash : LoadOption.Normal);
                    Console.WriteLine(loaded == null ? "nothing loaded" : "loaded " + loaded.Name);
                    break;
                case "stop":
                    Console.WriteLine(mp.StopRtp() ? "stopped" : "not stopped");
                    break;
                case "topology":
                    Console.WriteLine("topology " + (configuration.CheckMpTopology() ? "valid" : "invalid"));
                    break;
                case "info":
                    // Parsing ignores case, so "info plugstate" works; an unknown name throws
                    // ArgumentException, which Main reports.
                    PlatformInformation information = (PlatformInformation)Enum.Parse(typeof(PlatformInformation), words[1], true);
                    // HasPlatformInformation is asked first, so Get is never called for an item
                    // the platform lacks.
                    Console.WriteLine(mp.HasPlatformInformation(information) ? Format(mp.GetPlatformInformation(information)) : "no " + information);
                    break;
                case "support":
                    XmlDocument document = new XmlDocument();
                    XmlNode supportNode = document.AppendChild(document.CreateElement("Platform"));
                    mp.SerializeHardware(supportNode);
                    using (XmlTextWriter writer = new XmlTextWriter(Console.Out) { Formatting = Formatting.Indented })
                    {
                        document.WriteTo(writer);
                    }
                    // WriteTo ends after the closing tag with no line break, so one is added here.
                    Console.WriteLine();
                    break;
                case "platforms":
                    // A new facade and a new collection are made on every call; a null facade or
                    // one of another type throws here, and Main reports it.
                    IPmPlatforms platforms = ((MPPlatformAutomation)((IFacadeFactory)mp).NewFacade(null)).Platforms;
                    Console.WriteLine("{0} platforms", platforms.Count);
                    IEnumerator facades = platforms.GetEnumerator();
                    while (facades.MoveNext())
                    {
                        Console.WriteLine("  " + facades.Current);
                    }
                    break;
                case "remove":
                    // Remove takes a member name; false is reported as an unknown member and
                    // raises no exception.
                    Console.WriteLine(configuration.Platforms.Remove(words[1]) ? "removed " + words[1] : "no member " + words[1]);
                    break;
                default:
                    Console.WriteLine("commands: tree, verify, menu <id> [node], load <sdf> [keep|flash], stop, topology, info <name>, support, platforms, remove <member>, quit");
                    break;
            }
        }

        private static void Print(IPlatformNode node, int depth)
        {
            // Assumes every node is a PlatformNode<IHardwareNode> whose Item implements
            // IHardwareProperties; any other node throws InvalidCastException.
            PlatformNode<IHardwareNode> platformNode = (PlatformNode<IHardwareNode>)node;
            IHardwareProperties properties = (IHardwareProperties)platformNode.Item;
            // Only properties that exist and whose value is not a dictionary are listed, as
            // name=value pairs; a null value prints as "name=".
            IEnumerable<string> values = node.PropertyNames
                .Select(name => new { name, property = properties.GetProperty(name) })
                .Where(p => p.property != null && !(p.property.Value is IDictionary))
                .Select(p => p.name + "=" + p.property.Value);
            // Each level of depth adds two spaces, so a node at depth 2 starts with four spaces,
            // followed by its type, its name and its pairs.
            Console.WriteLine("{0}{1} {2} {3}", new string(' ', 2 * depth), node.Type, node.Name, string.Join(" ", values));
            foreach (IPlatformNode child in node.Children)
            {
                Print(child, depth + 1);
            }
        }

        private static string Format(object value)
        {
            // Only a map from names to name lists is printed one "key -> a, b" line per entry; for
            // any other type, as gives null.
            IDictionary<string, IEnumerable<string>> grid = value as IDictionary<string, IEnumerable<string>>;
            if (grid != null)
            {
                return string.Join(Environment.NewLine, grid.Select(g => g.Key + " -> " + string.Join(", ", g.Value)));
            }
            // Convert.ToString gives an empty string for null and otherwise the value's ToString,
            // so a List<int> prints as its type name rather than its items.
            return Convert.ToString(value);
        }
    }
}
