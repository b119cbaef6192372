/*
 * Describes a named container with a path, panel, handler, recursive-fetch flag and untyped item
 * list.
 */
using System.Collections.Generic;
namespace NetFwBase
{
	public interface IContainer
	{
		string Name { get; set; }
		string Path { get; set; }
		string Panel { get; set; }
		bool GetRecursively { get; set; }
		string Handler { get; set; }
		List<object> Items { get; set; }
	}
}
