/*
 * Builds the hardware node subtree of a multiprocessor platform and keeps it in step with the
 * platforms that belong to it. CreateSubNodes puts either a network node or an MP system node
 * under an "Interface" node, and an MP system node under a "Net" node, then recurses into the new
 * node. The MP system node reads its name, type and description through delegates on the owning
 * platform whenever it is asked. UpdateMPMemberTrees replaces the children of the nodes named
 * after the owning platform with one node from each member platform's tree. Every insertion goes
 * through InsertHardwareNode, which registers the "ProcessorBoard" node properties with the shared
 * xmlParser if they are missing and sets a dispose handler that detaches the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.PlatformManagement.PlatformObjects;
using System.Collections;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.PlatformObjects.Utils;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;

namespace torneTec.PlatformManagement.Platforms
{
    internal class MPHardwareNodesBuilder : HardwareNodesBuilder
    {
        public MPHardwareNodesBuilder(IPlatformObject platform, PlatformXmlParser xmlParser, 
                                        Func<string, string> uniqueStringGetter, 
                                        Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler, 
                                        EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler)
            : base(platform, xmlParser, uniqueStringGetter, modifyHandler, propertiesUpdatedHandler)
        {
        }

        protected override void CreateSubNodes(SimpleHardwareNode parent)
        {
            SimpleHardwareNode curNode = null;
            // Types other than "Interface" and "Net" get no children. The MP node's type getter
            // yields "MpSystem", which matches no case, so the recursion stops below it.
            switch (parent.HardwareType)
            {
                case "Interface":
                    // Which child goes under an interface depends on the base class's network
                    // check: a network connection gets a net node and later an MP node under it,
                    // otherwise the MP node goes directly under the interface.
                    if (base.IsNetworkConnection())
                    {
                        curNode = CreateNetNode();
                    }
                    else
                    {
                        curNode = CreateMpNode();
                    }
                    InsertHardwareNode(curNode, parent);
                    CreateSubNodes(curNode);
                    break;
                case "Net":
                    curNode = CreateMpNode();
                    InsertHardwareNode(curNode, parent);
                    CreateSubNodes(curNode);
                    break;
            }
        }

        private SimpleHardwareNode CreateMpNode()
        {
            AdvancedHardwareNode<IPlatformObject> advancedNode;
            // The property lookup returns a platform information value only when the platform
            // holds it. Unknown property names and missing information both give null.
            advancedNode = AdvancedHardwareNodeFactory<IPlatformObject>.GetNew(NewId(), OwnerPlatform as IHardwareTree,
              modifyHandler,
              prop =>
              {
                  IPlatformInformation info = OwnerPlatform as IPlatformInformation;
                  switch (prop)
                  {
                      case "GigalinkTopology":
                          if (info.HasPlatformInformation(PlatformInformation.GigalinkTopology))
                          {
                              return info.GetPlatformInformation(PlatformInformation.GigalinkTopology);
                          }
                          break;
                      case "PlatformName":
                          if (info.HasPlatformInformation(PlatformInformation.Name))
                          {
                              return info.GetPlatformInformation(PlatformInformation.Name);
                          }
                          break;
                      case "PlatformType":
                          if (info.HasPlatformInformation(PlatformInformation.PlatformType))
                          {
                              return info.GetPlatformInformation(PlatformInformation.PlatformType);
                          }
                          break;
                  }
                  return null;
              },
              propertiesUpdatedHandler,
              OwnerPlatform);
            advancedNode.HardwareTypeGetter = delegate (IPlatformObject po)
            {
                return "MpSystem";
            };
            advancedNode.DsNumberGetter = delegate (IPlatformObject po)
            {
                // Lower-cases the name of the platform's provided type enum value.
                return po.ProvidedPlatformType.ToString().ToLower();
            };
            advancedNode.NameGetter = delegate (IPlatformObject po)
            {
                return po.PoName;
            };
            advancedNode.DescriptionGetter = delegate (IPlatformObject po)
            {
                // Gives an empty string when the platform has no information interface. It gives
                // null when the stored type value is not a string.
                string desc = string.Empty;
                IPlatformInformation info = po as IPlatformInformation;
                if (null != info)
                {
                    desc = info.GetPlatformInformation(PlatformInformation.PlatformType) as string;
                }
                return desc;
            };
            return advancedNode;
        }

        public void UpdateMPMemberTrees(IHardwareTree currentTree)
        {
            IPlatformObjectGroup members = (OwnerPlatform as IMPConfiguration).Platforms;
            NodeProperties nodeProperties;
            // The loop runs at most once, so only the first member is read. If "ProcessorBoard"
            // properties are already known, nothing is added; otherwise the first member's node
            // definitions are registered. An empty member group skips this step.
            foreach (IPlatformObject member in members)
            {
                if (xmlParser.GetNodeProperties("ProcessorBoard", out nodeProperties))
                {
                    break;
                }
                xmlParser.AddNodeProperties((member as BasePlatformNG).PlatformNodes);
                break;
            }

            IEnumerable<IHardwareNode> parents = currentTree.FindNodes(x => x.Name == OwnerPlatform.PoName);
            foreach (SimpleHardwareNode parent in parents)
            {
                // Children is read again on each pass, so no item is removed from a sequence that
                // is still being enumerated.
                while (parent.Children.Count() > 0)
                {
                    parent.Remove(parent.Children.First());
                }
                foreach (IPlatformObject member in members)
                {
                    IHardwareTree memberTree = (IHardwareTree)member;
                    // First throws when a member tree has no "ProcessorBoard" or "Net" node. The
                    // parent gets one child per member, in member order.
                    IEnumerable<IHardwareNode> children = memberTree.FindNodes(
                        x => (x.HardwareType == "ProcessorBoard" || x.HardwareType == "Net"));
                    parent.Add(children.First() as SimpleHardwareNode);
                }
            }
            // Built Hardware tree is flat so no recursion needed
        }

        public override void InsertHardwareNode(SimpleHardwareNode node, SimpleHardwareNode parent)
        {
            IHardwareTree tree = node.HardwareTree;
            NodeProperties nodeProperties;
            // The check keeps repeated insertions from registering the same properties again. The
            // definitions come from the tree that owns the node being inserted.
            if (!xmlParser.GetNodeProperties("ProcessorBoard", out nodeProperties))
            {
                xmlParser.AddNodeProperties((tree as BasePlatformNG).PlatformNodes);
            }
            // The handler captures the parent given at insertion time. The equality test ignores
            // notifications about other nodes.
            node.DisposedHandlerGetter = delegate (IHardwareNode hwNode)
            {
                if (object.Equals(hwNode, node))
                {
                    RemoveHardwareNode(node, parent);
                }
            };
            base.InsertHardwareNode(node, parent);
        }

        public void RemoveHardwareNode(SimpleHardwareNode node, SimpleHardwareNode parent)
        {
            parent.Remove(node);
        }
        /// <summary>
        /// There is no routine provided because no nested sub tree is avaliable and there is no instantiable
        /// source code avaliable
        /// </summary>
        /// <param name="startNode"></param>
        public override void RefreshHardwareNodes(IHardwareNode startNode)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
