/*
 * Checks that creating an MPPlatform directly, with a fresh HostServices and no register info,
 * builds an Interface root with a single MpSystem node below it.
 */
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.Platforms;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void CreateBuildsInterfaceAndMpSystemNodeWithLowerCasePlatformType()
        {
            MPPlatform mp = new MPPlatform(new PlatformCreationInfo(), "MP1");
            Assert.True(mp.Create(new HostServices(), null));

            IHardwareNode mpNode = mp.FindNodes(n => n.HardwareType == "MpSystem").Single();
            Assert.Equal("Interface", mpNode.Parent.HardwareType);
            // A null grandparent shows that the Interface node is the top of the tree and nothing
            // sits above it.
            Assert.Null(mpNode.Parent.Parent);
            // The expected DSNumber is the platform type "MyMpPlatform" in lower case.
            Assert.Equal("mympplatform", mpNode.DSNumber);
            mp.Dispose();
        }
    }
}
