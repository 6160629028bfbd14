// Stand-in for the host framework's hardware tree (nodes, node properties, node builder), its node
// definition and support-info parser, and the platform-node tree that the host shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Foundation.HardwareNodes;
using torneTec.PlatformManagement.Foundation.PlatformNodes;
using torneTec.PlatformManagement.PlatformObjects.HardwareNodes;
using torneTec.PlatformManagement.PlatformObjects.Utils;

namespace torneTec.PlatformManagement.Foundation.HardwareNodes
{
    public interface IHardwareProperty
    {
        object Value { get; }
        IFormatProvider FormatProvider { get; }
    }

    public interface IHardwareProperties
    {
        IHardwareProperty GetProperty(string name);
        void UpdateProperties(IEnumerable<string> names);
    }

    public class HardwareProperty : IHardwareProperty, IFormattable
    {
        public HardwareProperty(object value, IFormatProvider formatProvider)
        {
            Value = value;
            FormatProvider = formatProvider ?? System.Globalization.CultureInfo.InvariantCulture;
        }

        public object Value { get; private set; }
        public IFormatProvider FormatProvider { get; private set; }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            IFormattable formattable = Value as IFormattable;
            return formattable != null ? formattable.ToString(format, formatProvider) : Convert.ToString(Value, formatProvider);
        }

        public override string ToString() { return ToString(null, FormatProvider); }
    }

    public static class HardwarePropertyFactory
    {
        public static IHardwareProperty GetNew(object value, IFormatProvider formatProvider)
        {
            return new HardwareProperty(value, formatProvider);
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.HardwareNodes
{
    public enum HardareNodeModifyReason { Added, Removed }

    public class PropertiesUpdatedEventArgs : EventArgs
    {
        public PropertiesUpdatedEventArgs(IEnumerable<string> names) { Names = names.ToList(); }
        public IList<string> Names { get; private set; }
    }

    public class SimpleHardwareNode : IHardwareNode, IHardwareProperties, IDisposable
    {
        private readonly List<SimpleHardwareNode> children = new List<SimpleHardwareNode>();
        private readonly Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler;
        private readonly Func<string, object> propertyGetter;
        private readonly EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler;

        public SimpleHardwareNode(int id, IHardwareTree tree, string hardwareType, string name,
            Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler, Func<string, object> propertyGetter,
            EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler)
        {
            Id = id;
            HardwareTree = tree;
            this.hardwareType = hardwareType;
            this.name = name;
            this.modifyHandler = modifyHandler;
            this.propertyGetter = propertyGetter;
            this.propertiesUpdatedHandler = propertiesUpdatedHandler;
        }

        private readonly string hardwareType;
        private readonly string name;

        public int Id { get; private set; }
        /// <summary>Orders nodes of one kind in the platform-node tree (a multi-core board's serial).</summary>
        public int MergeId { get; set; }
        public string DsNumber { get; set; }
        public virtual string HardwareType { get { return hardwareType; } }
        public virtual string Name { get { return name; } }
        public virtual string DSNumber { get { return DsNumber ?? string.Empty; } }
        public virtual string Description { get { return string.Empty; } }
        public IHardwareNode Parent { get; private set; }
        public IHardwareTree HardwareTree { get; private set; }
        public IEnumerable<IHardwareNode> Children { get { return children.ToList(); } }
        public Action<IHardwareNode> DisposedHandlerGetter { get; set; }

        public void Add(SimpleHardwareNode node)
        {
            children.Add(node);
            node.Parent = this;
            if (modifyHandler != null)
            {
                modifyHandler(HardareNodeModifyReason.Added, node, this);
            }
        }

        public void Remove(IHardwareNode node)
        {
            SimpleHardwareNode child = node as SimpleHardwareNode;
            if (child != null && children.Remove(child))
            {
                if (child.Parent == this)
                {
                    child.Parent = null;
                }
                if (modifyHandler != null)
                {
                    modifyHandler(HardareNodeModifyReason.Removed, child, this);
                }
            }
        }

        /// <summary>This node and every node below it, depth first.</summary>
        public IEnumerable<SimpleHardwareNode> SelfAndDescendants()
        {
            yield return this;
            foreach (SimpleHardwareNode child in children.ToList())
            {
                foreach (SimpleHardwareNode node in child.SelfAndDescendants())
                {
                    yield return node;
                }
            }
        }

        public IHardwareProperty GetProperty(string propertyName)
        {
            object value = propertyGetter != null ? propertyGetter(propertyName) : null;
            return value == null ? null : HardwarePropertyFactory.GetNew(value, null);
        }

        public void UpdateProperties(IEnumerable<string> names)
        {
            if (propertiesUpdatedHandler != null)
            {
                propertiesUpdatedHandler(this, new PropertiesUpdatedEventArgs(names));
            }
        }

        public void Dispose()
        {
            if (DisposedHandlerGetter != null)
            {
                DisposedHandlerGetter(this);
            }
        }

        public override string ToString() { return HardwareType + " " + Name; }
    }

    /// <summary>A node whose type, name, DS number and description come from its owner.</summary>
    public class AdvancedHardwareNode<T> : SimpleHardwareNode
    {
        public AdvancedHardwareNode(int id, IHardwareTree tree, Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler,
            Func<string, object> propertyGetter, EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler, T owner)
            : base(id, tree, null, null, modifyHandler, propertyGetter, propertiesUpdatedHandler)
        {
            Owner = owner;
        }

        public T Owner { get; private set; }
        public Func<T, string> HardwareTypeGetter { get; set; }
        public Func<T, string> DsNumberGetter { get; set; }
        public Func<T, string> NameGetter { get; set; }
        public Func<T, string> DescriptionGetter { get; set; }

        public override string HardwareType { get { return HardwareTypeGetter == null ? null : HardwareTypeGetter(Owner); } }
        public override string Name { get { return NameGetter == null ? null : NameGetter(Owner); } }
        public override string DSNumber { get { return DsNumberGetter == null ? null : DsNumberGetter(Owner); } }
        public override string Description { get { return DescriptionGetter == null ? null : DescriptionGetter(Owner); } }
    }

    public static class AdvancedHardwareNodeFactory<T>
    {
        public static AdvancedHardwareNode<T> GetNew(int id, IHardwareTree tree, Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler,
            Func<string, object> propertyGetter, EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler, T owner)
        {
            return new AdvancedHardwareNode<T>(id, tree, modifyHandler, propertyGetter, propertiesUpdatedHandler, owner);
        }
    }

    /// <summary>Builds a platform's hardware tree below its "Interface" root node.</summary>
    public class HardwareNodesBuilder : IDisposable
    {
        private int lastId;
        protected readonly PlatformXmlParser xmlParser;
        protected readonly Func<string, string> uniqueStringGetter;
        protected readonly Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler;
        protected readonly EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler;

        public HardwareNodesBuilder(IPlatformObject platform, PlatformXmlParser xmlParser, Func<string, string> uniqueStringGetter,
            Func<HardareNodeModifyReason, IHardwareNode, object, bool> modifyHandler, EventHandler<PropertiesUpdatedEventArgs> propertiesUpdatedHandler)
        {
            OwnerPlatform = platform;
            this.xmlParser = xmlParser;
            this.uniqueStringGetter = uniqueStringGetter;
            this.modifyHandler = modifyHandler;
            this.propertiesUpdatedHandler = propertiesUpdatedHandler;
        }

        public IPlatformObject OwnerPlatform { get; private set; }

        public SimpleHardwareNode CreateTree()
        {
            SimpleHardwareNode root = NewNode("Interface", OwnerPlatform.PoName + " Interface", null);
            CreateSubNodes(root);
            return root;
        }

        protected virtual void CreateSubNodes(SimpleHardwareNode parent) { }

        protected int NewId() { return ++lastId; }

        protected SimpleHardwareNode NewNode(string hardwareType, string name, Func<string, object> propertyGetter)
        {
            return new SimpleHardwareNode(NewId(), OwnerPlatform as IHardwareTree, hardwareType, uniqueStringGetter(name),
                modifyHandler, propertyGetter, propertiesUpdatedHandler);
        }

        protected bool IsNetworkConnection()
        {
            IPlatformInformation info = OwnerPlatform as IPlatformInformation;
            return info != null && info.HasPlatformInformation(PlatformInformation.ConnectionType)
                && Equals(info.GetPlatformInformation(PlatformInformation.ConnectionType), ConnectionType.Network);
        }

        protected SimpleHardwareNode CreateNetNode() { return NewNode("Net", "Net", null); }

        public virtual void InsertHardwareNode(SimpleHardwareNode node, SimpleHardwareNode parent) { parent.Add(node); }

        public virtual void RefreshHardwareNodes(IHardwareNode startNode) { }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Utils
{
    /// <summary>The properties that a node-definition XML gives one node type.</summary>
    public class NodeProperties
    {
        public NodeProperties(string type, IEnumerable<string> names) { Type = type; Names = names.ToList(); }
        public string Type { get; private set; }
        public IList<string> Names { get; private set; }
    }

    public class SupportInfoProperty
    {
        public SupportInfoProperty(string name, string format) { Name = name; Format = format; }
        public string Name { get; private set; }
        public string Format { get; private set; }
    }

    /// <summary>
    /// Parses node definitions (&lt;Node Type=".."&gt;&lt;Property Name=".."/&gt;) and support-info
    /// definitions (&lt;Board DSNumber=".."&gt;&lt;Property Name=".." Format=".."/&gt;).
    /// </summary>
    public class PlatformXmlParser
    {
        private readonly XmlDocument document = new XmlDocument();
        private readonly Dictionary<string, NodeProperties> nodeProperties = new Dictionary<string, NodeProperties>();

        public PlatformXmlParser(string xml)
        {
            document.LoadXml(xml);
            AddNodeProperties(document);
        }

        public bool GetNodeProperties(string nodeType, out NodeProperties properties)
        {
            return nodeProperties.TryGetValue(nodeType, out properties);
        }

        public void AddNodeProperties(string xml)
        {
            XmlDocument nodes = new XmlDocument();
            nodes.LoadXml(xml);
            AddNodeProperties(nodes);
        }

        private void AddNodeProperties(XmlDocument nodes)
        {
            foreach (XmlElement node in nodes.SelectNodes("//Node"))
            {
                nodeProperties[node.GetAttribute("Type")] = new NodeProperties(node.GetAttribute("Type"),
                    node.SelectNodes("Property").Cast<XmlElement>().Select(p => p.GetAttribute("Name")));
            }
        }

        public IEnumerable<SupportInfoProperty> GetSupportInfoProperties(string dsNumber)
        {
            XmlElement board = document.SelectNodes("//Board").Cast<XmlElement>()
                .FirstOrDefault(b => string.Equals(b.GetAttribute("DSNumber"), dsNumber, StringComparison.OrdinalIgnoreCase));
            if (board == null)
            {
                return null;
            }
            return board.SelectNodes("Property").Cast<XmlElement>()
                .Select(p => new SupportInfoProperty(p.GetAttribute("Name"), p.HasAttribute("Format") ? p.GetAttribute("Format") : "{0}")).ToList();
        }
    }

    /// <summary>Writes nodes with the support-info properties of their DS number.</summary>
    public static class SupportInfoSerializer
    {
        public static void Serialize(PlatformXmlParser parser, IEnumerable<IHardwareNode> nodes, XmlNode parentNode, bool recursive)
        {
            foreach (IHardwareNode node in nodes)
            {
                XmlNode element = parentNode.OwnerDocument.CreateElement(node.HardwareType.ToUpperInvariant());
                XmlNode name = parentNode.OwnerDocument.CreateElement("Name");
                name.InnerText = node.Name;
                element.AppendChild(name);
                foreach (SupportInfoProperty property in parser.GetSupportInfoProperties(node.DSNumber) ?? new SupportInfoProperty[0])
                {
                    IHardwareProperty value = ((IHardwareProperties)node).GetProperty(property.Name);
                    if (value != null)
                    {
                        XmlNode sub = parentNode.OwnerDocument.CreateElement(property.Name);
                        sub.InnerText = string.Format(value.FormatProvider, property.Format, value).Trim();
                        element.AppendChild(sub);
                    }
                }
                if (recursive)
                {
                    Serialize(parser, ((SimpleHardwareNode)node).Children, element, true);
                }
                parentNode.AppendChild(element);
            }
        }
    }

    /// <summary>Builds the platform-node tree that the host shows from the owner's hardware tree.</summary>
    public class PlatformNodesBuilder
    {
        private readonly BasePlatformNG owner;
        private readonly PlatformXmlParser xmlParser;

        public PlatformNodesBuilder(BasePlatformNG owner, IFeatureManager featureManager, PlatformXmlParser xmlParser, string platformNodes)
        {
            this.owner = owner;
            this.xmlParser = xmlParser;
            xmlParser.AddNodeProperties(platformNodes);
        }

        public IPlatformNode Build(IHardwareNode hardwareNode)
        {
            NodeProperties properties;
            xmlParser.GetNodeProperties(hardwareNode.HardwareType, out properties);
            SimpleHardwareNode simple = hardwareNode as SimpleHardwareNode;
            PlatformNode<IHardwareNode> node = new PlatformNode<IHardwareNode>(hardwareNode, hardwareNode.HardwareType, hardwareNode.Name,
                simple == null ? 0 : simple.MergeId, properties == null ? new string[0] : properties.Names);
            IEnumerable<IPlatformNode> children = simple == null ? new List<IPlatformNode>() : simple.Children.Select(Build).ToList();
            node.Children = owner.ChildNodesSorter(node, children).ToList();
            return node;
        }
    }
}

namespace torneTec.PlatformManagement.Foundation.PlatformNodes
{
    public delegate IEnumerable<T> ChildNodesSort<T>(T parent, IEnumerable<T> children);

    public interface IPlatformNode
    {
        string Type { get; }
        string Name { get; }
        IEnumerable<IPlatformNode> Children { get; }
        IEnumerable<string> PropertyNames { get; }
    }

    public class PlatformNode<T> : IPlatformNode
    {
        public PlatformNode(T item, string type, string name, int mergeId, IEnumerable<string> propertyNames)
        {
            Item = item;
            Type = type;
            Name = name;
            MergeId = mergeId;
            PropertyNames = propertyNames.ToList();
            Children = new IPlatformNode[0];
        }

        public T Item { get; private set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public int MergeId { get; private set; }
        public IEnumerable<string> PropertyNames { get; private set; }
        public IEnumerable<IPlatformNode> Children { get; set; }
    }
}
