/*
 * Expands templated nodes of a parameter tree using named rules. ReplaceRec first swaps each
 * parameter carrying a ReplaceRule for copies built from the matching ParameterRule.
 * ReplacePathSearch then expands each path carrying a ReplaceRule into the structure built by
 * BuildPathByRule, and MergePath folds child paths with equal titles together. A generated path
 * with its own ReplaceRule is expanded again through ReplacePath.
 */
using System.Collections.Generic;
using System.Linq;
namespace NetFwBase
{
	internal class XmlBaseReplacer
	{
		private readonly List<ParameterRule> _parRules;
		private readonly List<PathRule> _pathRules;
		public XmlBaseReplacer( List<ParameterRule> parRules, List<PathRule> pathRules )
		{
			_parRules = parRules;
			_pathRules = pathRules;
		}
		/// <summary>
		/// Only top-level paths pass through ReplacePathSearch and MergePath here. Nested ones are
		/// handled by those methods' own recursion, and top-level parameters are already expanded
		/// by ReplaceRec.
		/// </summary>
		public List<object> Replace( List<object> list )
		{
			var replaceRec = ReplaceRec( list );
			var temp = new List<object>( );
			foreach ( var s in replaceRec )
			{
				if ( s is FwPath )
				{
					foreach ( var t in ReplacePathSearch( ( FwPath )s ) )
					{
						MergePath( t );
						temp.Add( t );
					}
					continue;
				}
				temp.Add( s );
			}
			return temp;
		}

		/// <summary>
		/// Path objects are reused with their Items reassigned, so the input tree is modified.
		/// Items that are neither parameters nor paths are dropped.
		/// </summary>
		public List<object> ReplaceRec( List<object> input )
		{
			var output = new List<object>( );
			foreach ( var s in input )
			{
				if ( s is FwParameter )
				{
					var par = ( FwParameter )s;
					if ( !string.IsNullOrEmpty( par.ReplaceRule ) )
					{
						output.AddRange( ReplaceParameter( par ) );
					}
					else
					{
						output.Add( par );
					}
				}

				if ( s is FwPath )
				{
					var s1 = ( FwPath )s;
					s1.Items = ReplaceRec( s1.Items );
					output.Add( s1 );
				}
			}
			return output;
		}

		/// <summary>
		/// Only the first rule with a matching Name is used, and with no match the parameter
		/// vanishes from the tree. Example: Name "/pwr/bat/X/v", SearchString "X" and items
		/// ["1","2"] give "/pwr/bat/1/v" and "/pwr/bat/2/v", titled "1" and "2", with " 1" and " 2"
		/// appended to the description.
		/// </summary>
		private IEnumerable<object> ReplaceParameter( FwParameter par)
		{
			var result = new List<object>( );
			var rules = _parRules.Where( rule => par.ReplaceRule == rule.Name );
			foreach ( var rule in rules )
			{
				foreach ( var s in rule.RuleItems )
				{
					var returnPar = FwParameter.Dup( par );
					returnPar.Title = s;
					// string.Replace rewrites every occurrence, and throws when SearchString is
					// empty, which is what a missing attribute gives.
					returnPar.Name = par.Name.Replace( rule.SearchString, s );
					if ( par.Name.Contains( "/pwr/bat" ) )
					{
						returnPar.Description = returnPar.Description + " " + s;
					}
					else if ( par.Name.Contains( "/ajm" ) )
					{
						returnPar.Description = returnPar.Description.Replace( "Band B.", s );
					}
					else if ( par.Name.Contains( "/wlan" ) && par.Name.Contains( "/key" ))
					{
						// The item itself becomes the description with k upper-cased, so "key1"
						// gives "Key1".
						returnPar.Description = s.Replace("k","K");
					}
					result.Add( returnPar );
				}
				break;
			}
			return result;

		}

		/// <summary>
		/// Only the first matching path rule applies, and each of its top-level items is built
		/// against the same original children. With no match the result is empty, so the path is
		/// dropped.
		/// </summary>
		private IEnumerable<FwPath> ReplacePath( FwPath path )
		{
			var result = new List<FwPath>( );
			foreach ( var replasePath in _pathRules )
			{
				if ( path.ReplaceRule != replasePath.Name ) continue;
				var remainsItems = path.Items;
				foreach ( var rule in replasePath.RuleItems )
				{
					result.AddRange( BuildPathByRule( rule, remainsItems, replasePath.SearchString ) );
				}
				return result;
			}
			return result;
		}

		/// <summary>
		/// A leaf item yields one path whose children are copies of remainsItems, with searchString
		/// replaced by the item's ReplaceString in parameter names. A nested item holds its
		/// children's built paths instead. Example: SearchString "N" with leaves LAN1/"1" and
		/// LAN2/"2" turns "/port/N/rate" into "/port/1/rate" under LAN1 and "/port/2/rate" under
		/// LAN2.
		/// </summary>
		private IEnumerable<FwPath> BuildPathByRule(PathRuleItem rule, IEnumerable<object> remainsItems, string searchString)
		{
			var paths = new List<FwPath>( );
			var finalPath = new FwPath
				{
					Title = rule.Name,
					Name = rule.Name,
					ReplaceRule = rule.ReplaceRule,
					Items = new List<object>( )
				};
			if ( rule.RuleItems.Count == 0 )
			{
				finalPath.Items = BiuldReplaceTree( remainsItems, searchString, rule.ReplaceString );
			}
			else
			{
				foreach ( var childRulePath in rule.RuleItems.SelectMany( ruleItem => BuildPathByRule( ruleItem, remainsItems, searchString ) ) )
				{
					finalPath.Items.Add( childRulePath );
				}
			}
			// A rule item with its own ReplaceRule is expanded again, using the items just built
			// as the template.
			if ( !string.IsNullOrEmpty( finalPath.ReplaceRule ) )
			{
				paths.AddRange( ReplacePath( finalPath ) );
			}
			else
			{
				paths.Add( finalPath );
			}
			return paths;
		}

		/// <summary>
		/// Recurses into the child paths of every result. Because BiuldReplaceTree keeps
		/// ReplaceRule, templated paths inside generated copies get expanded too.
		/// </summary>
		private IEnumerable<FwPath> ReplacePathSearch( FwPath path )
		{
			var replacedPaths = new List<FwPath>( );
			if ( !string.IsNullOrEmpty( path.ReplaceRule ) )
			{
				var replacePath = ReplacePath( path );
				replacedPaths.AddRange( replacePath );
			}
			else
			{
				replacedPaths.Add( path );
			}
			foreach ( var replasePath in replacedPaths )
			{
				var replacedItems = new List<object>( );
				foreach ( var s in replasePath.Items )
				{
					if ( s is FwPath )
					{
						replacedItems.AddRange( ReplacePathSearch( ( FwPath )s ).Cast<object>( ) );
					}
					else
					{
						replacedItems.Add( s );
					}
				}
				replasePath.Items = replacedItems;
			}
			return replacedPaths;
		}

		/// <summary>
		/// Parameters go through FwParameter.Dup and paths are rebuilt as new FwPath objects with
		/// new item lists. Only parameter Names are rewritten, while path titles and names stay.
		/// </summary>
		private static List<object> BiuldReplaceTree( IEnumerable<object> localTree, string searchString, string replaceString )
		{
			var output = new List<object>( );
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach ( var o in localTree )
			{
				if ( o is FwParameter )
				{
					var par = ( FwParameter )o;
					var returnPar = FwParameter.Dup( par );
					returnPar.Name = par.Name.Replace( searchString, replaceString );
					output.Add( returnPar );
				}
				if ( o is FwPath )
				{
					var path = ( FwPath )o;
					var returnPath = new FwPath
						{
							Title = path.Title,
							Name = path.Name,
							ReplaceRule = path.ReplaceRule,
							Items = BiuldReplaceTree( path.Items, searchString, replaceString )
						};
					output.Add( returnPath );
				}
			}
			return output;
		}
		/// <summary>
		/// Folds child paths with equal Title into the first, appending the later ones' items, then
		/// recurses into the combined children. Example: two "wlan" subpaths with two parameters
		/// each become one with four. Parameters share the dictionary keyed by Name, so a repeated
		/// parameter Name, or one equal to a path Title, makes Add throw ArgumentException.
		/// </summary>
		private static void MergePath( FwPath path )
		{
			var dict = new Dictionary<string, object>();
			foreach ( var item in path.Items )
			{
				if ( item is FwPath )
				{
					var s = ( FwPath )item;
					if ( dict.ContainsKey( s.Title ) )
					{
						( ( FwPath )dict[s.Title] ).Items.AddRange( s.Items );
					}
					else
					{
						dict.Add( s.Title, s );
					}
				}
				else
				{
					dict.Add( (( FwParameter ) item).Name, item );
				}
			}
			path.Items = dict.Values.ToList( );
			foreach ( var pathInPath in path.Items.OfType<FwPath>( ) )
			{
				MergePath( pathInPath );
			}
		}
	}
}
