/*
 * Declares access to a database of NTRIP account, client and server tables, with calls to create
 * the database and close it. Each table has create and drop members, adds records from FieldValue
 * arrays, deletes and selects rows by where clause or in full as DataTable objects, and edits
 * records from field values. AddNtripTables is the one member that spans all three tables.
 */
using System.Collections.Generic;
using System.Data;
using LocalResources;

namespace Utilities
{
    public interface INtripDb
    {
        void CreateDravirixNetDb();
        void CloseDb();

        #region NtripAccount table

        void AddRecordToNtripAccountTable(FieldValue[] fieldValues);
        void DeleteRecordFromNtripAccountTable(string whereClause);
        DataTable SelectRecordsFromNtripAccountTable(string whereClause);
        DataTable SelectRecordsFromNtripAccountTable();
        void EditNtripAccountRecord(IEnumerable<FieldValue> fieldValues);


        #endregion

        #region NtripClient table

        void AddNtripClientTable();
        void DeleteNtripClientTable();

        void AddRecordToNtripClientTable(FieldValue[] fieldValues);
        void DeleteRecordFromNtripClientTable(string whereClause);
        DataTable SelectRecordsFromNtripClientTable(string whereClause);
        /// <summary>
        /// Takes a whole query string rather than a where clause.
        /// </summary>
        DataTable CustomQueryFromNtripClientTable(string query);
        DataTable SelectRecordsFromNtripClientTable();
        void EditNtripClientRecord(IEnumerable<FieldValue> fieldValues);

        #endregion

        void AddNtripTables();

        #region NtripAccount table

        void AddNtripAccountTable();

        void DeleteNtripAccountTable();

        #endregion

        #region NtripServer table

        void AddNtripServerTable();
        void DeleteNtripServerTable();


        void AddRecordToNtripServerTable(FieldValue[] fieldValues);
        void DeleteRecordFromNtripServerTable(string whereClause);
        DataTable SelectRecordsFromNtripServerTable(string whereClause);
        DataTable SelectRecordsFromNtripServerTable();
        void EditNtripServerRecord(IEnumerable<FieldValue> fieldValues);

        #endregion
    }
}
