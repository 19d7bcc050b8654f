// Stand-in for the maker's configuration manager: an XML configuration as a tree. An element
// with child elements is a group, and so is a self-closed one (a group emptied by a removal);
// any other element is a field. Attributes survive a load and save.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace LORRIVEX.Utils.ConfigManager2
{
    public enum ConfigurationItemTypes
    {
        Group,
        Field
    }

    /// <summary>
    /// A field; its display name is its name attribute, else its element name.
    /// </summary>
    public class ConfigurationItemInfo
    {
        private string _displayName;
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        protected ConfigurationItemInfo()
        {
        }

        public ConfigurationItemInfo(XmlNode node)
        {
            ReadElement(node);
            Type = ConfigurationItemTypes.Field;
            Value = node.InnerText;
        }

        public string ElementName { get; set; }
        public ConfigurationItemTypes Type { get; set; }
        public ConfigurationGroupInfo ParentItem { get; set; }
        public string Value { get; set; }

        public virtual string DisplayName
        {
            get { return _displayName ?? ElementName; }
            set { _displayName = value; }
        }

        protected void ReadElement(XmlNode node)
        {
            ElementName = node.Name;
            if (node.Attributes == null)
            {
                return;
            }

            foreach (XmlAttribute attribute in node.Attributes)
            {
                _attributes.Add(new KeyValuePair<string, string>(attribute.Name, attribute.Value));
                if (attribute.Name == "name")
                {
                    _displayName = attribute.Value;
                }
            }
        }

        internal virtual XmlElement ToXml(XmlDocument document)
        {
            var element = document.CreateElement(ElementName);
            foreach (var attribute in _attributes)
            {
                element.SetAttribute(attribute.Key, attribute.Value);
            }
            if (Type == ConfigurationItemTypes.Field)
            {
                // An empty field keeps its end tag, so that it loads as a field again.
                element.InnerText = Value ?? "";
                element.IsEmpty = false;
            }
            return element;
        }
    }

    /// <summary>
    /// A group whose element name has a mask shows the mask, each {X} replaced by the value of its
    /// field named X.
    /// </summary>
    public class ConfigurationGroupInfo : ConfigurationItemInfo
    {
        public static Dictionary<string, string> DisplayNameMasks { get; set; } = new Dictionary<string, string>();

        public ConfigurationGroupInfo()
        {
            Type = ConfigurationItemTypes.Group;
            ChildNodes = new List<ConfigurationItemInfo>();
        }

        internal ConfigurationGroupInfo(XmlElement element) : this()
        {
            ReadElement(element);
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                var node = child.ChildNodes.OfType<XmlElement>().Any() || child.IsEmpty ? new ConfigurationGroupInfo(child) : new ConfigurationItemInfo(child);
                AddFieldNode(node);
            }
        }

        public List<ConfigurationItemInfo> ChildNodes { get; private set; }

        public IEnumerable<ConfigurationGroupInfo> Groups
        {
            get { return ChildNodes.OfType<ConfigurationGroupInfo>(); }
        }

        public IEnumerable<ConfigurationItemInfo> Fields
        {
            get { return ChildNodes.Where(x => x.Type == ConfigurationItemTypes.Field); }
        }

        public override string DisplayName
        {
            get
            {
                string mask;
                if (ElementName == null || !DisplayNameMasks.TryGetValue(ElementName, out mask))
                {
                    return base.DisplayName;
                }

                return Regex.Replace(mask, @"\{([^}]*)\}", match => Fields.Where(x => x.DisplayName == match.Groups[1].Value).Select(x => x.Value).FirstOrDefault());
            }
            set { base.DisplayName = value; }
        }

        public void AddFieldNode(ConfigurationItemInfo item)
        {
            item.ParentItem = this;
            ChildNodes.Add(item);
        }

        internal override XmlElement ToXml(XmlDocument document)
        {
            var element = base.ToXml(document);
            foreach (var child in ChildNodes)
            {
                element.AppendChild(child.ToXml(document));
            }
            return element;
        }
    }

    /// <summary>
    /// Holds the tree of one configuration; the root element is always a group.
    /// </summary>
    public class ConfigManager
    {
        public ConfigurationGroupInfo RootNode { get; private set; }

        public void Load(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            RootNode = new ConfigurationGroupInfo(document.DocumentElement);
        }

        public void Clear()
        {
            RootNode = null;
        }

        /// <summary>
        /// The tree as XML text; empty without a tree.
        /// </summary>
        public string GetXml()
        {
            if (RootNode == null)
            {
                return string.Empty;
            }

            var document = new XmlDocument();
            document.AppendChild(RootNode.ToXml(document));
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                document.Save(writer);
            }
            return text.ToString();
        }

        public void AddCategory(ConfigurationGroupInfo parent, ConfigurationGroupInfo group)
        {
            parent.AddFieldNode(group);
        }

        public void RemoveCategory(ConfigurationGroupInfo group)
        {
            if (group.ParentItem != null)
            {
                group.ParentItem.ChildNodes.Remove(group);
            }
        }
    }
}
