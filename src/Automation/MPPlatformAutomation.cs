#pragma warning disable 1591

namespace torneTec.PlatformManagement.Platforms.Automation
{
  using System;
  using System.Runtime.InteropServices;
  using torneTec.InterfaceDefinitions.PlatformManagement;

  /// <summary>
  /// Automation facade of a multiprocessor platform; it hands out the collection of its member
  /// platforms.
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  public class MPPlatformAutomation : IDisposable
  {
    private IPlatformObject owner;

    public MPPlatformAutomation(IPlatformObject owner)
    {
      this.owner = owner;
    }

    /// <summary>
    /// Gets the member platforms as they are now.
    /// </summary>
    public MPPlatformCollectionAutomation Platforms
    {
      get { return new MPPlatformCollectionAutomation(owner); }
    }

    public void Dispose()
    {
      owner = null;
    }
  }
}
