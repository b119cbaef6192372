/*
 * Shared literals: folder names for application and log data, the antenna table name and its SQL,
 * an SQLite connection template whose {0} takes the data source, and modem code lists.
 */
namespace Utilities
{
    public class Constants
    {       
        public const string AppPath = "DRAVIRIX NET";
        /// <summary>
        /// The backslash separator is fixed here, unlike the Path-based paths built in
        /// ConfigUtilities.
        /// </summary>
        public const string LogPath = @"DRAVIRIX NET\Logs";

        public const string AntennasOrderedSelectQuery = "Select Id, Radius, MeasurePointHeight from tab_Antennas ORDER BY Id";
        public const string AntennasSelectQuery = "Select Id, Radius, MeasurePointHeight from tab_Antennas";
        public const string AntennasTableName = "tab_Antennas";

        public const string SqLiteConnectString = "Data Source={0};Version=3;";

        public const string ConnectionsTableName = "Connections";
        public const string ConnectionsSelectQuery = "SELECT * FROM [Connections]";

        public static readonly string[] FhModem = {"41", "51", "80", "81", "82", "138"};
        public static readonly string UhfFhModem = "111"; 
    }
}
