using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Gnss;
using Gnss.Greis;
using Gnss.Messages;
using NetInterfaces;
using ParametersBuilder;
using Tests.Communication;
using Utilities;
using Xunit;

namespace Tests.Parameters
{
	/// <summary>
	/// What the editor's controls (all WPF) rest on outside WPF: the Utilities offset functions RefPositionHandler calls,
	/// with the arguments it passes, and the reply parsers of the Terrastar, Wi-Fi and port output editors.
	/// </summary>
	public class EditorLogicTests
	{
		/// <summary>
		/// ARP to APC: the offsets are {E,N,U} of /par/ant/offs/[ID] for the antenna type without NONE
		/// (ArpL1OffsetsControl), and the result keeps the datum of the input. The stand-in's APC is its ARP
		/// raised by the antenna's offset.
		/// </summary>
		[Fact]
		public async Task ArpAndAntennaOffsetsGiveTheReceiversApcAndBack()
		{
			using (var standIn = new StandIn("stubs/GnssStandIn/bin/Debug/net48/GnssStandIn.exe"))
			{
				var session = new GnssSession(await CommunicationTests.OpenTcp(standIn.Port));
				session.StartAsync();
				Assert.True(await session.DetectDevice());
				using (var rc = new GnssReceiver(session))
				{
					async Task<string[]> Print(params string[] paths) => (await rc.SendParamPackAsync(paths
						.Select(p => (IGreisCommand)new GreisCommand(GreisCommandType.print, p, p)).ToArray())).Select(r => r.Reply.Trim()).ToArray();
					var v = await Print("/par/ref/ant/id", "/par/ref/arp/gps/geo", "/par/ref/pos/gps/geo", "/par/ref/arp/gps/xyz", "/par/ref/pos/gps/xyz");
					var o = (await Print("/par/ant/offs/[ID]".Replace("[ID]", v[0].Replace("NONE", "").Trim())))[0]
						.Trim('{', '}').Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
					var enu = new ENU { E = o[0], N = o[1], U = o[2] };
					Assert.Equal(0.07, enu.U);

					Geodetic Geo(string text)
					{
						var blh = ParseUtils.GetGeodeticCoordinats(text);
						return new Geodetic(blh[2]) { BDeg = blh[0], LDeg = blh[1], EllipsoidString = ParseUtils.ParseGeodeticCoordinateSys(text) };
					}
					void Same(string expected, Geodetic actual)
					{
						var text = GeodeticUtilities.SetGeodeticCoordinates(actual);
						Assert.Equal("W84", ParseUtils.ParseGeodeticCoordinateSys(text));
						Assert.Equal(ParseUtils.GetGeodeticCoordinats(expected).Select(x => Math.Round(x, 7)), ParseUtils.GetGeodeticCoordinats(text).Select(x => Math.Round(x, 7)));
					}
					var apc = GeodeticUtilities.AddOffsetsToGeodetic(Geo(v[1]), enu);
					apc.EllipsoidString = Geo(v[1]).EllipsoidString;
					Same(v[2], apc);
					var arp = GeodeticUtilities.DeductOffsetsFromGeodetic(Geo(v[2]), enu);
					arp.EllipsoidString = Geo(v[2]).EllipsoidString;
					Same(v[1], arp);
					// An east offset moves the longitude alone (a N/E swap would move the latitude).
					var east = GeodeticUtilities.AddOffsetsToGeodetic(Geo(v[1]), new ENU { E = 1 });
					Assert.Equal(Geo(v[1]).BDeg, east.BDeg, 9);
					Assert.InRange((east.LDeg - Geo(v[1]).LDeg) * Math.PI / 180 * 6378137 * Math.Cos(east.BRad), 0.99, 1.01);

					var xyz = GeodeticUtilities.AddOffsetsToCartesian(ParseUtils.GetCartesianCoordinats(v[3]), enu);
					var want = ParseUtils.GetCartesianCoordinats(v[4]);
					Assert.Equal(new[] { want.X, want.Y, want.Z }.Select(x => Math.Round(x, 3)), new[] { xyz.X, xyz.Y, xyz.Z }.Select(x => Math.Round(x, 3)));
				}
			}
		}

		/// <summary>
		/// The parsers the editors run on a reply: Terrastar beams and stations (one-line lists), the Wi-Fi scan
		/// (AvailValuesControlBase, split on CRLF), and a port's output list matched to the set and period it was
		/// written with (PortOutput: em,dev/port,BuildCustomRequest(period)).
		/// </summary>
		[Fact]
		public void EditorsParseTheReceiversReplies()
		{
			var beams = TerBeam.ParseBeamList("{{1545905,2400,AORE,W,98.0W,1,35}, {1545845,2400,AORW,W,143.5W,1,}}");
			Assert.Equal(new[] { "00 AORE 98.0W 35", "01 AORW 143.5W " }, beams.Select(b => $"{b.Num} {b.Name} {b.SVLong} {b.Elev}"));
			var stations = TerStation.ParseStationList("{{RTK,0012,ok},{PPP,0034,lost}}");
			Assert.Equal(new[] { "RTK 0012 ok", "PPP 0034 lost" }, stations.Select(s => $"{s.Type} {s.Id} {s.Status}"));
			var aps = WifiAccessPoint.ParseReplyToWiFiAccessPointsList("\"Office\",-48,wpa2\r\n\r\n\"Lab 2\",-71,open".Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
			Assert.Equal(new[] { "Office", "Lab 2" }, aps.Select(a => a.Ssid));

			var sets = new List<OutMsgSet> { new OutMsgSet(SetType.None) }.Concat(new PortsOutput().BaseCorrectionSets).ToList();
			// The port's traffic estimate: 1124 is BeiDou MSM4, 10 satellites with 3 signals.
			Assert.Equal((169 + 10 * (18 + 49 * 3)) * 8, sets.Single(s => s.Name == "RTK RTCM3 MSM GPS+GLO+BDS+GAL").Messages.Last().Length);
			var gd = sets.Single(s => s.Name == "RTK RTCM3 GD min");
			Assert.Equal("{rtcm3/1006:10,rtcm3/1008:10,rtcm3/1033:10,rtcm3/1003:0.5}", gd.BuildCustomRequest("0.5"));
			var reply = new[] { "1006:10.00", "1008:10.00", "1033:10.00", "1003:0.50" }
				.Select(m => new OutMsg { Type = MessageType.rtcm3, MsgID = m.Split(':')[0], Rate = m.Split(':')[1] }).ToList();
			double period = 0;
			Assert.Equal(("RTK RTCM3 GD min", 0.5), (sets.First(s => s.Compare(reply, out period)).Name, period));
			// The fixed rates follow a period above 10 s, whatever the set was written with before.
			gd.BuildCustomRequest("20");
			Assert.Equal("{rtcm3/1006:16,rtcm3/1008:16,rtcm3/1033:16,rtcm3/1003:16}", gd.BuildCustomRequest("16"));
		}
	}
}
