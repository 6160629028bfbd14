/*
 * Builds a complete MP system for one test. It writes a boards INI into a fresh temp folder, reads
 * it back through IniFile.Read and starts it through Example.Program.Start on its own
 * HostServices. Tests then reach the members through Board and Configuration, write SDF files into
 * the same folder with Sdf, and read the logged message numbers through Numbers. Dispose disposes
 * the platform first and then deletes the folder with everything the test wrote into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformObjects;
using torneTec.PlatformManagement.Platforms;

namespace Tests
{
    /// <summary>An MP system started from a boards file as the example starts it, in a folder of its own.</summary>
    public sealed class MpSystem : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits with no hyphens, so each system gets a folder
        /// name of its own.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "mptest" + Guid.NewGuid().ToString("N"));
        public readonly HostServices Host = new HostServices();
        public readonly MPPlatform Mp;

        /// <summary>The verify and check-error info that the host hands platforms.</summary>
        public static readonly Dictionary<string, object> Clib = new Dictionary<string, object> { { "ClibAccessManagement", new ClibAccessManagement() } };

        public MpSystem(string boards)
        {
            Directory.CreateDirectory(Folder);
            // The boards text is written to disk and read back, so the system is started the same
            // way a real INI file would start it.
            File.WriteAllText(Path.Combine(Folder, "boards.ini"), boards);
            Mp = Example.Program.Start(IniFile.Read(Path.Combine(Folder, "boards.ini")), Host);
        }

        /// <summary>Three plugged, ring-linked boards: A (MASTER), B (SLAVE), C (SLAVE_B).</summary>
        public static string Boards(string extraA = "", string extraB = "", string extraC = "", string system = "")
        {
            // Extra text is appended after a section's own keys, so "Core=0" passed as extraA
            // becomes a key of board A and the system text becomes a key of MPSystem. An empty
            // extra only adds a blank line. Serials 1 to 3 are what Register matches children
            // against.
            return "[MPSystem]\nName=MP1\n" + system + "\n"
                + "[A]\nSerial=1\nLinks=2,0,0,3\n" + extraA + "\n"
                + "[B]\nSerial=2\nLinks=0,1,3,0\n" + extraB + "\n"
                + "[C]\nSerial=3\nLinks=0,0,2,1\n" + extraC + "\n";
        }

        public IMPConfiguration Configuration { get { return Mp; } }

        /// <summary>
        /// The cast throws for a member that is not a PhsBasePlatformNG.
        /// </summary>
        public PhsBasePlatformNG Board(string name) { return (PhsBasePlatformNG)Configuration.Platforms.Item(name); }

        public IEnumerable<BaseMessage> Messages { get { return Mp.MessageWrapper.Messages; } }

        /// <summary>
        /// These are the message numbers in the order they were logged, for example "1800.2" and
        /// "1800.3" after a successful load.
        /// </summary>
        public IEnumerable<string> Numbers { get { return Messages.Select(m => m.Number); } }

        /// <summary>Writes an .sdf with one part a line "name[:target]" and the targets it names.</summary>
        public string Sdf(string systemType, params string[] parts)
        {
            // Example: parts "MASTER:missing.ppc" and "SLAVE" give sections [P1] with
            // TargetPath=missing.ppc and [P2] with ServiceId=2 and TargetPath=slave.ppc. Only
            // slave.ppc is written, with the text "image".
            List<string> lines = new List<string> { "[System]", "Type=" + systemType };
            int id = 0;
            foreach (string part in parts)
            {
                string[] p = part.Split(':');
                string target = p.Length > 1 ? p[1] : p[0].ToLower() + ".ppc";
                // The pre-increment numbers the sections from P1, and ServiceId follows the same
                // count.
                lines.AddRange(new[] { "[P" + ++id + "]", "Name=" + p[0], "ServiceId=" + id, "PlatformType=PpcBoard", "TargetPath=" + target });
                if (p.Length == 1)
                {
                    File.WriteAllText(Path.Combine(Folder, target), "image");
                }
            }
            // Every call writes to the same app.sdf, so a later call overwrites the earlier file.
            string sdf = Path.Combine(Folder, "app.sdf");
            File.WriteAllLines(sdf, lines);
            return sdf;
        }

        public void Dispose()
        {
            // The platform is disposed before the folder is deleted, and Delete with true removes
            // the SDF and the target files inside it.
            Mp.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
