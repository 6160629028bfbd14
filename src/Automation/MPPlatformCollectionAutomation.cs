#pragma warning disable 1591

namespace torneTec.PlatformManagement.Platforms.Automation
{
  using torneTec.InterfaceDefinitions.PlatformManagement;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  using MPPlatformInterfaces = torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;

  /// <summary>
  /// Automation collection of the member platforms of a multiprocessor platform.
  /// </summary>
  /// <remarks>The collection is read-only; all methods that add or remove platforms throw a
  /// <see cref="NotSupportedException"/>.</remarks>
  [ComVisible(true)]
  [ComDefaultInterface(typeof(PlatformManagement.Automation.IPmPlatforms))]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  public class MPPlatformCollectionAutomation : PlatformManagement.Automation.IPmPlatforms
  {
    /// <summary>
    /// Assigned only in the constructor and never reassigned here, so every later name lookup goes
    /// through the same owner.
    /// </summary>
    private IPlatformObject ownerPlatform = null;
    /// <summary>
    /// Snapshot of member facades built once in the constructor; Count, enumeration and position
    /// lookups all read this list, not the live configuration.
    /// </summary>
    private List<object> memberPlatforms = new List<object>();

    /// <summary>
    /// Decides per call whether the explicit interface members must be marshalled onto the
    /// single-threaded apartment before running.
    /// </summary>
    private Common.Automation.STAInvoker m_STAInvoker = new torneTec.Common.Automation.STAInvoker();

    /// <summary>
    /// Initializes a new instance of the MPPlatformCollectionAutomation class.
    /// </summary>
    /// <param name="ownerPlatform">The multiprocessor platform whose member platforms are exposed.</param>
    public MPPlatformCollectionAutomation(IPlatformObject ownerPlatform)
    {
      this.ownerPlatform = ownerPlatform;

      // An owner that does not implement IMPConfiguration leaves the collection empty rather than
      // failing.
      MPPlatformInterfaces.IMPConfiguration MPConfNative = this.OwnerPlatform as MPPlatformInterfaces.IMPConfiguration;

      if (MPConfNative != null)
      {
        foreach (IPlatformObject member in MPConfNative.Platforms)
        {
          // Members that are not facade factories are skipped, so positions in this list can
          // differ from the order and number of entries in the configuration.
          torneTec.InterfaceDefinitions.PlatformManagement.Internal.IFacadeFactory fac = member as torneTec.InterfaceDefinitions.PlatformManagement.Internal.IFacadeFactory;
          if (fac != null)
          {
            // Each facade is created once here; later position lookups return this same instance.
            memberPlatforms.Add(fac.NewFacade(null));
          }
        }
      }
    }

    /// <summary>
    /// Gets the platform that owns this collection of member platforms.
    /// </summary>
    /// <remarks>The owner platform is the platform that encapsulates this collection of member platforms.
    /// This property is read-only and is assigned during the construction of the MPPlatformCollectionAutomation.</remarks>
    public IPlatformObject OwnerPlatform
    {
      get
      {
        return ownerPlatform;
      }
    }

    /// <summary>
    /// Determines whether the collection contains an element that matches the specified index.
    /// </summary>
    /// <param name="Index">The name of the platform or the index for which to check, which can be a string or an integer.</param>
    /// <returns>True if the element is found, otherwise, false.</returns>
    public bool Contains(object Index)
    {
      bool bRet = false;

      // Names are checked against the live configuration, while positions are checked against the
      // constructor snapshot, so the two can disagree after the configuration changes.
      if (Index is string)
      {
        MPPlatformInterfaces.IMPConfiguration MPConfNative = this.OwnerPlatform as MPPlatformInterfaces.IMPConfiguration;

        if (MPConfNative != null)
        {
          bRet = MPConfNative.Platforms.ContainsKey((string)Index);
        }
      }
      else if (Index is short || Index is int)
      {
        int position = Convert.ToInt32(Index);
        // Valid positions are 0 to Count - 1; for example, with 3 members, 3 and -1 both give
        // false.
        bRet = position < this.memberPlatforms.Count && position >= 0;
      }
      return bRet;
    }

    /// <summary>
    /// Gets the number of platforms contained in the collection.
    /// </summary>
    /// <remarks>The count reflects the number of platforms currently stored in the internal list.</remarks>
    public int Count
    {
      get { return memberPlatforms.Count; }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>An enumerator for iterating over the collection of member platforms.</returns>
    public IEnumerator GetEnumerator()
    {
      return new Common.Types.Automation.GenericEnumeratorWrapper(memberPlatforms.GetEnumerator());
    }

    /// <summary>
    /// Retrieves the item at the specified index or index name.
    /// </summary>
    /// <param name="Index">The index or index name of the item to retrieve. Can be either a string or an integer.</param>
    /// <returns>The item at the specified index or index name, or <see langword="null"/> if the item does not exist.</returns>
    public object Item(object Index)
    {
      // Index types other than string, short and int fall through and return null.
      object ret = null;

      if (Index is string)
      {
        MPPlatformInterfaces.IMPConfiguration MPConfNative = this.OwnerPlatform as MPPlatformInterfaces.IMPConfiguration;

        if (MPConfNative != null)
        {
          // A name lookup creates a new facade on every call, so two lookups of the same name need
          // not return the same instance, unlike a lookup by position.
          torneTec.InterfaceDefinitions.PlatformManagement.Internal.IFacadeFactory fac = MPConfNative.Platforms.Item(Index) as torneTec.InterfaceDefinitions.PlatformManagement.Internal.IFacadeFactory;
          if (fac != null)
          {
            ret = fac.NewFacade(null);
          }
        }
      }
      else if (Index is short || Index is int)
      {
        // A position outside 0 to Count - 1 gives null, as Contains gives false.
        if (Contains(Index))
        {
          ret = memberPlatforms[Convert.ToInt32(Index)];
        }
      }
      return ret;
    }

    /// <summary>
    /// Not supported: creating a new platform of the specified type always throws.
    /// </summary>
    /// <param name="PlatformType">Type of the platform.</param>
    public object Add(PlatformManagement.Automation.PlatformType PlatformType)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: adding an existing platform always throws.
    /// </summary>
    /// <param name="Index">The platform (item) to add.</param>
    public bool AddExistingPlatform(object Index)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: adding an existing platform with a custom name always throws.
    /// </summary>
    /// <param name="Index">The platform (item) to add.</param>
    /// <param name="PlatformName">Name of the platform.</param>
    public bool AddExistingWithCustomName(object Index, string PlatformName)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: adding a platform from the project always throws.
    /// </summary>
    /// <param name="Index">The platform (item) to add.</param>
    public bool AddProjectPlatform(object Index)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: creating a new platform of the specified type with a custom name always throws.
    /// </summary>
    /// <param name="PlatformType">Type of the platform.</param>
    /// <param name="PlatformName">Name of the platform.</param>
    public object AddWithCustomName(PlatformManagement.Automation.PlatformType PlatformType, string PlatformName)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: removing an element always throws.
    /// </summary>
    /// <param name="Index">The item to remove.</param>
    public void Remove(object Index)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Not supported: removing all elements always throws.
    /// </summary>
    public bool RemoveAll()
    {
      throw new NotSupportedException();
    }
    
    #region Internal Automation interface implementation

    int PlatformManagement.Automation.IPmPlatforms.Count
    {
      get
      {
        // Off the apartment thread, the same explicit member is queued through the invoker; on the
        // apartment thread, the call takes the direct path below.
        if (m_STAInvoker.InvokeRequired)
        {
          Common.Automation.STAInvoker.STACallWrapper<int> del = new Common.Automation.STAInvoker.STACallWrapper<int>(() => ((PlatformManagement.Automation.IPmPlatforms)this).Count);
          return m_STAInvoker.Call<int>(del);
        }
        int result;
        // The flag is scoped by using, so it is released even when the inner call throws.
        using (new Common.Automation.AutomationFlag(true))
        {
          result = Count;
        }
        return result;
      }
    }

    System.Collections.IEnumerator PlatformManagement.Automation.IPmPlatforms.GetEnumerator()
    {
      // The enumerator is created on the apartment thread, but it walks the snapshot list.
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<System.Collections.IEnumerator> del = new Common.Automation.STAInvoker.STACallWrapper<System.Collections.IEnumerator>(((PlatformManagement.Automation.IPmPlatforms)this).GetEnumerator);
        return m_STAInvoker.Call<System.Collections.IEnumerator>(del);
      }
      IEnumerator result;
      using (new Common.Automation.AutomationFlag(true))
      {
        result = GetEnumerator();
      }
      return result;
    }

    void PlatformManagement.Automation.IPmPlatforms.Remove(object Index)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapperVoid<object> del = new Common.Automation.STAInvoker.STACallWrapperVoid<object>(((PlatformManagement.Automation.IPmPlatforms)this).Remove);
        m_STAInvoker.Call<object>(del, Index);
        return;
      }
      using (new Common.Automation.AutomationFlag(true))
      {
        // The configuration lock is published in AppDomain data as a two-element array: a bool
        // allowed flag and a message string.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        // The lock applies only when the entry has exactly two elements, the first a bool set to
        // false; any other shape or a missing entry lets the call through.
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          // A locked entry whose second element is not a string does not block the call, and it
          // falls through to the public method.
          if (msg != null)
          {
            // When configuration is locked, callers get InvalidOperationException with the
            // published message before the NotSupportedException of the public method can be
            // reached.
            throw new InvalidOperationException(msg);
          }
        }
        // Runs only after the lock check, so the lock message takes precedence over the refusal.
        Remove(Index);
      }
    }

    bool PlatformManagement.Automation.IPmPlatforms.RemoveAll()
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<bool> del = new Common.Automation.STAInvoker.STACallWrapper<bool>(((PlatformManagement.Automation.IPmPlatforms)this).RemoveAll);
        return m_STAInvoker.Call<bool>(del);
      }
      bool result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; it must run before the public method so that a locked
        // configuration reports its own message.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = RemoveAll();
      }
      return result;
    }

    object PlatformManagement.Automation.IPmPlatforms.Add(PlatformManagement.Automation.PlatformType PlatformType)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<object, PlatformManagement.Automation.PlatformType> del = new Common.Automation.STAInvoker.STACallWrapper<object, PlatformManagement.Automation.PlatformType>(((PlatformManagement.Automation.IPmPlatforms)this).Add);
        return m_STAInvoker.Call<object, PlatformManagement.Automation.PlatformType>(del, PlatformType);
      }
      object result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; when the lock does not apply, the public Add throws
        // NotSupportedException.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = Add(PlatformType);
      }
      return result;
    }

    object PlatformManagement.Automation.IPmPlatforms.AddWithCustomName(PlatformManagement.Automation.PlatformType PlatformType, string PlatformName)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<object, PlatformManagement.Automation.PlatformType, string> del = new Common.Automation.STAInvoker.STACallWrapper<object, PlatformManagement.Automation.PlatformType, string>(((PlatformManagement.Automation.IPmPlatforms)this).AddWithCustomName);
        return m_STAInvoker.Call<object, PlatformManagement.Automation.PlatformType, string>(del, PlatformType, PlatformName);
      }
      object result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; PlatformName is passed through unvalidated because the public
        // method refuses the call.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = AddWithCustomName(PlatformType, PlatformName);
      }
      return result;
    }

    object PlatformManagement.Automation.IPmPlatforms.Item(object Index)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        // Name lookups run on the apartment thread because they read the live configuration and
        // create facades there.
        Common.Automation.STAInvoker.STACallWrapper<object, object> del = new Common.Automation.STAInvoker.STACallWrapper<object, object>(((PlatformManagement.Automation.IPmPlatforms)this).Item);
        return m_STAInvoker.Call<object, object>(del, Index);
      }
      object result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Returns null or throws under the same rules as the public Item.
        result = Item(Index);
      }
      return result;
    }

    bool PlatformManagement.Automation.IPmPlatforms.Contains(object Index)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        // Read-only members skip the configuration lock check, so they still work while
        // configuration is locked.
        Common.Automation.STAInvoker.STACallWrapper<bool, object> del = new Common.Automation.STAInvoker.STACallWrapper<bool, object>(((PlatformManagement.Automation.IPmPlatforms)this).Contains);
        return m_STAInvoker.Call<bool, object>(del, Index);
      }
      bool result;
      using (new Common.Automation.AutomationFlag(true))
      {
        result = Contains(Index);
      }
      return result;
    }

    bool PlatformManagement.Automation.IPmPlatforms.AddProjectPlatform(object Index)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<bool, object> del = new Common.Automation.STAInvoker.STACallWrapper<bool, object>(((PlatformManagement.Automation.IPmPlatforms)this).AddProjectPlatform);
        return m_STAInvoker.Call<bool, object>(del, Index);
      }
      bool result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; when the lock does not apply, the public method throws
        // NotSupportedException.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = AddProjectPlatform(Index);
      }
      return result;
    }

    bool PlatformManagement.Automation.IPmPlatforms.AddExistingPlatform(object Index)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<bool, object> del = new Common.Automation.STAInvoker.STACallWrapper<bool, object>(((PlatformManagement.Automation.IPmPlatforms)this).AddExistingPlatform);
        return m_STAInvoker.Call<bool, object>(del, Index);
      }
      bool result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; when the lock does not apply, the public method throws
        // NotSupportedException.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = AddExistingPlatform(Index);
      }
      return result;
    }

    bool PlatformManagement.Automation.IPmPlatforms.AddExistingWithCustomName(object Index, string PlatformName)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        Common.Automation.STAInvoker.STACallWrapper<bool, object, string> del = new Common.Automation.STAInvoker.STACallWrapper<bool, object, string>(((PlatformManagement.Automation.IPmPlatforms)this).AddExistingWithCustomName);
        return m_STAInvoker.Call<bool, object, string>(del, Index, PlatformName);
      }
      bool result;
      using (new Common.Automation.AutomationFlag(true))
      {
        // Same lock check as Remove; when the lock does not apply, the public method throws
        // NotSupportedException.
        object[] info = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
        if (info != null && info.Length == 2 && info[0] is bool && (bool)info[0] == false)
        {
          string msg = info[1] as string;
          if (msg != null)
          {
            throw new InvalidOperationException(msg);
          }
        }
        result = AddExistingWithCustomName(Index, PlatformName);
      }
      return result;
    }
    #endregion
  }
}
