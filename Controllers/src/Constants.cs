/*
 * Holds GNSS-specific names shared by the controllers: the application and log folder names,
 * calibration report folder and file names, command-line switches for the real-time logger
 * program, file extensions, and per-model lists of modem update GUIDs.
 */
using System.Collections.Generic;

namespace Controllers
{
    // Implements only GNSS specific constants. 
    // Generic constants are in Communication Constants
    public class Constants
    {
        public const string AppPath = @"DRAVIRIX NET";
        public const string LevelsCalibReportPath = "Levels";
        public const string CompassCalibReportPath = "Compass";
        public const string GyroCalibReportPath = "Gyro";
        public const string PrmReport = "prm_report";
        public const string PdfCompassReport = "CompassReport";
        public const string PdfLevelsReport = "LevelsReport";
        public const string PdfGyroReport = "GyroReport";
        /// <summary>
        /// Matches AppPath with a Logs subfolder, the same relative path that
        /// CommandReplyFileLogger combines with the application-data folder.
        /// </summary>
        public const string LogPath = @"DRAVIRIX NET\Logs";

        /// <summary>
        /// An empty public constructor; every member is static or const, so an instance carries
        /// nothing.
        /// </summary>
        public Constants()
        {
        }

        /// <summary>
        /// These switches are static fields, not const or readonly, so any code can reassign them
        /// at run time.
        /// </summary>
        public static string RTAddress = "-r";
        public static string RTDir = "-d";
        public static string RTTimespan = "-t";
        public static string RTPrefix = "-p";
        public static string RTIntrval = "-s";
        public static string RTTimeout = "-w";
        public static string RTRinex = "-e";
        public static string RTMessageOutput = "-m";
        public static string TelnerenExtension = ".telneren";
        public static string Rtcm3Extension = ".rtcm3";
        /// <summary>
        /// Config.RealTimeLoggerPath builds its default from this name.
        /// </summary>
        public static string RealTimeLogger = "RealTimeLogger";
        public static string RinexCmd = "rinex.cmd";

        //modem
        public static readonly Dictionary<string, string[]> ModemUpdateUuids =
            new Dictionary<string, string[]>
            {
                {
                    "OMEGA",
                    new[]
                    {
                        "de684f7a-3034-43d7-8f85-7b966ec08a56", "e220bec1-99c9-4a06-ba83-1890acafb6c2",
                        "cba9bb68-ecf3-4c52-9fb9-a315f6014793"
                    }
                },
                {
                    "TRIUMPH3",
                    new[]
                    {
                        "c81cd142-a414-41ed-9e59-c8055b243d84", "88492f3d-7650-43ae-9e4b-d3c645b0a5ef",
                        "23740d61-87f1-4b0d-8035-28ccc1f203a9"
                    }
                }
            };
    }
}
