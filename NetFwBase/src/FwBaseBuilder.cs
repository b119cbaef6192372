/*
 * Splits a loaded XML document into two subtrees and exposes what one XmlBaseReader builds from
 * them. The constructor takes the document's first node, treats that node's first child as the
 * paths root and its second child as the markup root, and hands both to the reader. Each property
 * then forwards to the reader on every access. The other classes here are plain data holders, and
 * PathRuleItem nests itself to form a rule tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NetFwBase
{
    public class FwBaseBuilder
    {
        private readonly XmlBaseReader _xmlBaseReader;

        /// <summary>
        /// Positions are taken by node index, not by element name, so the first document node and
        /// its first two child nodes must be elements; a comment in any of those slots fails the
        /// XContainer cast with InvalidCastException.
        /// </summary>
        public FwBaseBuilder(XContainer doc)
        {
            var firstNode = (XContainer)doc.Nodes().ToList()[0];
            var pathsRoot = (XContainer)firstNode.Nodes().ToList()[0];
            var markupRoot = (XContainer)firstNode.Nodes().ToList()[1];
            _xmlBaseReader = new XmlBaseReader(markupRoot, pathsRoot);
        }

        /// <summary>
        /// Every get calls the reader again; no result is stored here.
        /// </summary>
        public Data RulesTree
        {
            get { return _xmlBaseReader.GetRulesTree(); }
        }

        public FwPath DesctiptionTree
        {
            get { return _xmlBaseReader.GetDescriptionTree();}
        }

        public FwPath FullTree
        {
            get { return _xmlBaseReader.GetFullTree(); }
        }
    }

    public class FwPath
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string ReplaceRule { get; set; }
        public List<object> Items { get; set; }
    }

    public class FwParameter
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string ReplaceRule { get; set; }
        public string Description { get; set; }
        public bool AccessRead { get; set; }
        public bool AccessWrite { get; set; }
        public string Type { get; set; }
        public string Values { get; set; }
        public string DefaultValue { get; set; }
        public string ReferenceDescription { get; set; }

        /// <summary>
        /// Copies all ten properties into a new instance; every one is a string or bool, so the
        /// copy shares nothing mutable with the source.
        /// </summary>
        public static FwParameter Dup(FwParameter par)
        {
            return new FwParameter
            {
                Name = par.Name, Title = par.Title, ReplaceRule = par.ReplaceRule, 
                Description = par.Description, AccessRead = par.AccessRead, AccessWrite = par.AccessWrite, 
                Type = par.Type, Values = par.Values, DefaultValue = par.DefaultValue, 
                ReferenceDescription = par.ReferenceDescription
            };
        }
    }

    public class ParameterRule
    {
        public string Name { get; set; }
        public string SearchString { get; set; }
        public List<string> RuleItems { get; set; }
    }

    public class PathRule
    {
        public string Name { get; set; }
        public string SearchString { get; set; }
        public List<PathRuleItem> RuleItems { get; set; }
    }

    /// <summary>
    /// Each rule item can hold child RuleItems, so a PathRule describes a tree of replacement
    /// steps.
    /// </summary>
    public class PathRuleItem
    {
        public string Name { get; set; }
        public string ReplaceString { get; set; }
        public string ReplaceRule { get; set; }
        public List<PathRuleItem> RuleItems { get; set; }
    }
}
