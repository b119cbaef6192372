using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Gnss;
using Gnss.Greis;
using NetFwBase;
using Tests.Communication;
using Utilities;
using Xunit;

namespace Tests.Parameters
{
	/// <summary>
	/// The receiver parameters editor (013) without WPF: its data files as MarkupBuilder reads them
	/// through 011's readers, the receiver stand-in answering its reads and writes, and the antenna
	/// table its AntennaHandler reads through HubDbUtilities.
	/// </summary>
	public class ParametersTests
	{
		private const string Receiver = "stubs/GnssStandIn/bin/Debug/net48/GnssStandIn.exe";

		private static string Res(string file)
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "GnssTool.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
			return Path.Combine(root, "013_ParametersBuilder", "Resources", file);
		}

		private static FwPath Tree() => new FwBaseBuilder(XDocument.Load(Res("FwBase.xml"))).FullTree;

		private static IEnumerable<GroupItem> Items(IContainer c) =>
			c.Items.SelectMany(i => i is IContainer sub ? Items(sub) : i is GroupItem g ? new[] { g } : new GroupItem[0]);

		private static IEnumerable<FwParameter> Params(FwPath p) =>
			p.Items.OfType<FwParameter>().Concat(p.Items.OfType<FwPath>().SelectMany(Params));

		/// <summary>As MarkupBuilder.FindNodeByPath: path nodes by name, the last token a parameter's title.</summary>
		private static FwParameter Find(FwPath node, string path)
		{
			var tokens = path.Split('/');
			for (var i = 1; i < tokens.Length - 1; i++)
				node = node.Items.OfType<FwPath>().Single(p => p.Name == tokens[i]);
			return node.Items.OfType<FwParameter>().Single(p => p.Title == tokens.Last());
		}

		[Fact]
		public void MarkupGivesTheTabsAndEachItemNamesAParameterOfTheFwBase()
		{
			var tree = Tree();
			// MarkupBuilder reads the markup document's first node.
			var cats = new XmlMarkupReader((XContainer)XDocument.Load(Res("ParamsMarkup.xml")).Nodes().First())
				.GetCategories().Cast<Category>().ToList();
			Assert.Equal(new[] { "Receiver", "Position" }, cats.Select(c => c.Name));
			var items = cats.SelectMany(Items).ToList();
			foreach (var item in items)
				Assert.Equal(item.Path, Find(tree, item.Path).Name);

			var dep = items.OfType<DependentItem>().Single();
			Assert.Equal(("/par/raw/msint", "1000", true), (dep.MainItem, dep.ValueMap.Last().DependValue, dep.Visibility));
			var cond = items.OfType<ConditionItem>().Single();
			Assert.Equal((Condition.Equal, ConditionLevel.Confirmation, "on"), (cond.Condition, cond.Level, cond.MainValue));
			var arr = items.OfType<EditableArrayItem>().Single();
			Assert.Equal((1, 8, "array [1…8] of integer"), (arr.Min, arr.Max, Find(tree, arr.Path).Type));
			var refPos = (Group)cats[1].Items[0];
			Assert.Equal(("RefPositionHandler", "Ant_Offsets"), (refPos.Handler, cats[1].Handler));
			Assert.Equal(new[] { "PositionHandler", "PositionHandler", "AntennaOffsetsHandler" },
				refPos.Items.Cast<Group>().Select(g => g.Handler));
		}

		/// <summary>
		/// The editor reads each parameter with print, the control's name as tag and path, and the
		/// geodetic editor writes "/par/ref/pos//geo" (the position for every system).
		/// </summary>
		[Fact]
		public async Task StandInAnswersEveryParameterAndTakesThePositionWrite()
		{
			var names = Params(Tree()).Select(p => p.Name).Where(n => !n.Contains("[ID]")).ToList();
			using (var standIn = new StandIn(Receiver))
			{
				var session = new GnssSession(await CommunicationTests.OpenTcp(standIn.Port));
				session.StartAsync();
				Assert.True(await session.DetectDevice());
				using (var rc = new GnssReceiver(session))
				{
					var replies = await rc.SendParamPackAsync(names.Select(n => (IGreisCommand)new GreisCommand(GreisCommandType.print, n, n)).ToArray());
					Assert.Equal(names, replies.Select(r => r.Comment));
					Assert.All(replies, r => Assert.True(r.Ok, r.Raw));

					const string geo = "{W84,N55d45m08.000000s,E037d36m56.000000s,181.0000}";
					const string path = "/par/ref/pos/gps/geo";
					replies = await rc.SendParamPackAsync(new IGreisCommand[]
					{
						new GreisCommand(GreisCommandType.set, path, "/par/ref/pos//geo", geo),
						new GreisCommand(GreisCommandType.print, path, path)
					});
					Assert.True(replies[0].Ok, replies[0].Raw);
					Assert.Equal(geo, replies[1].Reply.Trim());
				}
			}
		}

		[Fact]
		public void AntennaTypesComeFromTheShippedTableAndAMissingTableIsAnError()
		{
			Assert.Equal(new[] { "GEN_CHOKE SCIS", "GEN_HELIX NONE", "GEN_L1L2 NONE", "GEN_PATCH NONE" },
				HubDbUtilities.GetAntennasType(Res("antennas.db3")));
			Assert.Equal(0.062, HubDbUtilities.GetAntennas(Res("antennas.db3"))[0].MeasurePointHeight);

			var empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
			try
			{
				Assert.Throws<DravirixNetException>(() => HubDbUtilities.GetAntennasType(empty));
			}
			finally
			{
				File.Delete(empty);
			}
		}
	}
}
