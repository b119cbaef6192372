/*
 * Builds object trees from two XML containers: one of Path and Parameter elements, one of
 * ReplaceParameter and ReplacePath rules. GetDescriptionTree returns the raw parameter tree,
 * sorted. GetFullTree also parses the rules, splits them into parameter rules and path rules, and
 * hands them with the raw nodes to XmlBaseReplacer for expansion before sorting. GetRulesTree
 * returns the parsed rules in a Data object. A missing attribute or child element reads as an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
namespace NetFwBase
{
	internal class XmlBaseReader
	{
		private readonly XContainer _xParameters;
		private readonly XContainer _xRules;

		/// <summary>
		/// Lists exposed through GetRulesTree. GetRulesNodes replaces both with new lists on each
		/// call, so a returned Data keeps the lists from the parse that produced it.
		/// </summary>
		private List<object> _parRules = new List<object>();
		private List<object> _pathRules = new List<object>();

		public static object Logger { get; private set; }
		public XmlBaseReader( XContainer parameters, XContainer rules )
		{
			_xParameters = parameters;
			_xRules = rules;
		}
		public Data GetRulesTree( )
		{
			GetRulesNodes( _xRules );
			return new Data { PathRules = _pathRules, ParRules = _parRules };
		}
		public FwPath GetDescriptionTree( )
		{
			var tree = new FwPath { Items = GetBaseNodes( _xParameters ) };
			Sort( tree );
			return tree;
		}
		/// <summary>
		/// Rules come back as one mixed list and are split by runtime type. Only the rules, not the
		/// raw nodes, go to the replacer's constructor.
		/// </summary>
		public FwPath GetFullTree( )
		{
			var baseNodes = GetBaseNodes( _xParameters );
			var rulesNodes = GetRulesNodes( _xRules );
			var parRules = new List<ParameterRule>( );
			var pathRules = new List<PathRule>( );
			foreach ( var rulesNode in rulesNodes )
			{
				if ( rulesNode is ParameterRule )
				{
					parRules.Add( ( ParameterRule )rulesNode );
				}
				if ( rulesNode is PathRule )
				{
					pathRules.Add( ( PathRule )rulesNode );
				}
			}
			var replacer = new XmlBaseReplacer( parRules, pathRules );
			var replacedTree = replacer.Replace( baseNodes );
			var fwPath = new FwPath { Items = replacedTree };
			Sort( fwPath );
			return fwPath;
		}

		/// <summary>
		/// The foreach cast requires every child of rules to be an element, and elements with other
		/// names are ignored. A ParameterRule's items are the Name attributes of its Parameter
		/// children. A PathRule's items are its Path children, parsed recursively.
		/// </summary>
		private List<object> GetRulesNodes( XContainer rules )
		{
			_parRules = new List<object>( );
			_pathRules = new List<object>( );
			var rulesNodes = new List<object>( );
			var originRules = rules.Nodes( ).ToList( );
			foreach ( XElement originRule in originRules )
			{
				if ( originRule.Name.ToString() == "ReplaceParameter" )
				{
					var parRuleName = GetNodeAttribute( originRule, "Name" );
					var parSearchString =  GetNodeAttribute( originRule, "SearchString" );
					var parRuleItems = originRule.Nodes( ).ToList( ).Cast<XElement>( ).Where( parameterRule => parameterRule.Name == "Parameter" ).Select( 
						parameterRule => GetNodeAttribute( parameterRule, "Name" ) ).ToList( );
					var parRuleObj = new ParameterRule { Name = parRuleName, SearchString = parSearchString, RuleItems = parRuleItems };
					rulesNodes.Add( parRuleObj );
					_parRules.Add( parRuleObj );
				}

				if ( originRule.Name.ToString( ) == "ReplacePath" )
				{
					var pathRuleName = GetNodeAttribute( originRule, "Name" );
					var pathSearchString = GetNodeAttribute( originRule, "SearchString" );
					var paRuleItems = originRule.Nodes( ).ToList( ).Cast<XElement>( ).Where( parameterRule => parameterRule.Name == "Path" ).Select(
						parameterRule => GetPathRuleItem( parameterRule ) ).ToList( );
					var pathRuleObj = new PathRule { Name = pathRuleName, SearchString = pathSearchString, RuleItems = paRuleItems };
					rulesNodes.Add( pathRuleObj );
					_pathRules.Add( pathRuleObj );
				}
			}
			return rulesNodes;
		}

		/// <summary>
		/// Builds a PathRuleItem tree depth first from nested Path elements. A Path with no Path
		/// children gets an empty RuleItems list, which BuildPathByRule treats as a leaf.
		/// </summary>
		private static PathRuleItem GetPathRuleItem( XElement parameterRule )
		{
			var pathRuleItem = new PathRuleItem
					{
						Name = GetNodeAttribute( parameterRule, "Name" ),
						ReplaceString = GetNodeAttribute( parameterRule, "ReplaceString" ),
						ReplaceRule = GetNodeAttribute( parameterRule, "ReplaseRule" ),
						RuleItems = new List<PathRuleItem>( )
					};
			foreach ( var pathRuleItemSub in parameterRule.Nodes( ).ToList( ).Cast<XElement>( ).Where( ruleItem => ruleItem.Name == "Path" ).Select(
				ruleItem => GetPathRuleItem( ruleItem ) ) )
			{
				pathRuleItem.RuleItems.Add( pathRuleItemSub );
			}
			return pathRuleItem;
		}

		/// <summary>
		/// Maps Path elements to FwPath (recursively) and Parameter elements to FwParameter,
		/// keeping document order and skipping other names. A non-element child node makes the cast
		/// throw.
		/// </summary>
		private static List<object> GetBaseNodes( XContainer nodes )
		{
			var baseNodes = new List<object>( );
			var originNodes = nodes.Nodes( ).ToList( );
			foreach ( XElement originNode in originNodes )
			{
				switch ( originNode.Name.ToString( ) )
				{
					case "Path":
						baseNodes.Add( GetPathFromNode( originNode ) );
						break;
					case "Parameter":
						var parameter = GetParameterFromNode( originNode );
						baseNodes.Add( parameter );
						break;
				}
			}
			return baseNodes;
		}

		/// <summary>
		/// Title and Name both come from the Name attribute, so a path's sort key and merge key
		/// equal its name.
		/// </summary>
		private static FwPath GetPathFromNode( XElement node )
		{
			var pathName = GetNodeAttribute( node, "Name" );
			return new FwPath
				{
					Title = pathName,
					Name = pathName,
					ReplaceRule = GetNodeAttribute( node, "ReplaceRule" ),
					Items = GetBaseNodes( node )
				};
		}

		/// <summary>
		/// Title comes from PathName and Name from Name. Sorting therefore uses PathName, while
		/// rule rewriting acts on Name.
		/// </summary>
		private static FwParameter GetParameterFromNode( XElement node )
		{
			var pathName = GetNodeAttribute( node, "PathName" );
			var paramName = GetNodeAttribute( node, "Name" );
			var fwParam = new FwParameter
			{
				Title = pathName,
				Name = paramName,
				ReplaceRule = GetNodeAttribute( node, "ReplaceRule" ),
				Description = GetNodeElement( node, "Description" )
			};

			// When Access is present, Read and Write must each parse as true or false. A missing
			// attribute yields an empty string, and Boolean.Parse then throws FormatException.
			// Without Access, the flags keep their defaults.
			var accessNode = node.Element( "Access" );
			if ( accessNode != null )
			{
	            fwParam.AccessRead = Boolean.Parse( GetNodeAttribute( accessNode, "Read" ) );
	            fwParam.AccessWrite = Boolean.Parse( GetNodeAttribute( accessNode, "Write" ) );
			}
			fwParam.Type = GetNodeElement( node, "Type" );
			fwParam.Values = GetNodeElement( node, "Values" );
			fwParam.DefaultValue = GetNodeElement( node, "DefaultValue" );
			fwParam.ReferenceDescription = GetNodeElement( node, "ReferenceDescription" );
			return fwParam;
		}
		public static string GetNodeAttribute( XElement element, string attribute )
		{
			var value = "";
			var xAttribute = element.Attribute( attribute );
			if ( xAttribute != null )
				value = xAttribute.Value;
			return value;
		}
		/// <summary>
		/// Returns the first child element with that name, whose Value concatenates all its
		/// descendant text, or an empty string if it is absent.
		/// </summary>
		public static string GetNodeElement( XContainer element, string elenment )
		{
			var value = "";
			var xElement = element.Element( elenment );
			if ( xElement != null )
				value = xElement.Value;
			return value;
		}

		/// <summary>
		/// Sorts a path's items by Title and recurses into child paths. A path whose Name is in
		/// Constants.NotSortParams keeps its order, and the recursion stops there, so its whole
		/// subtree stays unsorted.
		/// </summary>
		private static void Sort( FwPath path )
		{
			if ( path == null )
			{
				return;
			}
			if ( Constants.NotSortParams.Contains( path.Name ) )
			{
				return;
			}
			path.Items.Sort( ( s1, s2 ) =>
			{
				// Any item that is not an FwParameter is cast to FwPath.
				var s1Title = s1 is FwParameter ? ( ( FwParameter )s1 ).Title : ( ( FwPath )s1 ).Title;
				var s2Title = s2 is FwParameter ? ( ( FwParameter )s2 ).Title : ( ( FwPath )s2 ).Title;

				try
				{
					int val1, val2;
					// Two integer titles compare numerically, so "9" sorts before "10". Any other
					// pair uses string comparison.
					if ( int.TryParse( s1Title, out val1 ) && int.TryParse( s2Title, out val2) )
					{
						return val1.CompareTo( val2 );
					}
				}
				catch ( System.Exception ){}
				return s1Title.CompareTo( s2Title );
			} );
			foreach ( var val in path.Items.OfType<FwPath>( ) )
			{
				Sort( val );
			}
		}
	}
	public class Data
	{
		/// <summary>
		/// Untyped lists holding PathRule and ParameterRule objects respectively.
		/// </summary>
		public List<object> PathRules;
		public List<object> ParRules;
	}
}
