/*
 * Declares the storage contract for three account tables: FTP, Rc and user accounts. Each table
 * gets the same set of members: create and drop the table, add a record from field values, delete
 * or select rows by a where clause string, select all rows as a DataTable, and edit records.
 * AddAccountsTables is the one member that spans all three tables.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using LocalResources;

namespace Utilities
{
    public interface IAccountsDb
    {
        #region Ftp accounts

        void AddFtpAccountsTable();
        void DeleteFtpAccountsTable();
        void AddRecordToFtpAccountsTable(FieldValue[] fieldValues);
        void DeleteRecordFromFtpAccountsTable(string whereClause);
        DataTable SelectRecordsFromFtpAccountsTable(string whereClause);
        DataTable SelectRecordsFromFtpAccountsTable();
        /// <summary>
        /// Unlike the delete and select members, the edit members take no where clause parameter.
        /// </summary>
        void EditFtpAccountsRecords(IEnumerable<FieldValue> fieldValues);

        #endregion

        #region Rc accounts

        void AddRcAccountTable();
        void DeleteRcAccountTable();
        /// <summary>
        /// The Rc and user adds take a Collection of FieldValue, while the FTP add takes an array.
        /// </summary>
        void AddRecordToRcAccountTable(Collection<FieldValue> fieldValues);
        void DeleteRecordFromRcAccountTable(string whereClause);
        DataTable SelectRecordsFromRcAccountTable(string whereClause);
        DataTable SelectRecordsFromRcAccountTable();
        void EditRcAccountRecord(IEnumerable<FieldValue> fieldValues);

        #endregion

        #region User accounts

        void AddUserAccountTable();
        void DeleteUserAccountTable();
        void AddRecordToUserAccountTable(Collection<FieldValue> fieldValues);
        void DeleteRecordFromUserAccountTable(string whereClause);

        DataTable SelectRecordsFromUserAccountTable(string whereClause);
        DataTable SelectRecordsFromUserAccountTable();
        void EditUserAccountRecord(IEnumerable<FieldValue> fieldValues);

        #endregion

        /// <summary>
        /// Add tables FTPLogin, RCAccount, UserAccount to JavAdd.db
        /// </summary>
        void AddAccountsTables();

    }
}
