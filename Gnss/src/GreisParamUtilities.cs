/*
 * Builds the command objects sent to a receiver and turns its text replies back into typed values.
 * Fixed request sets live in static fields and properties. Parameter paths are composed in layers:
 * RootInputValue gives a base path, DriverInputValue adds a driver name and leaf, and
 * ModemUhfFhInputValue adds a band segment. Parse turns one line of command text into a
 * GreisCommand using the three private regexes. The reply parsers switch on each reply's Comment,
 * and their case strings are the comments the matching packs pass when building requests, so both
 * sides must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Resources;

using NetInterfaces;
using DorvoTor;

using Gnss.Greis;
using Gnss.Messages;
using Gnss.Calib;
using Gnss.Utils;

using GnssSpectraData;
using SpectraInterfaces;

namespace Gnss
{
  /// <summary>
  /// Holds no instance state. The public fields that are not readonly (ValidCommandRegEx,
  /// FileCountParam, AgcPacket, ParamInfoElements) can be reassigned by any caller, and the list
  /// can also be changed in place; every later reader sees the change.
  /// </summary>
  public static class GreisParamUtilities
  {
    #region Command Regex

    /// <summary>
    /// Unanchored and greedy: the first '%' opens the comment and the last '%' closes it, so
    /// "%a%b%c" gives comment "a%b" and data "c". Text before the first '%' is dropped. Parse runs
    /// this on the untrimmed command.
    /// </summary>
    private static readonly Regex commentRegEx =   new Regex("%(.*)%(.*)");
    /// <summary>
    /// Anchored at the start, so Parse applies it to already trimmed data. Group 2 is everything
    /// after "print,": "print,/par/pos" gives "/par/pos".
    /// </summary>
    private static readonly Regex printRegEx =     new Regex("^(print,)(.*)");
    /// <summary>
    /// The first (.*) is greedy, so the path runs up to the last comma in the text and the value is
    /// what follows it: "set,/par/lock/elm,5" gives "/par/lock/elm" and "5".
    /// </summary>
    private static readonly Regex setRegEx =       new Regex("^(set,)(.*),(.*)");

    /// <summary>
    /// Public and not readonly, so any caller can replace it. Each alternative only tests a prefix,
    /// so "list" also accepts "listing" and "out" accepts "output". The "%...%" alternative accepts
    /// a comment-prefixed line whatever follows it.
    /// </summary>
    public static Regex ValidCommandRegEx = new Regex("^((%(.*)%)|(set,)|(print,)|(list)|(em,)|(dm)|(out)|(create)|(remove)|(init))");

    #endregion Command Regex

    #region Packets

    public static readonly GreisCommand CurTermPacket = new GreisCommand(GreisCommandType.print, "CurTerm", "/cur/term", "", "");

    /// <summary>
    /// One shared array. StaticInfoPacket and the packets built on it copy its elements into a new
    /// list on each get, so they leave the array unchanged, but the GreisCommand objects inside are
    /// the same instances.
    /// </summary>
    public static readonly GreisCommand[] MainInfoPacket = new GreisCommand[]
    {
      new GreisCommand(GreisCommandType.print, "id",   "rcv/id",   "", ""),
      new GreisCommand(GreisCommandType.print, "id",   "rcv/id",   "", ""),
      new GreisCommand(GreisCommandType.print, "model","rcv/model","", ""),
      new GreisCommand(GreisCommandType.print, "ven",  "rcv/vendor","", ""),
      new GreisCommand(GreisCommandType.print, "ser",  "rcv/sn",   "", "")
    };

    /// <summary>
    /// Appended after MainInfoPacket by StaticInfoPacket, which gives nine requests in total.
    /// </summary>
    public static readonly GreisCommand[] AdditionalStaticInfoPacket = new GreisCommand[]
    {
      new GreisCommand(GreisCommandType.print, "board", "rcv/ver/board", "", ""),
      new GreisCommand(GreisCommandType.print, "ver", "rcv/ver/main", "", ""),
      new GreisCommand(GreisCommandType.print, "hw", "rcv/ver/hw", "", ""),
      new GreisCommand(GreisCommandType.print, "ser",  "rcv/sn",   "", "")
    };

    /// <summary>
    /// Added after the nine StaticInfoPacket requests by LinuxInfoPacket.
    /// </summary>
    public static readonly GreisCommand[] LinuxInfoParams = new GreisCommand[]
    {
      new GreisCommand(GreisCommandType.print, "kernel", "rcv/ver/kernel", "", ""),
      new GreisCommand(GreisCommandType.print, "build", "rcv/ver/build", "", "")
    };

    /// <summary>
    /// Appended last by ExtStaticInfoPacket.
    /// </summary>
    public static readonly GreisCommand CurmemParam = new GreisCommand(GreisCommandType.print, "curMem", "/par/dev/blk/a/curmem", "", "");
    /// <summary>
    /// Reads the same path as the "comp_res" request of CompassSendPack, but under the comment
    /// "compCalib". That comment is not among the cases of ParseCompassDeviceReply.
    /// </summary>
    public static readonly GreisCommand CompassCalibParam = new GreisCommand(GreisCommandType.print, "compCalib", "/par/dev/compass/calibr/result", "", "");
    /// <summary>
    /// Same path as the "accel_res" request of the level packs, but under a comment that the accel
    /// reply parsers have no case for.
    /// </summary>
    public static readonly GreisCommand LevelCalibParam = new GreisCommand(GreisCommandType.print, "levelCalib", "/par/dev/accel/calib/result", "", "");
    /// <summary>
    /// Not readonly. ParamInfoElementsWithCount reads this field on each get, so assigning a new
    /// command here changes what that property returns.
    /// </summary>
    public static GreisCommand FileCountParam = new GreisCommand(GreisCommandType.print, "fileCount", "/par/dev/blk/a/files", "", "");

    public static GreisCommand AgcPacket = new GreisCommand(GreisCommandType.print, "agc", "agc", "", "");

    /// <summary>
    /// A single mutable list shared by all callers. ParamInfoElementsWithCount copies whatever it
    /// holds at call time, so entries added or removed here show up there. Some paths are absolute
    /// (/cur/file/a) and some relative (rcv/uptime); both are passed on unchanged.
    /// </summary>
    public static List<GreisCommand> ParamInfoElements = new List<GreisCommand>
    {
      new GreisCommand(GreisCommandType.print, "uptime", "rcv/uptime", "", ""),
      new GreisCommand(GreisCommandType.print, "a", "/cur/file/a", "", ""),
      new GreisCommand(GreisCommandType.print, "b", "/cur/file/b", "", ""),
      new GreisCommand(GreisCommandType.print, "c", "/cur/file/c", "", ""),
      new GreisCommand(GreisCommandType.print, "d", "/cur/file/d", "", ""),
      new GreisCommand(GreisCommandType.print, "e", "/cur/file/e", "", ""),
      new GreisCommand(GreisCommandType.print, "memfree", "dev/blk/a/free", "", ""),
      new GreisCommand(GreisCommandType.print, "memsize", "dev/blk/a/size", "", ""),
    };

    /// <summary>
    /// Four reads of /par/rtpk state, each under its own comment. SetJobCommand, GetJobCommand and
    /// SetRtpkFile work on the same /par/rtpk branch.
    /// </summary>
    public static readonly GreisCommand[] RtpkStatusPacket = new GreisCommand[]
    {
      new GreisCommand(GreisCommandType.print, "rtpk_file", "/par/rtpk/file", "", ""),
      new GreisCommand(GreisCommandType.print, "rtpk_state", "/par/rtpk/state", "", ""),
      new GreisCommand(GreisCommandType.print, "last_report", "/par/rtpk/last/report", "", ""),
      new GreisCommand(GreisCommandType.print, "last_error", "/par/rtpk/last/error", "", "")
    };

    #endregion Packets

    #region Enums

    /// <summary>
    /// Keys for RootInputValue, which has a case for each of the 17 members. The explicit 0 on
    /// Modem only matters when a value is cast from an int.
    /// </summary>
    public enum GreisRootParams
    {
      Modem = 0,
      Blt,
      AsicFreq,
      SpectrCalibext,
      SpectrCalib,
      AntCurinp,
      SpectrMean,
      SpectrAgcRms,
      SpectrAgcMin,
      LockElm,
      AgcPercents,
      SpectrNAver,
      AjmMode,
      BltAddr,
      BltMode,
      NetWlanState,
      AjmBands
    }

    /// <summary>
    /// Leaf selectors for DriverInputValue. Modem* members resolve under /par/modem and Blt*
    /// members under /par/dev/blt. Default has no case there, so it yields the bare modem base
    /// ending in '/', which ModemUhfFhInputValue builds on.
    /// </summary>
    public enum GreisDriverParams
    {
      ModemMode = 0,
      ModemState,
      ModemPort,
      ModemError,
      ModemAutoId,
      BltCurAddr,
      Default,
      BltChanAddr,
      PreferUhf,
      ModemInternalId
    }

    /// <summary>
    /// Leaf selectors for ModemUhfFhInputValue; each of the three has a case there.
    /// </summary>
    public enum GreisModemUhfFhParams
    {
      ModemStartFreq = 0,
      ModemStopFreq,
      ModemFreqStep
    }

    #endregion Enums

    #region Root Params

    /// <summary>
    /// The fallback of RootInputValue and the prefix of the BltAddrAndPin paths.
    /// </summary>
    private const string GreisRootParam = "/par";
    private const string GreisParamSeparator = "/";

    #endregion Root Params

    #region command proplerties

    /// <summary>
    /// Like the other command properties, this builds a new GreisCommand on every get. A caller
    /// that changes the returned object, for example its IsList flag, does not affect other
    /// callers.
    /// </summary>
    public static GreisCommand DmCommand
    {
      get
      {
        return new GreisCommand(GreisCommandType.dm, "dm", "", "", "");
      }
    }

    /// <summary>
    /// The same request as the first entry of MainInfoPacket, returned as a fresh instance.
    /// </summary>
    public static GreisCommand PingCommand
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "id", "rcv/id", "", "");
      }
    }

    public static GreisCommand GetFileList
    {
      get
      {
        return new GreisCommand(GreisCommandType.list, "files", "", "", "");
      }
    }

    /// <summary>
    /// Unlike GetFileList, which uses the list type with an empty path, this sends an 'on' request
    /// for /log.
    /// </summary>
    public static GreisCommand GetFileListRaw
    {
      get
      {
        return new GreisCommand(GreisCommandType.on, "fs", "/log", "", "");
      }
    }

    #endregion command proplerties

    #region fw commands

    /// <summary>
    /// The doubled braces in the format string emit literal braces, and the timeout comes from
    /// Constants.DefaultFwTimeout. File "fw.bin", timeout T and blockSize 1024 give
    /// "put,/log/fw.bin:{T,1024}". The whole command text goes in the data position; it is not
    /// split into path and value.
    /// </summary>
    public static IGreisCommand GetPutCommand(string fileName, int blockSize)
    {
      var command = string.Format(CultureInfo.InvariantCulture, "put,/log/{0}:{{{1},{2}}}", fileName, Constants.DefaultFwTimeout, blockSize);
      return new GreisCommand(GreisCommandType.put, "put", command, "", "");
    }

    /// <summary>
    /// Same pattern as GetPutCommand, aimed at /cur/term: id "7" and blockSize 512 give
    /// "fld,7,/cur/term:{T,512}".
    /// </summary>
    public static IGreisCommand GetFldCommand(string id, int blockSize)
    {
      var command = string.Format(CultureInfo.InvariantCulture, "fld,{0},/cur/term:{{{1},{2}}}", id, Constants.DefaultFwTimeout, blockSize);
      return new GreisCommand(GreisCommandType.fld, "fld", command, "", "");
    }

    /// <summary>
    /// File variant of GetFldCommand: the target is /log/&lt;fileName&gt; instead of /cur/term.
    /// </summary>
    public static IGreisCommand GetFldFileCommand(string id, string fileName, int blockSize)
    {
      var command = string.Format(CultureInfo.InvariantCulture, "fld,{0},/log/{1}:{{{2},{3}}}", id, fileName, Constants.DefaultFwTimeout, blockSize);
      return new GreisCommand(GreisCommandType.fld, "fld", command, "", "");
    }

    /// <summary>
    /// Substitutes the datum for every "[D]" in Constants.DatumsParamEll. If the constant has no
    /// "[D]", the path comes back unchanged.
    /// </summary>
    public static GreisCommand GetDatumsEllPack(string datum)
    {
      return new GreisCommand(GreisCommandType.print, "datum", Constants.DatumsParamEll.Replace("[D]", datum), "", "");
    }

    /// <summary>
    /// The block options end in "1" only when blockSize is above 512. For file "a.log", 1024 gives
    /// "get,/log/a.log:{,1024,,1}" and 512 gives "get,/log/a.log:{,512,,}".
    /// </summary>
    public static IGreisCommand GetGetCommand(string fileName, int blockSize)
    {
      var tail = blockSize > 512 ? "1" : string.Empty;
      return new GreisCommand(GreisCommandType.get, "get", "get,/log/" + fileName + ":{," + blockSize + ",," + tail + "}", "", "");
    }

    #endregion fw commands

    #region spectrum shift and calib

    /// <summary>
    /// A null or empty ant writes the shared /par/spectr/calibext. Otherwise ant becomes a path
    /// segment, so "ant2" gives "/par/spectr/ant2/calibext", the path the Duo and Qua statistic
    /// packs read back. calibsStr is sent as given.
    /// </summary>
    public static IGreisCommand SetCalibExt(string calibsStr, string ant = "")
    {
      return string.IsNullOrEmpty(ant) ?
        new GreisCommand(GreisCommandType.set, "calibext", "/par/spectr/calibext", calibsStr, "") :
        new GreisCommand(GreisCommandType.set, "calibext", "/par/spectr/" + ant + "/calibext", calibsStr, "");
    }

    /// <summary>
    /// Same choice as SetCalibExt for the internal table: "" gives /par/spectr/calib and "ant1"
    /// gives /par/spectr/ant1/calib.
    /// </summary>
    public static IGreisCommand SetCalib(string calibsStr, string ant = "")
    {
      return string.IsNullOrEmpty(ant) ?
        new GreisCommand(GreisCommandType.set, "calib", "/par/spectr/calib", calibsStr, "") :
        new GreisCommand(GreisCommandType.set, "calib", "/par/spectr/" + ant + "/calib", calibsStr, "");
    }

    #endregion spectrum shift and calib

    #region files packs

    /// <summary>
    /// Uses the file name itself as the comment, so replies for several files can be told apart.
    /// GetFileAttr builds the same command.
    /// </summary>
    public static GreisCommand FileExistsPack(string file)
    {
      return new GreisCommand(GreisCommandType.print, file, "/log/" + file, "", "");
    }

    /// <summary>
    /// A null or empty array yields a single "removeAll" command with no path. Otherwise there is
    /// one remove command per entry, in input order. Each uses the entry unchanged as its path,
    /// with no /log/ prefix, and "remove_" plus the entry as its comment.
    /// </summary>
    public static GreisCommand[] FileRemovePack(string[] files = null)
    {
      if (files == null || files.Length == 0)
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.remove, "removeAll", "", "", "")
        };
      } 
      return files.Select(f => new GreisCommand(GreisCommandType.remove, "remove_" + f, f, "", "")).ToArray();
    }

    #endregion files packs

    #region common methods

    /// <summary>
    /// Splits off an optional "%comment%" prefix, then picks the command type from the data:
    /// exactly "list", a "print," line, a "set,path,value" line, or anything else as raw. Without a
    /// prefix, the comment defaults to the whole trimmed line. For example, "%p1%
    /// print,/par/pos:on" gives comment "p1" and an 'on' command for "/par/pos".
    /// </summary>
    public static GreisCommand Parse(string command)
    {
      Match comMatch = GreisParamUtilities.commentRegEx.Match(command);
      string com = command.Trim();
      string data = command.Trim();
      if (comMatch.Success && comMatch.Groups.Count == 3)
      {
        com = comMatch.Groups[1].Value.Trim();
        data = comMatch.Groups[2].Value.Trim();
      }
      // Exact match only: "list" followed by anything, such as "list,x", falls through to the raw
      // case.
      if (data == "list")
      {
        return new GreisCommand(GreisCommandType.list, com, "", "", "");
      }
      else if (GreisParamUtilities.printRegEx.Match(data).Success && GreisParamUtilities.printRegEx.Match(data).Groups.Count == 3)
      {
        var d = GreisParamUtilities.printRegEx.Match(data).Groups[2].Value;
        // Contains finds ":on" anywhere in the path, and Replace removes every occurrence, so
        // "print,/par/out:on" becomes an 'on' request for "/par/out".
        if (d.Contains(":on"))
        {
          return new GreisCommand(GreisCommandType.on, com, d.Replace(":on", string.Empty), "", "");
        }
        // Every parsed print is flagged as a list request, whatever the path.
        return new GreisCommand(GreisCommandType.print, com, d, "", "") { IsList = true };
      }
      else if (GreisParamUtilities.setRegEx.Match(data).Success && GreisParamUtilities.setRegEx.Match(data).Groups.Count == 4)
      {
        var sm = GreisParamUtilities.setRegEx.Match(data);
        if (sm.Groups.Count == 4)
        {
          String comData = sm.Groups[2].Value;
          String comValue = sm.Groups[3].Value;
          return new GreisCommand(GreisCommandType.set, com, comData, comValue, "");
        }
      }

      // Fallback for everything else, such as dm or em lines. The data is kept verbatim and '#'
      // characters are removed from the comment. With no %...% prefix, "dm" gives both comment and
      // data "dm".
      return new GreisCommand(GreisCommandType.raw, com.Replace("#", string.Empty).Trim(), data, "", "");
    }

    /// <summary>
    /// Builds both bases on each call; for driver "c" they are "/par/modem/c/" and
    /// "/par/dev/blt/c/". So ModemState gives "/par/modem/c/state" and BltCurAddr gives
    /// "/par/dev/blt/c/chan/curaddr". A null driver is concatenated as an empty string, giving
    /// "/par/modem//".
    /// </summary>
    public static string DriverInputValue(GreisDriverParams param, string driver)
    {
      string mDriver = GreisParamUtilities.RootInputValue(GreisRootParams.Modem) + "/" + driver + "/";
      string bDriver = GreisParamUtilities.RootInputValue(GreisRootParams.Blt) + "/" + driver + "/";

      switch (param)
      {
        case GreisDriverParams.ModemAutoId:
          return mDriver + "auto/inf/id";
        case GreisDriverParams.ModemInternalId:
          return mDriver + "auto/inf/id2";
        case GreisDriverParams.PreferUhf:
          return mDriver + "auto/prefer/uhf";
        case GreisDriverParams.ModemError:
          return mDriver + "error";
        case GreisDriverParams.ModemMode:
          return mDriver + "mode";
        case GreisDriverParams.ModemState:
          return mDriver + "state";
        case GreisDriverParams.ModemPort:
          return mDriver + "port";

        case GreisDriverParams.BltCurAddr:
          return bDriver + "chan/curaddr";
        case GreisDriverParams.BltChanAddr:
          return bDriver + "chan/addr";

        // Reached by Default, and by any value cast from outside the enum. Returns the modem base
        // with its trailing '/', which ModemUhfFhInputValue appends to directly.
        default:
          return mDriver;
      }
    }

    /// <summary>
    /// Maps each root key to its absolute parameter path. The result feeds the single-value print
    /// packs below and is the base DriverInputValue extends for Modem and Blt.
    /// </summary>
    public static string RootInputValue(GreisRootParams param)
    {
      switch (param)
      {
        case GreisRootParams.AntCurinp: return "/par/ant/curinp";
        case GreisRootParams.AsicFreq: return "/par/asic/curfrq";
        case GreisRootParams.AjmMode: return "/par/ajm/mode";
        case GreisRootParams.LockElm: return "/par/lock/elm";
        case GreisRootParams.Modem: return "/par/modem";
        case GreisRootParams.Blt: return "/par/dev/blt";
        case GreisRootParams.BltAddr: return "/par/blt/addr";
        case GreisRootParams.BltMode: return "/par/blt/mode";
        case GreisRootParams.NetWlanState: return "/par/net/wlan/state";
        case GreisRootParams.SpectrCalibext: return "/par/spectr/calibext";
        case GreisRootParams.SpectrCalib: return "/par/spectr/calib";
        case GreisRootParams.SpectrMean: return "/par/spectr/mean";
        case GreisRootParams.SpectrAgcRms: return "/par/spectr/agc/rms";
        case GreisRootParams.SpectrAgcMin: return "/par/spectr/agc/mean";
        case GreisRootParams.AgcPercents: return "/par/agc/percents";
        case GreisRootParams.SpectrNAver: return "/par/spectr/n_aver";
        case GreisRootParams.AjmBands: return "/par/ajm/bands";

        // Every member has a case above, so only a value cast from an int outside the enum ends
        // here and gets "/par".
        default: return GreisRootParam;
      }
    }

    /// <summary>
    /// Adds a "uhf/" or "fh/" segment to the modem base from DriverInputValue, then the scan leaf.
    /// Driver "c" with uhf true and ModemFreqStep gives "/par/modem/c/uhf/scan/freq/step". With uhf
    /// false and ModemStartFreq, it gives "/par/modem/c/fh/scan/freq/start".
    /// </summary>
    public static string ModemUhfFhInputValue(GreisModemUhfFhParams param, string driver, bool uhf)
    {
      var driverMode =  DriverInputValue(GreisDriverParams.Default, driver) + (uhf ? "uhf" : "fh") + "/";

      switch (param)
      {
        case GreisModemUhfFhParams.ModemFreqStep:
          return driverMode + "scan/freq/step";
        case GreisModemUhfFhParams.ModemStartFreq:
          return driverMode + "scan/freq/start";
        case GreisModemUhfFhParams.ModemStopFreq:
          return driverMode + "scan/freq/stop";
        // Only a value cast from outside the enum reaches this, and the caller then gets null as
        // the path.
        default:
          return null;
      }

    }

    /// <summary>
    /// Comparison is exact and case-sensitive, with no trimming, so callers trim first; "On" and "
    /// on" are not recognised. Any other text throws a plain Exception. The calibration reply
    /// parsers catch it, while ParseSpectrumConditionReply and ParseSpecByAntsParamReply let it
    /// propagate.
    /// </summary>
    public static bool GetBool(string parValue)
    {
      if (parValue == "on" || parValue == "y" || parValue == "yes" || parValue == "1" || parValue == "associated")
      {
        return true;
      }
      if (parValue == "off" || parValue == "n" || parValue == "no" || parValue == "0")
      {
        return false;
      }
      throw new Exception("Not boolean parameter");
    }

    /// <summary>
    /// Exact comparison. Unlike GetBool, any other text, including "OFF" or null, gives false
    /// instead of throwing.
    /// </summary>
    public static bool IsStatusOff(string parValue)
    {
      return parValue == "off";
    }

    public static bool IsStatusScan(string parValue)
    {
      return parValue == "scanning";
    }

    #endregion common methods

    #region packs

    public static GreisCommand GetWiFiClientPack()
    {
      return new GreisCommand(GreisCommandType.print, CommunInerfaceType.WiFiClient.ToString(), GreisParamUtilities.RootInputValue(GreisRootParams.NetWlanState), "", "");
    }

    public static GreisCommand GetBltClientPack()
    {
      return new GreisCommand(GreisCommandType.print, CommunInerfaceType.Bluetooth.ToString(), GreisParamUtilities.RootInputValue(GreisRootParams.BltMode), "", "");
    }

    public static GreisCommand GetBltAddrClientPack()
    {
      return new GreisCommand(GreisCommandType.print, "blt_addr", GreisParamUtilities.RootInputValue(GreisRootParams.BltAddr), "", "");
    }

    /// <summary>
    /// This and the neighbouring single-value getters pair a fixed comment with a RootInputValue
    /// path. The comments are the case keys of ParseSpectrumConditionReply and ParseStatisticReply,
    /// so renaming one means renaming the matching case.
    /// </summary>
    public static GreisCommand GetAjmMode()
    {
      return new GreisCommand(GreisCommandType.print, "ajm", GreisParamUtilities.RootInputValue(GreisRootParams.AjmMode), "", "");
    }

    public static GreisCommand GetNAver()
    {
      return new GreisCommand(GreisCommandType.print, "n_aver", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrNAver), "", "");
    }

    public static GreisCommand GetAgcPercents()
    {
      return new GreisCommand(GreisCommandType.print, "agc_percents", GreisParamUtilities.RootInputValue(GreisRootParams.AgcPercents), "", "");
    }

    public static GreisCommand GetCurFreq()
    {
      return new GreisCommand(GreisCommandType.print, "cur_freq", GreisParamUtilities.RootInputValue(GreisRootParams.AsicFreq), "", "");
    }

    public static GreisCommand GetLockElm()
    {
      return new GreisCommand(GreisCommandType.print, "lock_elm", GreisParamUtilities.RootInputValue(GreisRootParams.LockElm), "", "");
    }

    /// <summary>
    /// The path comes from SpectrAgcMin, which RootInputValue maps to /par/spectr/agc/mean. The
    /// "agc_mean" comment is also what ParseSpecByAntsStatisticReply looks for to choose
    /// single-antenna parsing.
    /// </summary>
    public static GreisCommand GetAgcMean()
    {
      return new GreisCommand(GreisCommandType.print, "agc_mean", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrAgcMin), "", "") { IsList = true };
    }

    public static GreisCommand GetAgcRms()
    {
      return new GreisCommand(GreisCommandType.print, "agc_rms", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrAgcRms), "", "");
    }

    /// <summary>
    /// ParseStatisticReply reads this as one value per spectrum band. Its length decides how the
    /// AGC values are paired with the bands.
    /// </summary>
    public static GreisCommand GetSpectrMean()
    {
      return new GreisCommand(GreisCommandType.print, "spectr_mean", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrMean), "", "") { IsList = true };
    }

    /// <summary>
    /// Its reply selects the calibration table ParseStatisticReply applies: "int" or "ext".
    /// </summary>
    public static GreisCommand GetAntCurinp()
    {
      return new GreisCommand(GreisCommandType.print, "ant_curinp", GreisParamUtilities.RootInputValue(GreisRootParams.AntCurinp), "", "");
    }

    public static GreisCommand GetSpectrCalib()
    {
      return new GreisCommand(GreisCommandType.print, "spectr_calib", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrCalib), "", "");
    }

    public static GreisCommand GetSpectrCalibext()
    {
      return new GreisCommand(GreisCommandType.print, "spectr_calibext", GreisParamUtilities.RootInputValue(GreisRootParams.SpectrCalibext), "spectr_calibext", "");
    }

    /// <summary>
    /// Driver 'a' gives "/par/dev/blt/a/chan/curaddr". The caller's comment becomes the command
    /// comment, for example "blt/a" in BltPacket.
    /// </summary>
    public static GreisCommand GetBltCurAddrClientPack(char blt, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.BltCurAddr, blt.ToString()), "", "");
    }

    /// <summary>
    /// Same as above for chan/addr. BltChanPacket passes the same "blt/a" and "blt/b" comments as
    /// BltPacket.
    /// </summary>
    public static GreisCommand GetBltChanAddrClientPack(char blt, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.BltChanAddr, blt.ToString()), "", "");
    }

    /// <summary>
    /// Driver 'c' gives "/par/modem/c/auto/inf/id". GetModemInternalIdClientPack reads the
    /// neighbouring "id2" leaf.
    /// </summary>
    public static GreisCommand GetModemIdClientPack(char driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.ModemAutoId, driver.ToString()), "", "");
    }

    public static GreisCommand GetModemInternalIdClientPack(char driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.ModemInternalId, driver.ToString()), "", "");
    }

    public static GreisCommand GetModemPreferUhf(char driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.PreferUhf, driver.ToString()), "", "");
    }

    /// <summary>
    /// These three take the driver as a string, unlike the char overloads above. "c" gives
    /// /par/modem/c/state, /mode and /port respectively.
    /// </summary>
    public static GreisCommand GetModemStateClientPack(string driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.ModemState, driver), "", "");
    }

    public static GreisCommand GetModemModeClientPack(string driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.ModemMode, driver), "", "");
    }

    public static GreisCommand GetModemPortClientPack(string driver, string userComment)
    {
      return new GreisCommand(GreisCommandType.print, userComment, GreisParamUtilities.DriverInputValue(GreisDriverParams.ModemPort, driver), "", "");
    }

    // blt

    public static GreisCommand SetChanAddressPack(char blt, string chanAddr)
    {
      // Driver 'b' gives the path "/par/dev/blt/b/chan/addr"; chanAddr is sent unchanged as the
      // value.
      return new GreisCommand(GreisCommandType.set, "chanAddr", GreisParamUtilities.DriverInputValue(GreisDriverParams.BltChanAddr, blt.ToString()), chanAddr, "");
    }

    /// <summary>
    /// Both paths are the root "/par" plus a fixed tail, giving "/par/blt/addr" and "/par/blt/pin".
    /// </summary>
    public static GreisCommand[] BltAddrAndPin
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "blt/addr", GreisParamUtilities.GreisRootParam + "/blt/addr", "", ""),
          new GreisCommand(GreisCommandType.print, "blt/pin", GreisParamUtilities.GreisRootParam + "/blt/pin", "", "")
        };
      }
    }

    public static GreisCommand BltChanAddress(char bltPort)
    {
      // Builds the same path as DriverInputValue with BltChanAddr, by hand: port 'a' gives
      // "/par/dev/blt/a/chan/addr".
      string s = GreisParamUtilities.RootInputValue(GreisRootParams.Blt) + GreisParamUtilities.GreisParamSeparator + bltPort + GreisParamUtilities.GreisParamSeparator + "chan" + GreisParamUtilities.GreisParamSeparator + "addr";
      return new GreisCommand(GreisCommandType.print, "blt/chan", s, "", "");
    }

    /// <summary>
    /// Three reads under the fixed comments "step", "start" and "stop". Driver 'c' with uhf false
    /// gives paths under "/par/modem/c/fh/scan/freq/".
    /// </summary>
    public static List<GreisCommand> GetModemUhfFhSpectClientPack(char driver, bool uhf)
    {
      return new List<GreisCommand>
      {
        new GreisCommand(GreisCommandType.print, "step", GreisParamUtilities.ModemUhfFhInputValue(GreisModemUhfFhParams.ModemFreqStep, driver.ToString(), uhf), "", ""),
        new GreisCommand(GreisCommandType.print, "start", GreisParamUtilities.ModemUhfFhInputValue(GreisModemUhfFhParams.ModemStartFreq, driver.ToString(), uhf), "", ""),
        new GreisCommand(GreisCommandType.print, "stop", GreisParamUtilities.ModemUhfFhInputValue(GreisModemUhfFhParams.ModemStopFreq, driver.ToString(), uhf), "", "")
      };
    }

    public static string[] GetStringArray(string reply)
    {
      // Removes every leading '{' and trailing '}' and trims nothing else, then splits on each
      // comma, including commas inside nested braces. "{1.5,2,3}" gives ["1.5","2","3"], while
      // "{}" and "" each give one empty string. A null reply throws NullReferenceException.
      return reply.TrimEnd(new char[] { '}' }).TrimStart(new char[] { '{' }).Split(new char[] { ',' });
    }

    public static double[] GetDoubleArray(string reply)
    {
      // All or nothing: if any element fails to parse, including the single empty string that "{}"
      // yields, the result is an empty array. double.Parse's default styles accept surrounding
      // whitespace, so "{1, -2.5}" gives [1, -2.5]. A null reply also lands in the catch.
      try
      {
        return GetStringArray(reply).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
      }
      catch (Exception)
      {
        return new double[] { };
      }
    }

    /// <summary>
    /// Builds a new array on each get: the five MainInfoPacket requests followed by the four
    /// AdditionalStaticInfoPacket ones.
    /// </summary>
    public static GreisCommand[] StaticInfoPacket
    {
      get
      {
        var ss = GreisParamUtilities.MainInfoPacket.ToList();
        ss.AddRange(GreisParamUtilities.AdditionalStaticInfoPacket);
        return ss.ToArray();
      }
    }

    /// <summary>
    /// The nine StaticInfoPacket requests plus CurmemParam, ten in all.
    /// </summary>
    public static GreisCommand[] ExtStaticInfoPacket
    {
      get
      {
        List<GreisCommand> s = GreisParamUtilities.StaticInfoPacket.ToList();
        s.Add(CurmemParam);
        return s.ToArray();
      }
    }

    /// <summary>
    /// The nine StaticInfoPacket requests plus the two LinuxInfoParams, eleven in all.
    /// </summary>
    public static GreisCommand[] LinuxInfoPacket
    {
      get
      {
        var ss = GreisParamUtilities.StaticInfoPacket.ToList();
        ss.AddRange(LinuxInfoParams);
        return ss.ToArray();
      }
    }

    /// <summary>
    /// Replaces every "SYS" in the three position templates with sys, so "gps" gives
    /// "/par/rover/base/pos/got/gps/xyz". The fourth request, got_id, does not depend on sys.
    /// </summary>
    public static GreisCommand[] GotInfoPacket(string sys)
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.print, "valid", "/par/rover/base/pos/got/SYS/valid".Replace("SYS", sys), "", ""),
        new GreisCommand(GreisCommandType.print, "ref_pos", "/par/rover/base/pos/got/SYS/xyz".Replace("SYS", sys), "", ""),
        new GreisCommand(GreisCommandType.print, "ref_pos_geo", "/par/rover/base/pos/got/SYS/geo".Replace("SYS", sys), "", ""),
        new GreisCommand(GreisCommandType.print, "got_id", "/par/rover/base/stid/got", "", ""),
      };
    }

    /// <summary>
    /// Copies the shared ParamInfoElements list as it is at call time, eight entries unless
    /// changed, and appends FileCountParam last.
    /// </summary>
    public static GreisCommand[] ParamInfoElementsWithCount
    {
      get
      {
        List<GreisCommand> ss = new List<GreisCommand>();
        ss.AddRange(GreisParamUtilities.ParamInfoElements);
        ss.Add(GreisParamUtilities.FileCountParam);
        return ss.ToArray();
      }
    }

    /// <summary>
    /// The comment joins port and message with '_', so port "a" and msg "PO" give "a_PO". port goes
    /// in the path position and msg in the value position.
    /// </summary>
    public static GreisCommand EmPortDef(string port, string msg)
    {
      return new GreisCommand(GreisCommandType.em, port + "_" + msg, port, msg, "");
    }

    /// <summary>
    /// The em builders put the message spec in the value position and leave the path empty. The
    /// braced suffix follows a ':' after the message name. DmRadioSpec names the same message
    /// without the suffix.
    /// </summary>
    public static GreisCommand[] RadioSpec
    {
      get
      {
        var part1 = "telneren/ms";
        var part2 = "{,,-5}";
        var comm = part1 + ":" + part2;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.em, "ms", String.Empty, comm, "")
        };
      }
    }

    public static GreisCommand[] DmRadioSpec
    {
      get
      {
        var part1 = "telneren/ms";
        var comm = part1;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "dm_ms", String.Empty, comm, "")
        };
      }
    }

    /// <summary>
    /// GnssSpec and GnssSpecNew differ only in the message name ("sP" against "Sp") and the
    /// comment. DmSpec and DmSpecNew pair with them in the same way.
    /// </summary>
    public static GreisCommand[] GnssSpec
    {
      get
      {
        var part1 = "telneren/sP";
        var part2 = "{,,-4}";
        var comm = part1 + ":" + part2;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.em, "sP", String.Empty, comm, "")
        };
      }
    }

    public static GreisCommand[] DmSpec
    {
      get
      {
        var part1 = "telneren/sP";
        var comm = part1;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "dm_sP", String.Empty, comm, "")
        };
      }
    }

    public static GreisCommand[] GnssSpecNew
    {
      get
      {
        var part1 = "telneren/Sp";
        var part2 = "{,,-4}";
        var comm = part1 + ":" + part2;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.em, "Sp", String.Empty, comm, "")
        };
      }
    }

    public static GreisCommand[] DmSpecNew
    {
      get
      {
        var part1 = "telneren/Sp";
        var comm = part1;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "dm_Sp", String.Empty, comm, "")
        };
      }
    }

    /// <summary>
    /// Enables the first twelve messages of Epoch's first group, with the same suffix and the same
    /// "ep1" comment that Epoch uses.
    /// </summary>
    public static GreisCommand[] TrancateEpoch
    {
      get
      {
        var part1 = "telneren/{RD,SX,SI,NN,EL,AZ,EC,E1,E2,E3,E5,El}";
        var part2 = "{,,-1}";
        var comm = part1 + ":" + part2;
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.em, "ep1", String.Empty, comm, "")
        };
      }
    }

    /// <summary>
    /// Uses the out_ command type, and the suffix is given per message inside the braces instead of
    /// once after them. PositionDm names the same two messages under the same "pos" comment.
    /// </summary>
    public static GreisCommand[] Position
    {
      get
      {
        var part1 = "telneren/{PO:{,,-2},PG:{,,-2}}";
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.out_, "pos", String.Empty, part1, "")
        };
      }
    }

    public static GreisCommand[] PositionDm
    {
      get
      {
        var part1 = "telneren/{PO,PG}";
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "pos", String.Empty, part1, "")
        };
      }
    }

    /// <summary>
    /// EpochStart and EpochEnd enable RT and ET on their own, while DmEpoch's first list names them
    /// together with the epoch messages.
    /// </summary>
    public static GreisCommand EpochStart
    {
      get
      {
        return new GreisCommand(GreisCommandType.em, "epochStart", String.Empty, "telneren/RT:{,,-1}", "");
      }
    }

    public static GreisCommand EpochEnd
    {
      get
      {
        return new GreisCommand(GreisCommandType.em, "epochEnd", String.Empty, "telneren/ET:{,,-1}", "");
      }
    }


    /// <summary>
    /// Three em commands, "ep1" to "ep3", each enabling a brace group of messages with the same
    /// suffix. MultiEpoch and MultiDuoEpoch start from a fresh copy of these three and add a
    /// fourth. DmEpoch lists the matching groups for dm_concr.
    /// </summary>
    public static GreisCommand[] Epoch
    {
      get
      {
        var part1 = "telneren/{RD,SX,SI,NN,EL,AZ,EC,E1,E2,E3,E5,El,DC,TC,SS,PO,PG,VG,SG,DP,TO,DO,DL,mu,Ri,Rm}";
        var part2 = "{,,-1}";
        var comm1 = part1 + ":" + part2;

        var part3 = "telneren/{FC,F1,F2,F3,F5,Fl}";
        var part4 = "{,,-1}";
        var comm2 = part3 + ":" + part4;

        var part5 = "telneren/{SC,S2,su,pu}";
        var part6 = "{,,-1}";
        var comm3 = part5 + ":" + part6;

        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.em, "ep1", String.Empty, comm1, ""),
          new GreisCommand(GreisCommandType.em, "ep2", String.Empty, comm2, ""),
          new GreisCommand(GreisCommandType.em, "ep3", String.Empty, comm3, ""),
        };
      }
    }

    public static GreisCommand[] DmEpoch
    {
      get
      {
        var part1 = "telneren/{RT,ET,RD,SX,SI,NN,EL,AZ,ET,EC,E1,E2,E3,E5,El,DC,TC,SS,PO,PG,VG,SG,DP,TO,DO,DL,mu,Ri,Rm}";
        var comm1 = part1;

        var part3 = "telneren/{FC,F1,F2,F3,F5,Fl}";
        var comm2 = part3;

        var part5 = "telneren/{SC,S2,su,pu}";
        var comm3 = part5;

        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "dm_ep1", String.Empty, comm1, ""),
          new GreisCommand(GreisCommandType.dm_concr, "dm_ep2", String.Empty, comm2, ""),
          new GreisCommand(GreisCommandType.dm_concr, "dm_ep3", String.Empty, comm3, ""),
        };
      }
    }

    /// <summary>
    /// Names each message by its full path in a comma-separated list instead of a brace group. SC
    /// and S2 are also in Epoch's third group, and Ri and Rm in its first.
    /// </summary>
    public static GreisCommand[] DmSbas
    {
      get
      {
        var part1 = "telneren/SC,telneren/S2,telneren/Ri,telneren/Rm";
        var comm1 = part1;

        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.dm_concr, "dm_epoch4", String.Empty, comm1, ""),
        };
      }
    }


    /// <summary>
    /// Epoch's three commands plus one "epoch_multy" command for AN and BL, four in all. MultiEpoch
    /// adds mr and AN under the same comment instead. DmDuoEpoch and DmMultiEpoch list the matching
    /// pairs.
    /// </summary>
    public static GreisCommand[] MultiDuoEpoch
    {
      get
      {
        var part = "telneren/{AN:{,,-3},BL:{,,-3}}";
        var res = GreisParamUtilities.Epoch.ToList();
        res.Add(new GreisCommand(GreisCommandType.em, "epoch_multy", String.Empty, part, ""));
        return res.ToArray();
      }
    }

    public static GreisCommand DmDuoEpoch
    {
      get
      {
        var part = "telneren/AN,telneren/BL";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_duo_epoch", String.Empty, part, "");
      }
    }

    public static GreisCommand[] MultiEpoch
    {
      get
      {
        var part = "telneren/{mr:{,,-3},AN:{,,-3}}";
        var res = GreisParamUtilities.Epoch.ToList();
        res.Add(new GreisCommand(GreisCommandType.em, "epoch_multy", String.Empty, part, ""));
        return res.ToArray();
      }
    }
    public static GreisCommand DmMultiEpoch
    {
      get
      {
        var part = "telneren/mr,telneren/AN";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_multi_epoch", String.Empty, part, "");
      }
    }

    /// <summary>
    /// Each message carries its own braced settings inside the group, as in Position.
    /// DmCompassEpoch names the same three messages as a comma-separated list.
    /// </summary>
    public static GreisCommand CompassEpoch
    {
      get
      {
        var part = "telneren/{MR:{0.1,,-3},MA:{0.1,,-4},aV:{0.1,,-5}}";
        return new GreisCommand(GreisCommandType.em, "epoch_comp", String.Empty, part, "");
      }
    }

    public static GreisCommand DmCompassEpoch
    {
      get
      {
        var part = "telneren/MR,telneren/MA,telneren/aV";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_compass_epoch", String.Empty, part, "");
      }
    }

    /// <summary>
    /// QuaCompassEpoch and Qua10HzCompassEpoch differ only in the comment and in the first field
    /// inside the braces: empty here and "0.1" there. DmQuaCompassEpoch names the message alone.
    /// </summary>
    public static GreisCommand QuaCompassEpoch
    {
      get
      {
        var part = "telneren/AR:{,,-3}";
        return new GreisCommand(GreisCommandType.em, "qua_comp", String.Empty, part, "");
      }
    }

    public static GreisCommand Qua10HzCompassEpoch
    {
      get
      {
        var part = "telneren/AR:{0.1,,-3}";
        return new GreisCommand(GreisCommandType.em, "qua_10_comp", String.Empty, part, "");
      }
    }

    public static GreisCommand DmQuaCompassEpoch
    {
      get
      {
        var part = "telneren/AR";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_qua_compass_epoch", String.Empty, part, "");
      }
    }

    /// <summary>
    /// The Duo pair relates the same way: only that first field differs, and both use the comment
    /// "duo_comp".
    /// </summary>
    public static GreisCommand DuoCompassEpoch
    {
      get
      {
        var part = "telneren/ha:{,,-3}";
        return new GreisCommand(GreisCommandType.em, "duo_comp", String.Empty, part, "");
      }
    }

    public static GreisCommand Duo10HzCompassEpoch
    {
      get
      {
        var part = "telneren/ha:{0.1,,-3}";
        return new GreisCommand(GreisCommandType.em, "duo_comp", String.Empty, part, "");
      }
    }

    public static GreisCommand DmDuoCompassEpoch
    {
      get
      {
        var part = "telneren/ha";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_duo_compass_epoch", String.Empty, part, "");
      }
    }

    /// <summary>
    /// Driver 'c' gives a "modem_port" read of "/par/modem/c/port", followed by the mode and state
    /// reads of GetModemModeAndStatePacket: three commands in that order.
    /// </summary>
    public static List<GreisCommand> GetModemPortModeStatePacket(char modemDriver)
    {
      var c = new List<GreisCommand>
        {
          new GreisCommand(GreisCommandType.print, "modem_port", RootInputValue(GreisRootParams.Modem) + GreisParamSeparator + modemDriver + GreisParamSeparator + "port", "", "")
        };
      c.AddRange(GreisParamUtilities.GetModemModeAndStatePacket(modemDriver.ToString()));
      return c;
    }

    public static GreisCommand[] BltPacket
    {
      get
      {
        return new GreisCommand[]
        {
          GreisParamUtilities.GetBltCurAddrClientPack('a', "blt/a"),
          GreisParamUtilities.GetBltCurAddrClientPack('b', "blt/b")
        };
      }
    }

    public static GreisCommand[] BltChanPacket
    {
      get
      {
        return new GreisCommand[]
        {
          GreisParamUtilities.GetBltChanAddrClientPack('a', "blt/a"),
          GreisParamUtilities.GetBltChanAddrClientPack('b', "blt/b")
        };
      }
    }

    /// <summary>
    /// Driver 'c' gives "/par/modem/c/inf/dev/rev". GetRadioModemSw and GetRadioModemMcu read
    /// ".../auto/inf/sw" and ".../auto/inf/mcu" under the same "modem_rev" comment.
    /// </summary>
    public static GreisCommand GetModemRevision(char modemDriver)
    {
      return new GreisCommand(GreisCommandType.print, "modem_rev", RootInputValue(GreisRootParams.Modem) + GreisParamSeparator + modemDriver + GreisParamSeparator + "inf" + GreisParamSeparator + "dev" + GreisParamSeparator + "rev", "", "");
    }

    public static GreisCommand GetRadioModemSw(char modemDriver)
    {
      return new GreisCommand(GreisCommandType.print, "modem_rev", RootInputValue(GreisRootParams.Modem) + GreisParamSeparator + modemDriver + GreisParamSeparator + "auto" + GreisParamSeparator + "inf" + GreisParamSeparator + "sw", "", "");
    }

    public static GreisCommand GetRadioModemMcu(char modemDriver)
    {
      return new GreisCommand(GreisCommandType.print, "modem_rev", RootInputValue(GreisRootParams.Modem) + GreisParamSeparator + modemDriver + GreisParamSeparator + "auto" + GreisParamSeparator + "inf" + GreisParamSeparator + "mcu", "", "");
    }

    /// <summary>
    /// The path is written inline and equals DriverInputValue with ModemMode. The mode text is sent
    /// as given.
    /// </summary>
    public static GreisCommand SetModemModePacket(string modemDriver, string mode)
    {
      return new GreisCommand(GreisCommandType.set, "modem_mode", "/par/modem/" + modemDriver + "/mode", mode, "");
    }

    /// <summary>
    /// Uses the three-argument constructor, unlike the five-argument calls elsewhere. ParseOutToEm
    /// produces text of the form this command sends.
    /// </summary>
    public static GreisCommand SetModemOutputPacket(string output)
    {
      // A raw command sends its text as it is: the em command that puts the outputs back.
      return new GreisCommand(GreisCommandType.raw, "modem_out", output);
    }

    /// <summary>
    /// Reads the modem mode, and requests "/par/out/&lt;port&gt;" with the 'on' type. ParseOutToEm
    /// can turn a "/par/out/..." reply into em text, which SetModemOutputPacket then sends.
    /// </summary>
    public static GreisCommand[] ModemModeStorePacket(string port, string modemDriver)
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.print, "modem_mode", "/par/modem/" + modemDriver + "/mode", "", ""),
        new GreisCommand(GreisCommandType.on, "modem_out", "/par/out/" + port, "", "")
      };
    }

    public static GreisCommand[] SetModemModeOffPacket(string modemDriver)
    {
      return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.set, "modem_mode", "/par/modem/" + modemDriver + "/mode", "off", "")
        };
    }

    /// <summary>
    /// Mode, then state, for the driver. These two also form the tail of
    /// GetModemPortModeStatePacket.
    /// </summary>
    public static GreisCommand[] GetModemModeAndStatePacket(string modemDriver)
    {
      return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "modem_mode", "/par/modem/" + modemDriver + "/mode", "", ""),
          new GreisCommand(GreisCommandType.print, "modem_state", "/par/modem/" + modemDriver + "/state", "", "")
        };
    }

    /// <summary>
    /// Sets the modem driver "off" and its mode to "uhf" first, then appends the eight
    /// GetTr2DCOnPacket steps, ten commands in all. GetNotTr2DCOffPacket sets the driver back "on"
    /// before the reverse steps.
    /// </summary>
    public static GreisCommand[] GetNotTr2DCOnPacket(string port, string modemDriver, string term)
    {
      var res = new List<GreisCommand>()
        {
          new GreisCommand(GreisCommandType.set, "modem_driver_off", "/par/modem/" + modemDriver + "/driver", "off", ""),
          new GreisCommand(GreisCommandType.set, "modem_mode_auto", "/par/modem/" + modemDriver + "/mode", "uhf", "")
        };
      res.AddRange(GetTr2DCOnPacket(port, term));
      return res.ToArray();
    }

    public static GreisCommand[] GetTr2DCOnPacket(string port, string term)
    {
      // Step order: the terminal's echo goes to /dev/null and its imode to cmd. A dm_port command
      // is sent for port, and the port rate is set to "115200". The port's echo is then cleared
      // and its imode set to echo, and only after that is its echo pointed at "/" + term. Last,
      // the terminal's eoff is set to "#OFF#", with the quotes as part of the value. term and port
      // are used as path prefixes.
      return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.set, "modem_echo", term + "/echo", "/dev/null", ""),
          new GreisCommand(GreisCommandType.set, "modem_imode", term + "/imode", "cmd", ""),
          new GreisCommand(GreisCommandType.dm_port, "modem_dm", "", port, ""),
          new GreisCommand(GreisCommandType.set, "modem_rate", port + "/rate", "115200", ""),
          new GreisCommand(GreisCommandType.set, "modem_port_echo_off", port + "/echo", "/dev/null", ""),
          new GreisCommand(GreisCommandType.set, "modem_port_imode", port + "/imode", "echo", ""),
          new GreisCommand(GreisCommandType.set, "modem_port_echo_on", port + "/echo", "/"+term, ""),
          new GreisCommand(GreisCommandType.set, "modem_port_off", term + "/eoff", "\"#OFF#\"", "")
        };
    }

    public static GreisCommand[] GetTr2DCOffPacket(string port, string term)
    {
      // Four sets: the terminal's echo goes to /dev/null and its imode to cmd, then the same for
      // the port. The rate and eoff values set by GetTr2DCOnPacket are left as they are.
      return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.set, "modem_echo", term + "/echo", "/dev/null", ""),
          new GreisCommand(GreisCommandType.set, "modem_imode", term + "/imode", "cmd", ""),
          new GreisCommand(GreisCommandType.set, "modem_port_echo_on", port + "/echo", "/dev/null", ""),
          new GreisCommand(GreisCommandType.set, "modem_port_imode", port + "/imode", "cmd", "")
        };
    }

    public static GreisCommand[] GetNotTr2DCOffPacket(string port, string modemDriver, string term)
    {
      // Sets the modem driver "on" first, then the four GetTr2DCOffPacket steps, five commands in
      // all.
      var res = new List<GreisCommand>()
        {
          new GreisCommand(GreisCommandType.set, "modem_driver_on", "/par/modem/" + modemDriver + "/driver", "on", ""),
        };
      res.AddRange(GetTr2DCOffPacket(port, term));
      return res.ToArray();
    }

    /// <summary>
    /// The current terminal is switched to echo mode and forwards to the port, which chains a
    /// second device. The echo target is set first: once in echo mode the terminal takes no more
    /// commands.
    /// </summary>
    public static GreisCommand[] GetDaisyChainPacket(string port, string term)
    {
      // With port "dev/ser/b" and term "/cur/term", this sets "/cur/term/echo" to "/dev/ser/b" and
      // then "/cur/term/imode" to "echo".
      return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.set, "cur_term_echo", term + "/echo", "/" + port, ""),
          new GreisCommand(GreisCommandType.set, "cur_term_imode", term + "/imode", "echo", "")
        };
    }

    /// <summary>
    /// The same command as FileExistsPack, typed as IGreisCommand.
    /// </summary>
    public static IGreisCommand GetFileAttr(string f)
    {
      return new GreisCommand(GreisCommandType.print, f, "/log/" + f, "", "");
    }

    /// <summary>
    /// Uses the 'on' type, not print, as do AllParamsPacket, with the whole "/" tree, and
    /// SlotSignalsParam.
    /// </summary>
    public static GreisCommand OptionsPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.on, "opts", "opts", "", "");
      }
    }

    public static GreisCommand AllParamsPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.on, "parOn", "/", "", "");
      }
    }

    /// <summary>
    /// Sets "reset" to "y". ResetRtkPacket instead sets "/par/pos/pd/reset" to "on".
    /// </summary>
    public static GreisCommand ResetPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "reset", "reset", "y", "");
      }
    }

    public static GreisCommand ResetRtkPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "resetRtk", "/par/pos/pd/reset", "on", "");
      }
    }

    /// <summary>
    /// InitParPacket, ClearNVRAMPacket and InitFsPacket use the init type with the target in the
    /// path position. StatFsPacket reads "/par/stat/fsinit".
    /// </summary>
    public static GreisCommand InitParPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.init, "initPar", "/par/", "", "");
      }
    }

    public static GreisCommand ClearNVRAMPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.init, "ClearNVRAM", "/dev/nvm/a", "", "");
      }
    }

    public static GreisCommand InitFsPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.init, "InitFs", "/dev/blk/a", "", "");
      }
    }

    public static GreisCommand StatFsPacket
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "StatFs", "/par/stat/fsinit", "", "");
      }
    }

    /// <summary>
    /// GetAttParam and GetMultiRtk pass relative paths, "att/mode" and "pos/pd/multirtk", without
    /// the "/par" prefix.
    /// </summary>
    public static GreisCommand GetAttParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "att", "att/mode", "", "");
      }
    }
    
    public static GreisCommand GetMultiRtk
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "mrt", "pos/pd/multirtk", "", "");
      }
    }

    /// <summary>
    /// Reads the same path as the "comp_out" request of CompassSendPack, under its own "comp"
    /// comment. GetGyroParam likewise shares its path with "gyro_k" of GyroSendPack.
    /// </summary>
    public static GreisCommand GetCompassParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "comp", "/par/dev/compass/out", "", "");
      }
    }

    public static GreisCommand GetLevelsParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "accel", "/par/dev/accel/init", "", "");
      }
    }
    public static GreisCommand GetGyroParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "gyro", "/par/dev/gyro/calib/k", "", "");
      }
    }

    /// <summary>
    /// Its reply, prefixed "/par/raw/rinex=", is the text ParseSignalSlots takes apart.
    /// </summary>
    public static GreisCommand SlotSignalsParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.on, "slots", "/par/raw/rinex", "", "");
      }
    }

    /// <summary>
    /// Name "abc" gives comment "opt_abc" and path "/par/opts/abc/cur"; the name is inserted
    /// unchanged.
    /// </summary>
    public static GreisCommand CheckOption(string name)
    {
      return new GreisCommand(GreisCommandType.print, "opt_" + name, "/par/opts/" + name + "/cur", "", "");
    } 

    /// <summary>
    /// These three setters send "on" for true and "off" for false. GetSpoofParams reads the same
    /// three paths under the same comments: "spoofMode", "spoofPos" and "adv".
    /// </summary>
    public static GreisCommand SetSpoofMode(bool mode)
    {
      return new GreisCommand(GreisCommandType.set, "spoofMode", "/par/raw/spoof/mode", mode ? "on" : "off", "");
    }

    public static GreisCommand SetSpoofPos(bool mode)
    {
      return new GreisCommand(GreisCommandType.set, "spoofPos", "/par/raw/spoof/pos", mode ? "on" : "off", "");
    }

    public static GreisCommand SetIndependentLock(bool mode)
    {
      return new GreisCommand(GreisCommandType.set, "adv", "lock/adv/guide", mode ? "on" : "off", "");
    }

    public static GreisCommand[] GetSpoofParams
    {
      get
      {
        // The fourth request asks for "lock/adv/guide" again, with the 'on' type, under
        // "adv_detail", next to the list read of the same path.
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "spoofMode", "/par/raw/spoof/mode", "", ""),
          new GreisCommand(GreisCommandType.print, "spoofPos", "/par/raw/spoof/pos", "", ""),
          new GreisCommand(GreisCommandType.print, "adv", "lock/adv/guide", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.on, "adv_detail", "lock/adv/guide", "", ""),
        };
      }
    }

    /// <summary>
    /// SpoofEm and GyroEm pair with their Dm counterparts by message name. "sj" and "aV" carry the
    /// braced suffix only in the em form.
    /// </summary>
    public static GreisCommand SpoofEm
    {
      get
      {
        return new GreisCommand(GreisCommandType.em, "spoofStart", String.Empty, "telneren/sj:{,,-7}", "");
      }
    }

    public static GreisCommand SpoofDm
    {
      get
      {
        var part = "telneren/sj";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_spoof", String.Empty, part, "");
      }
    }

    public static GreisCommand GyroEm
    {
      get
      {
        return new GreisCommand(GreisCommandType.em, "gyroStart", String.Empty, "telneren/aV:{0.02,,-5}", "");
      }
    }

    public static GreisCommand GyroDm
    {
      get
      {
        var part = "telneren/aV";
        return new GreisCommand(GreisCommandType.dm_concr, "dm_gyro", String.Empty, part, "");
      }
    }

    /// <summary>
    /// Maps each satellite system to a dictionary from slot number to signal name, id and offset.
    /// The whole result is null if no system block is found, if a block has no signal entry of the
    /// required shape, or if a slot number does not parse.
    /// </summary>
    internal static Dictionary<SatSystem, Dictionary<int, SignalFreq>> ParseSignalSlots(string outReply)
    {
      var replyNoPar = outReply.Replace("/par/raw/rinex=", "");
      // Removing all whitespace lets the later patterns ignore spacing, so "offs = -1.5" parses
      // like "offs=-1.5".
      var noPar = new string(replyNoPar.Where((char aChar) => !char.IsWhiteSpace(aChar)).ToArray());
      var signalSlots = new Dictionary<SatSystem, Dictionary<int, SignalFreq>>();

      // The DEPTH balancing group pushes on each '{' and pops on each '}', and (?(DEPTH)(?!))
      // fails the match unless every brace is closed. So "gps={1={...},2={...}}" matches as one
      // block, and the names nested inside it are consumed with it.
      var systems = Regex.Matches(noPar, @"(\w+)=({(?>{(?<DEPTH>)|}(?<-DEPTH>)|[^{}]+)*}(?(DEPTH)(?!)))", RegexOptions.Multiline);

      if (systems.Count == 0) return null;

      foreach (Group systemsGroup in systems)
      {
        foreach (Capture systemCapture in systemsGroup.Captures)
        {
          // Runs the same pattern on the block text alone to get its name (group 1) and its braced
          // body (group 2).
          Match system = Regex.Match(systemCapture.Value, @"(\w+)=({(?>{(?<DEPTH>)|}(?<-DEPTH>)|[^{}]+)*}(?(DEPTH)(?!)))", RegexOptions.Multiline);

          if (system.Groups.Count < 3) return null;

          var name = system.Groups[1].Value;
          var sat = SatSystem.UNKN;
          // "comp" maps to BDS. Other names are upper-cased and parsed as SatSystem names.
          // Unrecognised names all share the single UNKN entry.
          switch (name)
          {
            case "comp":
              sat = SatSystem.BDS;
              break;
            default:
              SatSystem tmp;
              if (Enum.TryParse(name.ToUpperInvariant(), out tmp))
              {
                sat = tmp;
              }
              break;
          }

          if (!signalSlots.ContainsKey(sat)) signalSlots.Add(sat, new Dictionary<int, SignalFreq>());

          // Each signal must have the shape slot={sgn=...,id=...,offs=...}, with a decimal point
          // in offs; fields after offs are ignored. "3={sgn=ab,id=cd,offs=-1.5}" gives slot 3,
          // Name "ab", Id "cd" and Offsets -1.5.
          var signalsSats = Regex.Matches(system.Groups[2].Value, @"(\d+)=({sgn=([^,{}]+),id=([^,{}]+),offs=(-?\d+\.\d+)(,*[^{}]*)*})", RegexOptions.Multiline);

          if (signalsSats.Count == 0) return null;

          foreach (Match signal in signalsSats)
          {
            if (signal.Groups.Count < 6) return null;

            var str = signal.Groups[1].Value;
            int slot;
            if (str == null || !int.TryParse(str, out slot)) return null;

            var signalFreq = new SignalFreq { Name = signal.Groups[3].Value, Id = signal.Groups[4].Value };
            var offsetStr = signal.Groups[5].Value;
            float offset;
            // If the offset text does not parse, Offsets keeps its default.
            if (offsetStr != null && float.TryParse(offsetStr, NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
            {
              signalFreq.Offsets = offset;
            }

            // Dictionary.Add throws ArgumentException for a slot already present under the same
            // system, including two unrecognised systems that share a slot under UNKN. Nothing
            // here catches it.
            signalSlots[sat].Add(slot, signalFreq);
          }
        }
      }
      return (signalSlots.Count) == 0 ? null : signalSlots;

    }

    /// <summary>
    /// File "base.log" with letter 'b' gives comment "create_base.log" and data "base.log:b".
    /// </summary>
    public static GreisCommand CreateFilePack(string fileName, char fileL)
    {
      return new GreisCommand(GreisCommandType.create, "create_" + fileName, fileName + ":" + fileL, "", "");
    }

    /// <summary>
    /// Points "/cur/file/&lt;letter&gt;" at the file name. GetCurFile reads that path back with the
    /// get type rather than print.
    /// </summary>
    public static GreisCommand SetCurFile(string fileName, char fileL)
    {
      return new GreisCommand(GreisCommandType.set, "set_" + fileName, "/cur/file/" + fileL, fileName, "");
    }

    public static GreisCommand GetCurFile(char fileL)
    {
      return new GreisCommand(GreisCommandType.get, "get_" + fileL, "/cur/file/" + fileL, "", "");
    }

    public static IGreisCommand[] SetCurFileParams(char fileL, int mask, double interval, string msgs = "def")
    {
      // Three sets for one file letter: the mask under "/par/out/elm/cur/file/<letter>", the
      // period under "/par/log/<letter>/sc/period", and the message set under
      // "/par/log/<letter>/msgs". The interval uses invariant formatting, so 0.5 is sent as "0.5"
      // on any locale.
      var res = new IGreisCommand[]
      {
        new GreisCommand(GreisCommandType.set, "mask", "/par/out/elm/cur/file/" + fileL, mask.ToString(), ""),
        new GreisCommand(GreisCommandType.set, "interval", "/par/log/" + fileL + "/sc/period", interval.ToString(CultureInfo.InvariantCulture), ""),
        new GreisCommand(GreisCommandType.set, "msgs", "/par/log/" + fileL + "/msgs", msgs, ""),
      };
      return res;
    }

    /// <summary>
    /// Sends "&lt;msgs&gt;:&lt;interval&gt;" for "/cur/file/&lt;letter&gt;"; with interval 1 and
    /// the default msgs, the value is "def:1".
    /// </summary>
    public static GreisCommand StartFile(char fileL, double interval, string msgs = "def")
    {
      return new GreisCommand(GreisCommandType.em, "start" + fileL, "/cur/file/" + fileL, msgs + ":" + interval.ToString(CultureInfo.InvariantCulture), "");
    }

    /// <summary>
    /// Uses dm_port with the current-file path in the value position, the same shape as DmPort.
    /// </summary>
    public static GreisCommand StopFile(char fileL)
    {
      return new GreisCommand(GreisCommandType.dm_port, "stop" + fileL, "", "/cur/file/" + fileL, "");
    }

    public static GreisCommand DmPort(string port)
    {
      return new GreisCommand(GreisCommandType.dm_port, "dm_" + port, "", port, "");
    }

    /// <summary>
    /// Four raw event commands, each with a quoted key=value text. The DYM entry is fixed at
    /// "STATIC" because its second placeholder is always empty. Site name and antenna type are
    /// inserted as given. The height gets "s" appended when antSlant is true, so "1.500" with true
    /// gives event,"_ANH=1.500s".
    /// </summary>
    public static GreisCommand[] AntFreeEventClientPack(string siteName, string antType, string antHeqight, bool antSlant)
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.raw, "free_DYM", String.Format(CultureInfo.InvariantCulture, "event,\"_DYM={0}{1}\"", "STATIC", String.Empty ), "", ""),
        new GreisCommand(GreisCommandType.raw, "free_site", String.Format(CultureInfo.InvariantCulture, "event,\"_SIT={0}\"", siteName), "", ""),
        new GreisCommand(GreisCommandType.raw, "free_antType", String.Format(CultureInfo.InvariantCulture, "event,\"_ANT={0}\"", antType), "", ""),
        new GreisCommand(GreisCommandType.raw, "free_antHei", String.Format(CultureInfo.InvariantCulture, "event,\"_ANH={0}{1}\"", antHeqight, antSlant ? "s" : String.Empty), "", "")
      };
    }

    /// <summary>
    /// Six reads whose comments are exactly the cases of ParseSpectrumConditionReply.
    /// </summary>
    public static GreisCommand[] GetSpectrumConditionPack
    {
      get
      {
        return new GreisCommand[]
        {
          GreisParamUtilities.GetAgcPercents(),
          GreisParamUtilities.GetAjmMode(),
          GreisParamUtilities.GetCurFreq(),
          GreisParamUtilities.GetLockElm(),
          GreisParamUtilities.GetNAver(),
          GreisParamUtilities.GetAntCurinp()
        };
      }
    }

    /// <summary>
    /// Single-antenna statistics. The "agc_mean" comment here is what makes
    /// ParseSpecByAntsStatisticReply treat the whole reply set as one antenna.
    /// </summary>
    public static GreisCommand[] GetSpectrumStatisticPack
    {
      get
      {
        return new GreisCommand[]
        {
          GreisParamUtilities.GetAgcMean(),
          GreisParamUtilities.GetAgcRms(),
          GreisParamUtilities.GetSpectrMean(),
          GreisParamUtilities.GetAntCurinp(),
          GreisParamUtilities.GetSpectrCalib(),
          GreisParamUtilities.GetSpectrCalibext()
        };
      }
    }

    /// <summary>
    /// Per-antenna comments end in "_1" or "_2", while ant_curinp has no suffix.
    /// ParseSpecByAntsStatisticReply adds ant_curinp to each antenna's subset, and
    /// ParseStatisticReply strips the suffix so it can reuse the single-antenna cases.
    /// </summary>
    public static GreisCommand[] GetSpectrumStatisticDuoPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "agc_mean_1", "/par/spectr/ant1/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_mean_2", "/par/spectr/ant2/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_1", "/par/spectr/ant1/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_2", "/par/spectr/ant2/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_1", "/par/spectr/ant1/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_2", "/par/spectr/ant2/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_1", "/par/spectr/ant1/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_2", "/par/spectr/ant2/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_1", "/par/spectr/ant1/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_2", "/par/spectr/ant2/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "ant_curinp", "/par/ant/curinp", "", "")
        };
      }
    }

    /// <summary>
    /// Four-antenna form of the Duo pack, with the same comment scheme: "_1" to "_4" plus the
    /// shared ant_curinp.
    /// </summary>
    public static GreisCommand[] GetSpectrumStatisticQuaPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "agc_mean_1", "/par/spectr/ant1/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_mean_2", "/par/spectr/ant2/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_mean_3", "/par/spectr/ant3/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_mean_4", "/par/spectr/ant4/agc/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_1", "/par/spectr/ant1/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_2", "/par/spectr/ant2/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_3", "/par/spectr/ant3/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "agc_rms_4", "/par/spectr/ant4/agc/rms", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_1", "/par/spectr/ant1/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_2", "/par/spectr/ant2/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_3", "/par/spectr/ant3/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_mean_4", "/par/spectr/ant4/mean", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_1", "/par/spectr/ant1/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_2", "/par/spectr/ant2/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_3", "/par/spectr/ant3/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calib_4", "/par/spectr/ant4/calib", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_1", "/par/spectr/ant1/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_2", "/par/spectr/ant2/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_3", "/par/spectr/ant3/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "spectr_calibext_4", "/par/spectr/ant4/calibext", "", ""),
          new GreisCommand(GreisCommandType.print, "ant_curinp", "/par/ant/curinp", "", "")
        };

      }
    }

    /// <summary>
    /// Three overloads. With a number, "/par/spectr/out/&lt;num&gt;" is set to "y". With no
    /// argument, "/par/spectr/out" is set to "y". The CollectMode overload sets "/par/spectr/out"
    /// to "on" whatever mode is passed.
    /// </summary>
    public static GreisCommand SpecOutCommand(int num)
    {
      return new GreisCommand(GreisCommandType.set, "spectr_enable", "/par/spectr/out/" + num, "y", "");
    }

    public static GreisCommand SetSpectrLogPoint(string logPoint = "filt")
    {
      return new GreisCommand(GreisCommandType.set, "spectr_logPoint", "/par/spectr/log_point", logPoint, "");
    }

    public static GreisCommand SpecOutCommand()
    {
      return new GreisCommand(GreisCommandType.set, "spectr_enable", "/par/spectr/out", "y", "");
    }

    public static GreisCommand SpecOutCommand(CollectMode mode)
    {
      return new GreisCommand(GreisCommandType.set, "spectr_enable", "/par/spectr/out", "on", "");
    }

    /// <summary>
    /// Appends "&amp;size" to the file path, so "a.log" gives "/log/a.log&amp;size".
    /// </summary>
    public static GreisCommand FileSizeCommand(string file)
    {
      return new GreisCommand(GreisCommandType.print, "size", "/log/" + file + "&size", "", "");
    }

    public static GreisCommand FileContentCommand(string file)
    {
      // As in GetGetCommand, the full get text, including its fixed brace options, goes in the
      // data position.
      return new GreisCommand(GreisCommandType.get, "log", "get,/log/" + file + ":{,64,,,-101}", "", "");
    }

    public static GreisCommand SetJobCommand(int jobNumber)
    {
      return new GreisCommand(GreisCommandType.set, "set_rtpk_job", "/par/rtpk/job", jobNumber.ToString(), "");
    }

    public static GreisCommand GetJobCommand()
    {
      return new GreisCommand(GreisCommandType.print, "get_rtpk_job", "/par/rtpk/job", "", "");
    }

    public static GreisCommand SetRtpkFile(string file)
    {
      return new GreisCommand(GreisCommandType.set, "set_rtpk_file", "/par/rtpk/file", file, "");
    }

    /// <summary>
    /// The argument is used as a file letter: 'b' sets the output port to "/cur/file/b".
    /// GetCurEpochCommand uses its letter the same way.
    /// </summary>
    public static GreisCommand OutRtcm3ToFile(char port)
    {
      return new GreisCommand(GreisCommandType.set, "set_rtcm", "/par/rtcm3/rover/out/port", "/cur/file/" + port, "");
    }

    public static GreisCommand GetCurEpochCommand(char port)
    {
      return new GreisCommand(GreisCommandType.print, "cur_epoch", "/par/out/epochs/cur/file/" + port, "", "");
    }

    /// <summary>
    /// SpecInitParam reads these three settings back under the same comments. The integers use
    /// invariant formatting; mAver is sent as given.
    /// </summary>
    public static GreisCommand[] SpecInitCommand(int nAver, string mAver, int nOut)
    {
      return new GreisCommand[] 
      {
        new GreisCommand(GreisCommandType.set, "n_aver", "/par/spectr/n_aver", nAver.ToString(CultureInfo.InvariantCulture), ""),
        new GreisCommand(GreisCommandType.set, "m_aver", "/par/spectr/m_aver", mAver, ""),
        new GreisCommand(GreisCommandType.set, "n_out", "/par/spectr/n_out", nOut.ToString(CultureInfo.InvariantCulture), "")
      };
    }

    public static GreisCommand[] SpecInitParam
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "n_aver", "/par/spectr/n_aver", "", ""),
          new GreisCommand(GreisCommandType.print, "m_aver", "/par/spectr/m_aver", "", ""), 
          SpecNOutParam
        };
      }
    }

    public static GreisCommand SpecNOutParam
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "n_out", "/par/spectr/n_out", "", "");
      }
    }

    /// <summary>
    /// Wraps in an array the same command that SpecStopLsCommand returns alone.
    /// </summary>
    public static GreisCommand[] SpecStopCommand
    {
      get
      {
        return new GreisCommand[] 
        {
          new GreisCommand(GreisCommandType.set, "spectr disable", "/par/spectr/out", "off", "")
        };
      }
    }

    public static GreisCommand SpecStopLsCommand
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "spectr disable", "/par/spectr/out", "off", "");
      }
    }

    public static GreisCommand CheckSpecCommand
    {
      get
      {
        return new GreisCommand(GreisCommandType.print, "spectr state", "/par/spectr/state", "", "");
      }
    }

    /// <summary>
    /// Order matters: ParseSpecParamReply takes the first reply as the frequencies and the second
    /// as the names, so frq0 must stay before name.
    /// </summary>
    public static GreisCommand[] GetSpectrumParamPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "frq0", "/par/spectr/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name", "/par/spectr/name", "", "") { IsList = true },
        };
      }
    }

    /// <summary>
    /// Keeps frq0 and name first for ParseSpecParamReply. ParseSpecByAntsParamReply finds curStep,
    /// ajm_bands and ajm_mode by comment, so their order is free.
    /// </summary>
    public static GreisCommand[] GetNewSpectrumParamPack
    {
      get
      {
        return new GreisCommand[]
          {
            new GreisCommand(GreisCommandType.print, "frq0", "/par/spectr/frq0", "", "") { IsList = true },
            new GreisCommand(GreisCommandType.print, "name", "/par/spectr/name", "", "") { IsList = true },
            new GreisCommand(GreisCommandType.print, "curStep", "/par/spectr/curstep", "", "") { IsList = true },
            new GreisCommand(GreisCommandType.print, "ajm_bands", "/par/ajm/band", "", "") { IsList = true },
            new GreisCommand(GreisCommandType.print, "ajm_mode", "/par/ajm/mode", "", "")
          };
      }
    }

    /// <summary>
    /// ParseSpecByAntsParamReply selects frq0_i and name_i with Where, which keeps this order, so
    /// each frequency request must come before its names request.
    /// </summary>
    public static GreisCommand[] GetSpectrumDuoParamPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "frq0_1", "/par/spectr/ant1/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_1", "/par/spectr/ant1/name", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "frq0_2", "/par/spectr/ant2/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_2", "/par/spectr/ant2/name", "", "") { IsList = true },
        };
      }
    }

    public static GreisCommand[] GetSpectrumQuatroParamPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "frq0_1", "/par/spectr/ant1/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_1", "/par/spectr/ant1/name", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "frq0_2", "/par/spectr/ant2/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_2", "/par/spectr/ant2/name", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "frq0_3", "/par/spectr/ant3/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_3", "/par/spectr/ant3/name", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "frq0_4", "/par/spectr/ant4/frq0", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "name_4", "/par/spectr/ant4/name", "", "") { IsList = true },
        };
      }
    }

    /// <summary>
    /// ParseOutAll strips a "/par/out=" prefix from such a reply before it looks for port blocks.
    /// </summary>
    public static GreisCommand OutOnCommand
    {
      get
      {
        return new GreisCommand(GreisCommandType.on, "outOn", "out", "", "");
      }
    }

    /// <summary>
    /// Driver 'c' sets "/par/modem/c/port" to "/dev/ser/e".
    /// </summary>
    public static IGreisCommand SetSerE(char driver)
    {
      return new GreisCommand(GreisCommandType.set, "setSerE", "/par/modem/" + driver + "/port", "/dev/ser/e", "");
    }

    #endregion packs

    #region calibrations

    #region Compass

    /// <summary>
    /// The comments match the cases of ParseCompassProgressReply one for one.
    /// </summary>
    public static GreisCommand[] CompassSendPackProgr
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "comp_res", "/par/dev/compass/calibr/result", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_progr", "/par/dev/compass/calibr/progr", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_col", "/par/dev/compass/calibr/iscollected", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_check", "/par/dev/compass/calibr/ischecked", "", "")
        };
      }
    }

    /// <summary>
    /// The comments match ParseCompassDeviceReply, which reads comp_prm both as raw text and as a
    /// float array.
    /// </summary>
    public static GreisCommand[] CompassSendPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "comp_res", "/par/dev/compass/calibr/result", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_out", "/par/dev/compass/out", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_varnb", "/par/dev/compass/varnb", "", ""),
          new GreisCommand(GreisCommandType.print, "comp_prm", "/par/dev/compass/calib/prm", "", "") { IsList = true },
        };
      }
    }

    public static GreisCommand InitCompassCalib(bool par)
    {
      return new GreisCommand(GreisCommandType.set, "compCalibInit", "/par/dev/compass/init", par ? "y" : "n", "");
    }

    public static GreisCommand[] StartCompassCalib(bool par, float varnB)
    {
      // Init "y" first, then the varnb value in invariant format (0.25f is sent as "0.25"), then
      // calibr "y".
      return new GreisCommand[]
      {
        InitCompassCalib(true),
        new GreisCommand(GreisCommandType.set, "setVarnB", "/par/dev/compass/varnb", varnB.ToString(CultureInfo.InvariantCulture), ""),
        new GreisCommand(GreisCommandType.set, "setCalibr", "/par/dev/compass/calibr", "y", "")
      };
    }

    public static GreisCommand SaveCompassCalib
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "comp_save", "/par/dev/compass/save", "yes", "");
      }
    }

    #endregion Compass

    #region Levels

    /// <summary>
    /// The comments match ParseAccelProgressReply.
    /// </summary>
    public static GreisCommand[] LevelsSendPackProgr
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "accel_res", "/par/dev/accel/calib/result", "", ""),
          new GreisCommand(GreisCommandType.print, "accel_progr", "/par/dev/accel/calibr/progr", "", ""),
          new GreisCommand(GreisCommandType.print, "accel_orient", "/par/dev/accel/calibr/orient", "", "")
        };
      }
    }

    /// <summary>
    /// The comments match ParseAccelDeviceReply.
    /// </summary>
    public static GreisCommand[] LevelsSendPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "accel_res", "/par/dev/accel/calib/result", "", ""),
          new GreisCommand(GreisCommandType.print, "accel_prm", "/par/dev/accel/calib/prm", "", ""){ IsList = true }
        };
      }
    }

    #endregion Levels

    #region Gyro

    /// <summary>
    /// Read by ParseIndGyroDeviceReply, which expects each reply as three space-separated
    /// name=value tokens.
    /// </summary>
    public static GreisCommand[] IndGyroSendPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "gyro_acc", "/par/imu/acc", "", ""),
          new GreisCommand(GreisCommandType.print, "gyro_w", "/par/imu/gyro", "", "")
        };
      }
    }

    /// <summary>
    /// The comments match ParseGyroDeviceReply. IndGyroSendPack also uses "gyro_w", for a different
    /// path, and each parser reads it its own way: one float here, three there.
    /// </summary>
    public static GreisCommand[] GyroSendPack
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "gyro_res", "/par/dev/gyro/calibr/result", "", ""),
          new GreisCommand(GreisCommandType.print, "gyro_k", "/par/dev/gyro/calib/k", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "gyro_offs", "/par/dev/gyro/calib/offs", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "gyro_prm", "/par/dev/gyro/calib/prm", "", "") { IsList = true },
          new GreisCommand(GreisCommandType.print, "gyro_w", "/par/dev/gyro/calib/w", "", "") { IsList = true }
        };
      }
    }

    public static GreisCommand[] GyroSendPackProgr
    {
      get
      {
        return new GreisCommand[]
        {
          new GreisCommand(GreisCommandType.print, "gyro_res", "/par/dev/gyro/calibr/result", "", ""),
          new GreisCommand(GreisCommandType.print, "gyro_progr", "/par/dev/gyro/calibr/progr", "", "")
        };
      }
    }

    public static GreisCommand InitGyroCalib(bool par)
    {
      return new GreisCommand(GreisCommandType.set, "gyroCalibInit", "/par/dev/gyro/init", par ? "y" : "n", "");
    }

    public static GreisCommand[] StartGyroCalib(bool par, float w)
    {
      return new GreisCommand[]
      {
        GreisParamUtilities.InitGyroCalib(true),
        new GreisCommand(GreisCommandType.set, "setCalibr", "/par/dev/gyro/calibr", "y", "")
      };

    }

    /// <summary>
    /// Sets raw/msint and pos/msint to the same interval. Its comments differ from GetMsint's,
    /// which are the ones ParseMsIntReply knows.
    /// </summary>
    public static GreisCommand[] InitIndGyroCalib(int interval)
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.set, "gyroRawMsint", "raw/msint", interval.ToString(CultureInfo.InvariantCulture), ""),
        new GreisCommand(GreisCommandType.set, "gyroPosMsint", "pos/msint", interval.ToString(CultureInfo.InvariantCulture), "")
      };
    }

    public static GreisCommand[] GetMsint()
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.print, "rawMsint", "raw/msint", "", ""),
        new GreisCommand(GreisCommandType.print, "posMsint", "pos/msint", "", ""),
      };
    }

    /// <summary>
    /// Same paths and comments as GetMsint. The floats use invariant formatting, so 100f is sent as
    /// "100" and 0.5f as "0.5".
    /// </summary>
    public static GreisCommand[] SetMsint(float interval1, float interval2)
    {
      return new GreisCommand[]
      {
        new GreisCommand(GreisCommandType.set, "rawMsint", "raw/msint", interval1.ToString(CultureInfo.InvariantCulture), ""),
        new GreisCommand(GreisCommandType.set, "posMsint", "pos/msint", interval2.ToString(CultureInfo.InvariantCulture), ""),
      };
    }

    public static GreisCommand SaveGyroCalib
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "gyro_save", "/par/dev/gyro/save", "y", "");
      }
    }

    #endregion Gyro

    public static GreisCommand InitLevelsCalib(bool par)
    {
      return new GreisCommand(GreisCommandType.set, "accelCalibInit", "/par/dev/accel/init", par ? "y" : "n", "");
    }

    /// <summary>
    /// Edge 2 sends the value "2,y" to /par/dev/accel/calibr.
    /// </summary>
    public static IGreisCommand InitLevelsCalibEdge(int edge)
    {
      return new GreisCommand(GreisCommandType.set, "accelCalibEdge", "/par/dev/accel/calibr", edge.ToString() + ",y", "");
    }

    public static GreisCommand SaveLevelsCalib
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "accel_save", "/par/dev/accel/save", "y", "");
      }
    }

    public static GreisCommand OffsetsLevelsCalib
    {
      get
      {
        return new GreisCommand(GreisCommandType.set, "accel_levels_oofs", "/par/dev/accel/pcalibr", "y", "");
      }
    }

    #endregion calibrations

    #region Parse Calibration Replies

    /// <summary>
    /// One try encloses the whole loop. The first exception (a null Reply, GetBool rejecting text,
    /// or a bad float) ends the loop silently, keeping the fields set so far and defaults for the
    /// rest. Failed replies and unknown comments are skipped, and a later reply with the same
    /// comment overwrites an earlier one.
    /// </summary>
    public static CalibCompassProgress ParseCompassProgressReply(IGreisReply[] result)
    {
      var comProgress = new CalibCompassProgress();
      try
      {
        foreach (var r in result)
        {
          // Trim runs before the Ok check, so a null Reply ends the loop even on a failed reply.
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "comp_res":
                comProgress.Result = GetBool(reply);
                break;
              case "comp_progr":
                // Invariant parsing: "37.5" gives 37.5 on any locale, and a comma decimal throws
                // and ends the loop.
                comProgress.Progress = float.Parse(reply, CultureInfo.InvariantCulture);
                break;
              case "comp_col":
                comProgress.IsCollected = GetBool(reply);
                break;
              case "comp_check":
                comProgress.IsChecked = GetBool(reply);
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return comProgress;
    }

    /// <summary>
    /// Same loop-and-catch shape as ParseCompassProgressReply, for the replies of CompassSendPack.
    /// </summary>
    public static CalibCompassDevice ParseCompassDeviceReply(IGreisReply[] result)
    {
      var comDevice = new CalibCompassDevice();
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "comp_res":
                comDevice.Result = GetBool(reply);
                break;
              case "comp_out":
                // Replacing "nan" gives the invariant culture's NaN symbol, "NaN", so that reply
                // becomes float.NaN.
                comDevice.Out = float.Parse(reply.Replace("nan", "NaN"), CultureInfo.InvariantCulture);
                break;
              case "comp_varnb":
                comDevice.VarnB = float.Parse(reply, CultureInfo.InvariantCulture);
                break;
              case "comp_prm":
                // The raw text drops CR, LF and the outer braces but keeps any inner spacing. It
                // is set before the float conversion, so if that conversion throws, CalibParamsRaw
                // stays set, CalibParams stays unset, and the loop ends.
                comDevice.CalibParamsRaw = r.Reply.Replace("\r", "").Replace("\n", "").Trim(new char[] {'{', '}'});
                comDevice.CalibParams = RcUtils.ListParse(r.Reply.Trim()).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return comDevice;
    }

    /// <summary>
    /// Same shape for the LevelsSendPackProgr replies: progress is an integer list and orient a
    /// single integer.
    /// </summary>
    public static CalibAccelProgress ParseAccelProgressReply(IGreisReply[] result)
    {
      var accProgress = new CalibAccelProgress();
      
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "accel_res":
                accProgress.Result = GetBool(reply);
                break;
              case "accel_progr":
                // Each element must be an integer; a value such as "1.0" throws and ends the loop.
                accProgress.Progress = RcUtils.ListParse(r.Reply.Trim()).Select(value => Int32.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              case "accel_orient":
                accProgress.Orient = Int32.Parse(reply, CultureInfo.InvariantCulture);
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return accProgress;
    }

    /// <summary>
    /// Same shape for LevelsSendPack; accel_prm fills both the raw text and the float array, as
    /// comp_prm does.
    /// </summary>
    public static CalibAccelDevice ParseAccelDeviceReply(IGreisReply[] result)
    {
      var accDevice = new CalibAccelDevice();
      
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "accel_res":
                accDevice.Result = GetBool(reply);
                break;
              case "accel_prm":
                accDevice.CalibParamsRaw = r.Reply.Replace("\r", "").Replace("\n", "").Trim(new char[] { '{', '}' });
                accDevice.CalibParams = RcUtils.ListParse(r.Reply.Trim()).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return accDevice;
    }

    /// <summary>
    /// Same shape for the GyroSendPackProgr replies.
    /// </summary>
    public static CalibGyroProgress ParseGyroProgressReply(IGreisReply[] result)
    {
      var gyroProgress = new CalibGyroProgress();
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "gyro_progr":
                gyroProgress.Progress = float.Parse(reply, CultureInfo.InvariantCulture);
                break;
              case "gyro_res":
                gyroProgress.Result = GetBool(reply);
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return gyroProgress;
    }

    /// <summary>
    /// Same shape for GyroSendPack. k, offsets and prm are float lists, while gyro_w is parsed as
    /// one float.
    /// </summary>
    public static CalibGyroDevice ParseGyroDeviceReply(IGreisReply[] result)
    {
      var gyroDevice = new CalibGyroDevice();
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "gyro_res":
                gyroDevice.Result = GetBool(reply);
                break;
              case "gyro_prm":
                gyroDevice.CalibParamsRaw = r.Reply.Replace("\r", "").Replace("\n", "").Trim(new char[] { '{', '}' });
                gyroDevice.CalibParams = RcUtils.ListParse(r.Reply.Trim()).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              case "gyro_k":
                gyroDevice.K = RcUtils.ListParse(r.Reply.Trim()).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              case "gyro_offs":
                gyroDevice.Offsets = RcUtils.ListParse(r.Reply.Trim()).Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                break;
              case "gyro_w":
                gyroDevice.W = float.Parse(reply, CultureInfo.InvariantCulture);
                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return gyroDevice;
    }

    /// <summary>
    /// Each reply is expected as exactly three space-separated name=value tokens: "x=12 y=-3
    /// z=1020" for gyro_acc gives Ax 12, Ay -3 and Az 1020. A token without '=' makes the [1] index
    /// throw, and the outer catch then ends the loop.
    /// </summary>
    public static CalibIndGyroDevice ParseIndGyroDeviceReply(IGreisReply[] result)
    {
      var gyroDevice = new CalibIndGyroDevice();
      try
      {
        foreach (var r in result)
        {
          var reply = r.Reply.Trim();

          if (r.Ok)
          {
            switch (r.Comment)
            {
              case "gyro_acc":
                // Splitting on single spaces means doubled spaces create empty tokens; the count
                // then differs from three and the reply is skipped.
                var replyAcc = r.Reply.Trim().Split(new char[] { ' ' });
                if (replyAcc.Length != 3)
                { 
                  // continue applies to the foreach and moves on to the next reply.
                  continue;
                }
                int ax;
                // Ax and Ay are each set only when their own token parses. A bad z value skips Az
                // without undoing them.
                if (int.TryParse(replyAcc[0].Split(new char[] { '=' })[1], out ax))
                {
                  gyroDevice.Ax = ax;
                }
                int ay;
                if (int.TryParse(replyAcc[1].Split(new char[] { '=' })[1], out ay))
                {
                  gyroDevice.Ay = ay;
                }
                int az;
                if (!int.TryParse(replyAcc[2].Split(new char[] { '=' })[1], out az))
                {
                  continue;
                }
                gyroDevice.Az = az;
                break;
              case "gyro_w":
                var replyW = r.Reply.Trim().Split(new char[] { ' ' });
                float wx, wy, wz;
                // All three values must parse, or none is stored. NumberStyles.Any also admits
                // exponents, thousands separators and parentheses.
                if (
                  replyW.Length == 3
                  && float.TryParse(replyW[0].Split(new char[] { '=' })[1], NumberStyles.Any, CultureInfo.InvariantCulture, out wx)
                  && float.TryParse(replyW[1].Split(new char[] { '=' })[1], NumberStyles.Any, CultureInfo.InvariantCulture, out wy)
                  && float.TryParse(replyW[2].Split(new char[] { '=' })[1], NumberStyles.Any, CultureInfo.InvariantCulture, out wz)
                )
                {
                  gyroDevice.Wx = wx;
                  gyroDevice.Wy = wy;
                  gyroDevice.Wz = wz;
                }

                break;
              default:
                break;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      return gyroDevice;
    }

    #endregion Parse Calibration Replies

    #region Parse Spectrum

    /// <summary>
    /// Unlike the calibration parsers, this has no try/catch. A non-boolean ajm reply, or a
    /// non-integer n_aver, agc_percents or lock_elm reply, throws to the caller. Only cur_freq is
    /// parsed tolerantly: a bad value there leaves _asic_freq unset.
    /// </summary>
    public static SpectrumCondition ParseSpectrumConditionReply(IGreisReply[] result)
    {
      var cond = new SpectrumCondition();

      foreach (var r in result)
      {
        var reply = r.Reply.Trim();
        if (r.Ok)
        {
          switch (r.Comment)
          {
            case "ajm":
              cond._ajm = GreisParamUtilities.GetBool(reply);
              break;
            case "n_aver":
              cond._n_aver = int.Parse(reply, CultureInfo.InvariantCulture);
              break;
            case "agc_percents":
              cond._agc_persent = int.Parse(reply, CultureInfo.InvariantCulture);
              break;
            case "cur_freq":
              double curFrq;
              if (!double.TryParse(reply, NumberStyles.Any, CultureInfo.InvariantCulture, out curFrq)) continue;
              cond._asic_freq = curFrq;
              break;
            case "lock_elm":
              cond._el_mask = int.Parse(reply, CultureInfo.InvariantCulture);
              break;
            case "ant_curinp":
              cond._antenna_type = reply;
              break;
            default:
              break;
          }
        }
      }

      return cond;
    }

    /// <summary>
    /// If any reply has the comment "agc_mean", all replies are parsed as one antenna. Otherwise,
    /// for antennas 1 to 4, the replies ending in "_i" plus ant_curinp form a subset, parsed only
    /// when it has more than one member, so ant_curinp alone does not count. With the Duo pack,
    /// antennas 1 and 2 get six replies each, and the result holds two arrays.
    /// </summary>
    internal static SpectrumStatistic[][] ParseSpecByAntsStatisticReply(IGreisReply[] reply)
    {
      if (reply == null) return null;

      var result = new List<SpectrumStatistic[]>();
      var oneAntReply = reply.Where(r => r.Comment == "agc_mean").Count();

      if (oneAntReply > 0)
      {
        result.Add(ParseStatisticReply(reply));
      }
      else
      {
        for (int i = 1; i <= 4; i++)
        {
          var antReply = reply.Where(r => r.Comment.EndsWith("_" + i) || r.Comment == "ant_curinp");
          if (antReply.Count() > 1)
          {
            result.Add(ParseStatisticReply(antReply.ToArray()));
          }
        }
      }

      return result.ToArray();
    }

    /// <summary>
    /// Collects the AGC, spectrum and calibration lists, chooses the calibration by antenna type,
    /// then pairs the values per spectrum band. Returns an empty array when neither pairing rule
    /// below applies.
    /// </summary>
    internal static SpectrumStatistic[] ParseStatisticReply(IGreisReply[] result)
    {
      var stat = new List<SpectrumStatistic>();

      double[] agcMeans = new double[] { };
      double[] agcRmss = new double[] { };
      double[] spectrMeans = new double[] { };

      string antenna = String.Empty;
      string intCalib = null;
      string extCalib = null;

      foreach (var r in result)
      {
        if (!r.Ok) continue;
        var reply = r.Reply.Trim();
        // Replace removes every "_1" to "_4" in the comment, so "agc_rms_2" becomes "agc_rms" and
        // per-antenna replies reuse these cases.
        switch (r.Comment.Replace("_1", "").Replace("_2", "").Replace("_3", "").Replace("_4", ""))
        {
          case "agc_mean":
            agcMeans = GetDoubleArray(reply);
            break;
          case "agc_rms":
            agcRmss = GetDoubleArray(reply);
            break;
          case "spectr_mean":
            spectrMeans = GetDoubleArray(reply);
            break;
          case "ant_curinp":
            antenna = reply;
            break;
          case "spectr_calib":
            intCalib = reply;
            break;
          case "spectr_calibext":
            extCalib = reply;
            break;
        }
      }

      // Zeros by default: an antenna type other than "int" or "ext", or a missing calibration
      // reply, leaves each band's calib at 0.
      var calib = new double[spectrMeans.Length];

      if (antenna == "int" && intCalib != null)
      {
        calib = GetDoubleArray(intCalib);
      }
      else if (antenna == "ext" && extCalib != null)
      {
        calib = GetDoubleArray(extCalib);
      }

      // One AGC value per band. The same index reads agcRmss and calib, so those need at least as
      // many entries as agcMeans; a shorter one throws IndexOutOfRangeException, which is not
      // caught here.
      if (agcMeans.Length == spectrMeans.Length)
      {
        stat.AddRange(agcMeans.Select((t, i) => new SpectrumStatistic { agc_mean = t, agc_rms = agcRmss[i], mean = spectrMeans[i], calib = calib[i] }));
      }
      else if (agcMeans.Length == agcRmss.Length && agcMeans.Length == 3)
      {
        // Three AGC values shared by the bands. Bands 0, 3, 8 and 10 use the first; bands 1, 2, 5,
        // 6 and 11 the second; bands 4, 7, 9 and 12 the third. Band 5, for example, uses
        // agcMeans[1]. A band above 12 has no case and keeps 0 for both AGC fields.
        for (int i = 0; i < spectrMeans.Length; i++)
        {
          double agcMean = 0, agcRms = 0;

          switch (i)
          {
            case 0:
            case 3:
            case 8:
            case 10:
              agcMean = agcMeans[0];
              agcRms = agcRmss[0];
              break;
            case 1:
            case 2:
            case 5:
            case 6:
            case 11:
              agcMean = agcMeans[1];
              agcRms = agcRmss[1];
              break;
            case 4:
            case 7:
            case 9:
            case 12:
              agcMean = agcMeans[2];
              agcRms = agcRmss[2];
              break;
          }

          stat.Add(new SpectrumStatistic { agc_mean = agcMean, agc_rms = agcRms, mean = spectrMeans[i], calib = calib[i] });
        }
      }


      return stat.ToArray();
    }

    /// <summary>
    /// If any reply is commented "frq0" or "name", all replies form one band set, optionally
    /// extended by curStep, ajm_bands and ajm_mode. Otherwise frq0_i and name_i for antennas 1 to 4
    /// each form a band set without those extras. Returns null when no band set could be built.
    /// </summary>
    internal static ISpectrumParams ParseSpecByAntsParamReply(IGreisReply[] reply)
    {
      if (reply == null) return null;

      var bands = new List<BandFreqs>();
      var ajmMode = string.Empty;
      var oneAntrReply = reply.Where(r => r.Comment == "frq0" || r.Comment == "name").Count();

      if (oneAntrReply > 0)
      {
        var band = ParseSpecParamReply(reply);
        if (band != null)
        {
          // Each extra is applied only when a reply with that comment succeeded.
          // AddCurStepParamReply and AddAjmParamReply change band in place, so their return values
          // are not needed here.
          if (reply.Any(r => r.Comment == "curStep" && r.Ok))
          {
            var curStepReply = reply.FirstOrDefault(r => r.Comment == "curStep");
            AddCurStepParamReply(curStepReply, band);
          }
          if (reply.Any(r => r.Comment == "ajm_bands" && r.Ok))
          {
            var curSteBandpReply = reply.FirstOrDefault(r => r.Comment == "ajm_bands");
            AddAjmParamReply(curSteBandpReply, band);
          }
          if (reply.Any(r => r.Comment == "ajm_mode" && r.Ok))
          {            
            ajmMode = reply.FirstOrDefault(r => r.Comment == "ajm_mode").Reply.ToString().Trim();
          }
          bands.Add(band);
        }
      }
      else
      {
        for (int i = 1; i <= 4; i++)
        {
          var antReply = reply.Where(r => r.Comment == "frq0_" + i || r.Comment == "name_" + i);
          if (antReply.Count() > 0)
          {
            var band = ParseSpecParamReply(antReply.ToArray());
            if (band != null)
            {
              bands.Add(band);
            }
          }
        }
      }

      if (bands.Count() <= 0)
      {
        return null;
      }

      // AjmMode is false when no ajm_mode reply was used. Otherwise GetBool decides, and a reply
      // it does not recognise throws to the caller.
      return new SpectrumParams(bands) { AjmMode = !string.IsNullOrEmpty(ajmMode) && GetBool(ajmMode) };
    }

    /// <summary>
    /// Takes result[0] as the frequency list and result[1] as the names list by position, whatever
    /// their comments. Fewer than two replies, a failed reply, or a list that does not parse gives
    /// null. The pairs run over the frequency count, so the names list needs at least as many
    /// entries; extra names are dropped.
    /// </summary>
    internal static BandFreqs ParseSpecParamReply(IGreisReply[] result)
    {
      if (result == null || result.Count() < 2)
      {
        return null;
      }

      var reply = result[0];
      if (!reply.Ok) { return null; }

      double[] frq0 = new double[] { };
      try
      {
        frq0 = RcUtils.ListParse(reply.Reply.Trim()).Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
      }
      catch (Exception)
      {
        return null;
      }

      reply = result[1];
      if (!reply.Ok) { return null; }

      string[] names = new string[] { };
      try
      {
        names = RcUtils.ListParse(reply.Reply.Trim()).ToArray();
      }
      catch (Exception)
      {
        return null;
      }

      var f = new List<double>();
      var n = new List<string>();

      for (int i = 0; i < frq0.Length; i++)
      {
        f.Add(frq0[i]);
        n.Add(names[i]);
      }

      return new BandFreqs { MinFreq = f.ToArray(), Bands = n.ToArray() };
    }

    /// <summary>
    /// Sets FreqSteps on the given band and returns the same object. A null or failed reply, or any
    /// non-numeric entry, leaves the band unchanged.
    /// </summary>
    internal static BandFreqs AddCurStepParamReply(IGreisReply reply, BandFreqs band)
    {
      if (reply == null) { return band; }
      if (!reply.Ok) { return band; }

      double[] curSteps = new double[] { };
      try
      {
        curSteps = RcUtils.ListParse(reply.Reply.Trim()).Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
      }
      catch (Exception)
      {
        return band;
      }

      band.FreqSteps = curSteps;

      return band;
    }

    /// <summary>
    /// Sets AjmBands on the given band from a list of boolean words. Any element GetBool rejects
    /// leaves the band unchanged.
    /// </summary>
    internal static BandFreqs AddAjmParamReply(IGreisReply reply, BandFreqs band)
    {
      if (reply == null) { return band; }
      if (!reply.Ok) { return band; }

      bool[] ajmBands = new bool[] { };
      try
      {
        ajmBands = RcUtils.ListParse(reply.Reply.Trim()).Select(r => GreisParamUtilities.GetBool(r)).ToArray();
      }
      catch (Exception)
      {
        return band;
      }

      band.AjmBands = ajmBands;

      return band;
    }

    #endregion Parse Spectrum

    #region parse

    /// <summary>
    /// The value is the text after the first '=', or the whole reply if there is none. Every
    /// further '=' becomes ':', and CR, LF and spaces are removed.
    /// "/par/out/dev/ser/a={telneren/PO={1.00,0.00,0,0x3}}" with port "dev/ser/a" gives
    /// "em,/dev/ser/a,{telneren/PO:{1.00,0.00,0,0x3}}". An empty value or "{}" gives an empty
    /// string.
    /// </summary>
    public static string ParseOutToEm(string outReply, string port)
    {
      var dataString = outReply.Substring(outReply.IndexOf('=') + 1).Trim();

      if (string.IsNullOrEmpty(dataString) || dataString == "{}")
      {
        return String.Empty;
      }
      else
      {
        return "em,/" + port + "," + dataString.Replace("=", ":").Replace("\r", String.Empty).Replace("\n", String.Empty).Replace(" ", String.Empty);
      }
    }

    /// <summary>
    /// The outer pattern matches name={...} blocks with balanced braces. The name is either three
    /// slash-separated letter groups ending in a single letter, such as "dev/ser/a", or a single
    /// word, and only blocks starting with "dev" are kept. Inside each block, every type/id={...}
    /// entry is added to MesStr as text and to Messages with its id and type.
    /// </summary>
    public static List<PortOut> ParseOutAll(string outReply)
    {
      var repluString = outReply.Replace("/par/out=", "");
      var matches = Regex.Matches(repluString, @"([a-z]{3,}/[a-z]{3,}/[a-z]|\w+)=({(?>{(?<DEPTH>)|}(?<-DEPTH>)|[^{}]+)*}(?(DEPTH)(?!)))", RegexOptions.Multiline);
      var portOuts = new List<PortOut>();
      foreach (var match in matches)
      {
        var data = match.ToString().Split(new char[] { '=' });
        var groups = ((Match)match).Groups;
        if (groups.Count >= 3 && groups[0].Value.StartsWith("dev"))
        {
          var portOut = new PortOut() { Name = groups[1].Value };
          foreach (Match m in Regex.Matches(((Match)match).Groups[2].Value, @"([a-z0-9]*)/([A-Za-z0-9]*)={([^{}]*)}", RegexOptions.Multiline))
          {
            portOut.MesStr.Add(m.Value);
            if (m.Groups.Count >= 3)
            {
              var om = new OutMsg() { MsgID = m.Groups[2].Value };
              // Enum.Parse is case-sensitive and throws ArgumentException for a type name not in
              // MessageType. Nothing here catches it, so one unknown type fails the whole parse.
              om.Type = (MessageType)Enum.Parse(typeof(MessageType), m.Groups[1].Value);
              portOut.Messages.Add(om);
            }
          }
          portOuts.Add(portOut);
        }
      }

      return portOuts;
    }

    public static List<OutMsg> ParseDefSet(string outReply)
    {
      // Only entries with a rate and phase to exactly two decimals, an integer count and a 0x flag
      // are matched. Other entries are skipped silently. For example, "telneren/PO={1.00,0.00,0,0x3}"
      // gives rate "1.00", phase 0, count 0 and flag "3".
      var matches = Regex.Matches(outReply, @"([a-z0-9]+)/([A-Za-z0-9]+)={(\d+\.\d{2}),(\d+\.\d{2}),(\d+),0x(\d+)}", RegexOptions.Multiline);
      // The flag group takes decimal digits only, so a flag such as 0x1f does not match and its
      // entry is skipped.
      var portDef = new List<OutMsg>();
      foreach (var match in matches)
      {
        var data = match.ToString();
        var groups = ((Match)match).Groups;
        if (groups.Count >= 7)
        {
          // Each entry is an EditableOutMsg with Edited set to false, returned through the OutMsg
          // list. An unknown type name makes Enum.Parse throw, as in ParseOutAll.
          var om = new EditableOutMsg() { MsgID = groups[2].Value };
          om.Type = (MessageType)Enum.Parse(typeof(MessageType), groups[1].Value);
          om.Rate = groups[3].Value;
          float phase;
          if (float.TryParse(groups[4].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out phase))
          {
            om.Phase = phase;
          }
          int count;
          if (int.TryParse(groups[5].Value, out count))
          {
            om.Count = count;
          }
          om.Flag = groups[6].Value;
          om.Edited = false;
          portDef.Add(om);
        }
      }
      return portDef;
    }

    /// <summary>
    /// Collects the rawMsint and posMsint values into one array in reply order. Failed replies and
    /// non-integer values are skipped, so replies "100" and "x" give [100]. A null Reply throws,
    /// because Trim runs before the Ok check.
    /// </summary>
    public static int[] ParseMsIntReply(IGreisReply[] result)
    {
      var t = new List<int>();
      foreach (var r in result)
      {
        var reply = r.Reply.Trim();
        if (r.Ok)
        {
          int t1;
          switch (r.Comment)
          {
            case "rawMsint":
              if (int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out t1))
              {
                t.Add(t1);
              }
              break;
            case "posMsint":
              if (int.TryParse(reply, NumberStyles.Integer, CultureInfo.InvariantCulture, out t1))
              {
                t.Add(t1);
              }
              break;
          }
        }
      }
      return t.ToArray();
    }

    #endregion parse
  }
}
