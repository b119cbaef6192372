using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;
using ParametersBuilder;
using NetFwBase;
using NetInterfaces;
using Tests.Communication;
using Utilities;
using Xunit;

namespace Tests.Parameters
{
	/// <summary>
	/// The receiver parameters editor (ParametersBuilder) without WPF: its data files as MarkupBuilder reads them
	/// through NetFwBase's readers, the receiver stand-in answering its reads and writes, and the antenna
	/// table its AntennaHandler reads through HubDbUtilities.
	/// </summary>
	public class ParametersTests
	{
		private const string Receiver = "stubs/GnssStandIn/bin/Debug/net48/GnssStandIn.exe";

		private static string Res(string file)
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "GnssTool.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
			return Path.Combine(root, "ParametersBuilder", "Resources", file);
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
			Assert.Equal(new[] { "Receiver", "Position", "Ports", "Sessions", "Terrastar", "TCP out" }, cats.Select(c => c.Name));
			var items = cats.SelectMany(Items).ToList();
			// A port output item's path is the port (PortOutput reads /par/out/dev/<port>:on).
			foreach (var item in items.Where(i => i.Handler != "PortOut"))
				Assert.Equal(item.Path, Find(tree, item.Path).Name);
			// Every editor of GroupHandler is reached: serial ports, list parameters, session jobs and commands, notes,
			// Terrastar stations and beams, port outputs (the TCP out ports numbered from their first port by
			// TCPO_Numbers) and the TCP clients; the check boxes (MarkupBuilder.BuildControl) of a boolean and a yes/no array.
			Assert.Equal(new[] { "PortSer", "ListHandler", "SessionsJobs", "SessionsCmds", "Notes", "TerrastarStationsHandler", "TerrastarBeamHandler" },
				cats.Skip(2).SelectMany(c => c.Items.OfType<Group>()).Select(g => g.Handler).Where(h => h != "DefaultHandler"));
			Assert.Equal("TCPO_Numbers", cats.Last().Handler);
			Assert.Equal(new[] { "ser/a", "ser/b", "ser/c", "ser/d", "tcpo/a", "tcpo/b" }, items.Where(i => i.Handler == "PortOut").Select(i => i.Path));
			Assert.Equal("/par/net/tcp/port", items.Single(i => i.Handler == "TCPStatIP").Path);
			Assert.Equal(("boolean", "y,n"), (Find(tree, "/par/dev/ser/a/rtscts").Type, Find(tree, "/par/dev/ser/a/rtscts").Values));
			Assert.Contains("[0…6]", Find(tree, "/par/sess/days").Type);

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
			// The serial port, job and session command editors read ports a to h and jobs 0 to 15 through the first one's
			// parameters, the notes editor notes 0 to 7 through note 1's, the output editor each port's messages and the
			// TCP out tab its first port (TcpoControlContainer).
			var names = Params(Tree()).Select(p => p.Name).Where(n => !n.Contains("[ID]"))
				.SelectMany(n => n.Contains("/ser/a/") ? "abcdefgh".Select(c => n.Replace("/a/", "/" + c + "/"))
					: n.Contains("/0") ? Enumerable.Range(0, 16).Select(j => n.Replace("/0", "/" + j))
					: n.StartsWith("/par/notes/") ? Enumerable.Range(0, 8).Select(j => n.Replace("/1", "/" + j)) : new[] { n })
				.Concat(new[] { "ser/a", "ser/b", "ser/c", "ser/d", "tcpo/a", "tcpo/b" }.Select(c => "/par/out/dev/" + c + ":on")).ToList();
			Assert.Contains("/par/net/tcpo/port", names);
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

		/// <summary>
		/// What the editors write and read back: a port's output (PortOutput: dm, then em of a correction set at its
		/// period), the TCP clients (TcpStatIP), Terrastar stations and beams, a check box and a yes/no array.
		/// </summary>
		[Fact]
		public async Task EditorsWritesReachTheStandInAndReadBack()
		{
			using (var standIn = new StandIn(Receiver))
			{
				var session = new GnssSession(await CommunicationTests.OpenTcp(standIn.Port));
				session.StartAsync();
				Assert.True(await session.DetectDevice());
				using (var rc = new GnssReceiver(session))
				{
					async Task<string> Print(string path) => (await rc.SendParamPackAsync(new IGreisCommand[]
						{ new GreisCommand(GreisCommandType.print, path, path) { IsList = true } }))[0].Reply.Trim();
					var sets = new List<OutMsgSet> { new OutMsgSet(SetType.None) }.Concat(new PortsOutput().BaseCorrectionSets).ToList();
					var gd = sets.Single(s => s.Name == "RTK RTCM3 GD min");
					var replies = await rc.SendParamPackAsync(new IGreisCommand[]
					{
						new GreisCommand(GreisCommandType.dm_port, "OutPort:ser/b", "", "dev/ser/b"),
						new GreisCommand(GreisCommandType.em, "OutPort:ser/b", "dev/ser/b", gd.BuildCustomRequest("0.5"))
					});
					Assert.All(replies, r => Assert.True(r.Ok, r.Raw));
					// As PortOutput parses the reply: after the first '=', type/id={rate,...} each.
					var output = await Print("/par/out/dev/ser/b:on");
					var reply = System.Text.RegularExpressions.Regex.Matches(output.Substring(output.IndexOf('=') + 1), "([A-Za-z0-9]+?)/([A-Za-z0-9]+?)={(.+?),(.+?)}")
						.Cast<System.Text.RegularExpressions.Match>().Select(m => new OutMsg
							{ Type = (MessageType)Enum.Parse(typeof(MessageType), m.Groups[1].Value), MsgID = m.Groups[2].Value, Rate = m.Groups[3].Value }).ToList();
					double period = 0;
					Assert.Equal((gd.Name, 0.5), (sets.First(s => s.Compare(reply, out period)).Name, period));
					Assert.Equal("/par/out/dev/ser/c={}", await Print("/par/out/dev/ser/c:on"));

					Assert.Matches(@"^\{\{127\.0\.0\.1,[0-9]+,[a-e]\}\}$", await Print("/par/net/stat/tcpd"));
					Assert.Equal(3, TerStation.ParseStationList(await Print("/par/lband/ter/stations")).Length);
					Assert.Equal("IOR", TerBeam.ParseBeamList(await Print("/par/lband/beams"))[2].Name);

					replies = await rc.SendParamPackAsync(new IGreisCommand[]
					{
						new GreisCommand(GreisCommandType.set, "s", "/par/lband/ter/str/1", "0012+0056"),
						new GreisCommand(GreisCommandType.set, "r", "/par/dev/ser/h/rtscts", "y"),
						new GreisCommand(GreisCommandType.set, "d", "/par/sess/days", "{n,y,y,y,y,y,n}"),
						new GreisCommand(GreisCommandType.set, "a", "/par/sess/active/15", "y"),
						new GreisCommand(GreisCommandType.set, "n", "/par/notes/7", "\"mast 2\""),
						new GreisCommand(GreisCommandType.set, "f", "/par/dev/ser/h/oframe/mode", "period")
					});
					Assert.All(replies, r => Assert.True(r.Ok, r.Raw));
					Assert.Equal(new[] { "0012+0056", "y", "{n,y,y,y,y,y,n}", "y" }, new[] { await Print("/par/lband/ter/str/1"),
						await Print("/par/dev/ser/h/rtscts"), await Print("/par/sess/days"), await Print("/par/sess/stat/active/15") });
					Assert.Equal(("\"mast 2\"", "period"), (await Print("/par/notes/7"), await Print("/par/dev/ser/h/oframe/mode")));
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
