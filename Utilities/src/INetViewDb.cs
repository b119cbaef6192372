/*
 * Declares access to a database holding file, connection and RC parameter tables, with calls to
 * create the database and to close it. Rows come back as DataTable objects, and inserts and edits
 * take FieldValue values. Unlike the other tables, file edits take an explicit where clause, and
 * RC parameters can also be read or set one field at a time for a given UUID.
 */
using System.Collections.Generic;
using System.Data;
using LocalResources;

namespace Utilities
{
    public interface INetViewDb
    {
        void CreateDravirixNetDb();
        void CloseDb();

        #region Table Files

        void AddRecordToFileTable(FieldValue[] fieldValues);
        void DeleteRecordFromFileTable(string whereClause);
        void DeleteAllRecordsFromFileTable();
        DataTable SelectRecordsFromFilesTable(string whereClause);
        DataTable SelectAllRecordsFromFilesTable();
        DataTable SelectUuidsFromFilesTable();
        void EditFilesRecords(IEnumerable<FieldValue> fieldValues, string whereClause);
        /// <summary>
        /// Changes a single field value on the file rows that match whereClause.
        /// </summary>
        void EditFileState(FieldValue fieldValue, string whereClause);
        #endregion

        #region Table Connections


        void AddRecordToConnectionsTable(FieldValue[] fieldValues);
        void DeleteRecordFromConnectionsTable(string whereClause);

        DataTable SelectRecordsFromConnectionsTable(string whereClause);

        DataTable SelectRecordsFromConnectionsTable();

        void EditConnectionsRecords(IEnumerable<FieldValue> fieldValues);
        #endregion

        #region Table RCParams

        void AddRecordToRcParamsTable(FieldValue[] fieldValues);
        void DeleteRecordFromRcParamsTable(string whereClause);

        DataTable SelectRecordsFromRcParamsTable(string whereClause);

        DataTable SelectRecordsFromRcParamsTable(string field, UUID uuid);

        DataTable SelectRecordsFromRcParamsTable();

        void EditRcParamsField(string field, string value, UUID uuid);
        void EditRcParamsRecord(IEnumerable<FieldValue> fieldValues);
        #endregion


        /// <summary>
        /// Add tables Files, Connections, RCParams to JavAdd.db
        /// </summary>

        void CreateDbWithAllTables();

    }
}
