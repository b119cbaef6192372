/*
 * Declares storage operations for a system log table and a user log table. Both tables can be
 * created and dropped, take new records from field values, delete rows by where clause, count
 * rows, and return rows filtered, ordered or in full as DataTable objects. Only the system log can
 * be cleared in one call, and only the user log has an edit member.
 */
using System.Collections.Generic;
using System.Data;
using LocalResources;

namespace Utilities
{
    public interface ILogsDb
    {
        #region SystemLogTable

        void AddSystemLogTable();
        void DeleteSystemLogTable();
        void AddRecordToSystemLogTable(FieldValue[] fieldValues);
        void DeleteRecordFromSystemLogTable(string whereClause);
        void DeleteAllRecordsFromSystemLogTable();
        long SelectCountSystemLogTable();
        DataTable SelectRecordsFromSystemLogTable(string whereClause);
        /// <summary>
        /// Takes an ordering clause rather than a filter.
        /// </summary>
        DataTable SelectOrderedRecordsFromSystemLogTable(string orderClause);
        DataTable SelectRecordsFromSystemLogTable();

        #endregion

        #region UserLogTable

        void AddUserLogTable();
        void DeleteUserLogTable();
        void AddRecordToUserLogTable(FieldValue[] fieldValues);
        void DeleteRecordFromUserLogTable(string whereClause);
        long SelectCountUserLogTable();
        DataTable SelectRecordsFromUserLogTable(string whereClause);
        DataTable SelectOrderedRecordsFromUserLogTable(string orderClause);
        DataTable SelectRecordsFromUserLogTable();

        void EditUserLogRecord(IEnumerable<FieldValue> fieldValues);

        #endregion

        /// <summary>
        /// Add tables UserLog, FtpLog, SystemLog, RcLog to JavAdd.db
        /// </summary>
        void AddLogsTables();

    }
}
