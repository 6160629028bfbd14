using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Foundation;

namespace torneTec.PlatformManagement.Platforms {
  /// <summary>
  /// Standard implementation for the IPlatformObjectGroup interface used to manage
  /// PlatformObjects in the multiprocessor
  /// </summary>
  internal class MPMemberPlatforms: IPlatformObjectGroup, IPlatformCollection, IDisposable {

    #region Ctor

    /// <summary>
    /// Creates the empty member set; the configuration is kept so that the first inserted member
    /// can set its system type.
    /// </summary>
    public MPMemberPlatforms(IMPConfiguration parent) {
      platforms = new HashSet<IPlatformObject>();
      mpConfiguration = parent;
    }

    /// <summary>
    /// Leaves the member set and the configuration null, so any member that touches either fails
    /// when created through this constructor.
    /// </summary>
    private MPMemberPlatforms()
      : base() {
    }

    #endregion Ctor

    #region Private Fields

    /// <summary>
    /// Collection containing the MPMemberPlatform Objects in the Multiprocessor
    /// </summary>
    private HashSet<IPlatformObject> platforms;

    private IMPConfiguration mpConfiguration;

    private bool disposed;

    #endregion Private Fields

    #region IPlatformObjectGroup Members

    /// <summary>
    /// Adding a platform by its type is not supported by the multiprocessor member collection.
    /// </summary>
    /// <param name="PlatformType">Type of Target PPC Platform</param>
    IPlatformObject IPlatformObjectGroup.Add(torneTec.PlatformManagement.Automation.PlatformType PlatformType) {
      // Members enter only as finished platform objects through Insert or Replace, never by
      // platform type.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Determines whether the PlatformObjectGroup contains a platform with the specified key
    /// </summary>
    /// <param name="key">The key to save the platform object in the PO group</param>
    public bool ContainsKey(string key) {
      // Matches by PoName only, so a key that is the text of a position is never found here.
      return ItemByName(key) != null;
    }

    /// <summary>
    /// Count of Elements in the PlatformGroup
    /// </summary>
    public int Count {
      get { return this.platforms.Count; }
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate,
    /// and returns the first occurrence within the entire PlatformObjectGroup
    /// </summary>
    /// <param name="match">The Delegate that defines the conditions of the element to search for</param>
    /// <returns>The first element that matches the conditions defined by the specified predicate,
    /// if found; otherwise null</returns>
    IPlatformObject IPlatformObjectGroup.Find(Predicate<IPlatformObject> match) {
      // The result depends on HashSet enumeration order, so with several matches the one returned
      // is not fixed by insertion order.
      return platforms.FirstOrDefault(x => match(x));
    }

    /// <summary>
    /// Searches for elements that match the conditions defined by the specified predicate,
    /// and returns a list of all the matching elements
    /// </summary>
    /// <param name="match">The Delegate that defines the conditions of the element to search for</param>
    /// <returns>A list containing all the elements that match the conditions defined by the
    /// specified predicate, if found; otherwise, an empty list</returns>
    IEnumerable<IPlatformObject> IPlatformObjectGroup.FindAll(Predicate<IPlatformObject> match) {
      return this.platforms.Where(x => match(x));
    }

    /// <summary>
    /// Gets the enumerator of the MPMemberPlatforms
    /// </summary>
    public IEnumerator<IPlatformObject> GetEnumerator() {
      // The enumerator walks the live set, so inserting or removing during enumeration makes it
      // throw.
      return this.platforms.GetEnumerator();
    }

    /// <summary>
    /// Inserts a MemberPlatform with Custom Key in the Platform Group
    /// </summary>
    /// <param name="platform">IPlatformObject to Insert</param>
    public void Insert(IPlatformObject platform) {

      // The first member decides the system type of the configuration; later members do not change
      // it, and it is not reset when the set empties.
      if (this.platforms.Count == 0) {
        mpConfiguration.SystemType = platform.ProvidedPlatformType;
        if (this.PlatformTypeChanged != null) {
          // The type change is announced before the member is added, so handlers still see an
          // empty set.
          PlatformTypeChanged(this, new CollectionEventArgs(platform));
        }
      }

      PrepareAddMember(platform);
      // HashSet.Add returns false for a member already present, so a duplicate gets no insert
      // event and keeps its flags.
      if (this.platforms.Add(platform)) {
        IMultiprocessorMember member = platform as IMultiprocessorMember;
        if (member != null) {
          member.IsMpMember = true;
        }

        // FireEvent shields the caller from handler exceptions, so a failing subscriber cannot
        // undo the insert.
        this.FireEvent(this.PlatformInserted, new CollectionEventArgs(platform));
      }
    }

    /// <summary>
    /// Inserts a MemberPlatform with Custom Key in the Platform Group
    /// (Without invoking an Add Child event)
    /// </summary>
    /// <param name="platform"></param>
    void IPlatformObjectGroup.InsertNoAddChildEvent(IPlatformObject platform) {

      // Same type rule as Insert, and the type change event is still raised even though no insert
      // event follows.
      if (this.platforms.Count == 0) {
        mpConfiguration.SystemType = platform.ProvidedPlatformType;

        this.FireEvent(PlatformTypeChanged, new CollectionEventArgs(platform));

      }

      PrepareAddMember(platform);
      if (this.platforms.Add(platform)) {
        IMultiprocessorMember member = platform as IMultiprocessorMember;
        if (member != null) {
          member.IsMpMember = true;
        }
      }
    }

    /// <summary>
    /// Gets or sets the element at the specified key in the PlatformObjectGroup
    /// </summary>
    /// <param name="index">The key of the element which should be returned</param>
    public IPlatformObject Item(object index) {
      IPlatformObject ret = null;
      // Only a string selects lookup by name; any other value is treated as a position.
      TypeCode code = Convert.GetTypeCode(index);
      if (TypeCode.String == code) {
        ret = this.ItemByName((string)index);
      } else {
        try {
          // A value that is no number throws InvalidCastException, and a bad position throws
          // ArgumentOutOfRangeException; both end as null. Position order follows HashSet
          // enumeration.
          ret = this.platforms.ElementAt(Convert.ToInt32(index));
        } catch (InvalidCastException) {
        } catch (ArgumentOutOfRangeException) {
        }
      }
      return ret;
    }

    /// <summary>
    /// Occurs when a new MemberPlatform object is inserted in the PlatformObjectGroup
    /// </summary>
    public event EventHandler<CollectionEventArgs> PlatformInserted;

    /// <summary>
    /// Occurs when a MemberPlatform is removed from the PlatformObjectGroup
    /// </summary>
    public event EventHandler<CollectionEventArgs> PlatformRemoved;

    /// <summary>
    /// Occurs when a PlatformObject of another PlatformType should be inserted.
    /// A PlatformObjectGroup only accepts objects of the same platform type.
    /// </summary>
    public event EventHandler<CollectionEventArgs> PlatformTypeChanged;

    /// <summary>
    /// Occurs when a callback of the IPlatformObjectGroup is requested to set a PlatformObject's
    /// visibility state
    /// </summary>
    public event EventHandler<SetVisibilityEventArgs> SetPlatformVisibility;

    /// <summary>
    /// Occurs when the children of a hierarchical object shall be provided. Currently in the
    /// immediate mode the registered implementation for the IHostInterfaceTestStand interface will
    /// be called.
    /// </summary>
    public event EventHandler<CollectionEventArgs> ChildrenRequested;

    /// <summary>
    /// Removes a PlatformObject from the PlatformObjectGroup
    /// </summary>
    /// <param name="Index">The unique name of the PlatformObject to Remove
    /// or the position of the PlatformObject which should be removed</param>
    /// <returns>returns false if the PlatformObject with the specified key was not found,
    /// otherwise true</returns>
    bool IPlatformObjectGroup.Remove(object Index) {
      // Accepts a name or a position, as Item does.
      IPlatformObject pObj = Item(Index);
      if ((pObj != null) && this.platforms.Remove(pObj)) {
        IMultiprocessorMember member = pObj as IMultiprocessorMember;
        if (member != null) {
          // The member is detached before the event, so handlers see it already outside the
          // multiprocessor.
          member.IsMpMember = false;
          member.ProcessorName = string.Empty;
        }

        this.FireEvent(this.PlatformRemoved, new CollectionEventArgs(pObj));
      }
      // True whenever the object was found, even if the set no longer held it.
      return pObj != null;
    }

    /// <summary>
    /// Removes all platforms from the PlatformObjectGroup
    /// </summary>
    bool IPlatformObjectGroup.RemoveAll() {
      // Events fire before Clear, so handlers still see every member in the set; the members are
      // not disposed, but are detached as in Remove.
      foreach (IPlatformObject pObj in this.platforms) {
        IMultiprocessorMember member = pObj as IMultiprocessorMember;
        if (member != null) {
          member.IsMpMember = false;
          member.ProcessorName = string.Empty;
        }
        this.FireEvent(this.PlatformRemoved, new CollectionEventArgs(pObj));
      }
      this.platforms.Clear();
      return this.platforms.Count == 0;
    }

    /// <summary>
    /// Replaces an existing PlatformObject with a new PlatformObject (Key gets preserved)
    /// </summary>
    /// <param name="key">Key of the PlatformObject to replace (same as the NewPlatform is
    /// inserted) if a platform exists in the specified key.</param>
    /// <param name="NewPlatform">Platform to insert in Platform Collection</param>
    /// <returns>Returns false if a platform does not exist at the specified key,
    /// otherwise true</returns>
    /// <exception cref="ArgumentException">The PlatformObjectGroup already contains a PlatformObject
    /// with the specified key, or the new platform is not valid for this PlatformObjectGroup</exception>
    public bool Replace(string key, IPlatformObject NewPlatform) {
      if (!ContainsKey(key)) {
        return false;
      }

      IPlatformObject ExistingPlatform = ItemByName(key);

      // The old member is removed and disposed before the new one is prepared, so a failure there
      // leaves neither in the set.
      if (platforms.Remove(ExistingPlatform)) {
        FireEvent(PlatformRemoved, new CollectionEventArgs(ExistingPlatform));
        ExistingPlatform.Dispose();

        PrepareAddMember(NewPlatform);

        if (platforms.Add(NewPlatform)) {
          IMultiprocessorMember member = NewPlatform as IMultiprocessorMember;
          if (member != null) {
            member.IsMpMember = true;
          }
          FireEvent(PlatformInserted, new CollectionEventArgs(NewPlatform));
        }
      }
     
      // True once the key was found, whether or not the new platform was added.
      return true;
    }


    /// <summary>
    /// Updating the unique key of an existing PlatformObject is not supported
    /// by the multiprocessor member collection.
    /// </summary>
    /// <param name="ExistingPlatform">The PlatformObject which key should be changed</param>
    /// <param name="NewKey">The new unique key</param>
    bool IPlatformObjectGroup.UpdateKey(IPlatformObject ExistingPlatform, string NewKey) {
      // Keys are the members' PoName values, so they cannot be changed through the group.
      throw new NotSupportedException();
    }

    #endregion IPlatformObjectGroup Members

    #region IPlatformCollection Members

    /// <summary>
    /// Determines whether the collection contains a platform with the specified name
    /// or at the specified position
    /// </summary>
    /// <param name="index">The name or the position of the platform</param>
    public bool Contains(object index) {
      bool ret = false;
      if (index is string) {
        // A null name passes the string test as false and falls to the position branch, where
        // Convert.ToInt32 turns null into 0.
        ret = this.platforms.Any(x => x.PoName.Equals(index as string));
      } else {
        // Convert.ToInt32 throws for values that cannot convert to int, unlike Item, which returns
        // null.
        int position = Convert.ToInt32(index);
        // ElementAtOrDefault gives null for a negative or too large position instead of throwing.
        ret = this.platforms.ElementAtOrDefault(position) != null;
      }
      return ret;
    }

    /// <summary>
    /// Gets the non generic enumerator of the MPMemberPlatforms
    /// </summary>
    IEnumerator IPlatformCollection.GetEnumerator() {
      return new GenericEnumeratorWrapper(this.platforms.GetEnumerator());
    }

    /// <summary>
    /// Gets the platform with the specified name or at the specified position
    /// </summary>
    /// <param name="index">The name or the position of the platform</param>
    ICommonPlatform IPlatformCollection.Item(object index) {
      ICommonPlatform ret = null;
      if (index is string) {
        // Members that do not implement ICommonPlatform come back as null even when the name
        // matches.
        ret = this.platforms.FirstOrDefault(x => x.PoName.Equals(index as string)) as ICommonPlatform;
      } else {
        int position = Convert.ToInt32(index);
        ret = this.platforms.ElementAtOrDefault(position) as ICommonPlatform;
      }
      return ret;
    }

    #endregion IPlatformCollection Members

    /// <summary>
    /// Returns a list of all member platforms that match the specified predicate
    /// </summary>
    /// <param name="match">The Delegate that defines the conditions of the element to search for</param>
    /// <returns>A list of the matching elements; an empty list if no predicate is given</returns>
    public IEnumerable<IPlatformObject> FindAll(Predicate<IPlatformObject> match) {
      // Returns a finished list, so later changes to the set do not change the result, unlike the
      // explicit FindAll.
      List<IPlatformObject> ret = new List<IPlatformObject>();
      if (match != null) {
        foreach (IPlatformObject pObj in this.platforms) {
          if (match(pObj)) {
            ret.Add(pObj);
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Gets the member platforms
    /// </summary>
    public IEnumerable<IPlatformObject> Platforms {
      // Hands out the live set; callers can cast it back and change it without events.
      get { return this.platforms; }
    }

    /// <summary>
    /// Removes and disposes all member platforms
    /// </summary>
    public void Dispose() {
      // The disposed flag makes repeated calls no-ops.
      if (!this.disposed) {
        foreach (IPlatformObject pObj in this.platforms) {
          this.FireEvent(this.PlatformRemoved, new CollectionEventArgs(pObj));
          // Each member gets its removed event before it is disposed, so handlers can still use
          // it.
          pObj.Dispose();
        }
        this.platforms.Clear();
        // The configuration reference is dropped, so a later Insert into an empty set throws
        // NullReferenceException.
        this.mpConfiguration = null;
        this.disposed = true;
      }
    }

    #region Private helper methods
    /// <summary>
    /// Finds a member with a matching name
    /// </summary>
    /// <param name="name">Name of the member to find</param>
    /// <returns>Found Member or null</returns>
    private IPlatformObject ItemByName(string name) {
      // Uses ordinal string equality; the first match in set order wins if names repeat.
      return platforms.FirstOrDefault(x => x.PoName == name);
    }

    /// <summary>
    /// Does the preparation before adding an member
    /// e.g. check for valid object type to add...
    /// </summary>
    /// <param name="MemberToAdd">PlatformObject to Add</param>
    /// <exception cref="ArgumentException">The PlatformObjectGroup already contains a PlatformObject
    /// with the specified key, or the new platform is not valid for this PlatformObjectGroup</exception>
    public void PrepareAddMember(IPlatformObject MemberToAdd) {
      //Note..: Not in use in the MP implementation. In the PHSConfiguration constructor (called by the
      //MPConfiguration constructor) the PHS masters (each a PhsPlatformNG object) become added.
      //
      //Is supposed to become called by the "PlatformObjectCollection" base class which at the moment
      //doesn't inherit but implements "INodeList" explicitly. Therefore and because it isn't used for the MP
      //there exist implemented copies of the code of the most functions and properties in the "MPMemberPlatforms"
      //class.
    }

    #endregion Private helper methods

    #region Event-Helper

    private void FireEvent(EventHandler<CollectionEventArgs> handler, CollectionEventArgs args) {
      if (handler != null) {
        // Each subscriber is called on its own, so one that throws does not stop the others; its
        // exception is swallowed.
        foreach (Delegate d in handler.GetInvocationList()) {
          EventHandler<CollectionEventArgs> eh = (EventHandler<CollectionEventArgs>)d;
          try {
            eh(this, args);
          } catch {
          }
        }
      }
    }

    #endregion Event-Helper
  }
}
