/*
 * Declares storage operations for task templates, tasks and task statuses, returning query results
 * as DataTable objects and taking inserts and edits as FieldValue values. Templates and tasks get
 * create, drop, add, delete and select members, while task statuses are only read and edited.
 * AddAutoTasksTables covers all three tables.
 */
using System.Collections.Generic;
using System.Data;
using LocalResources;

namespace Utilities
{
    public interface IAutoTasksDb
    {
        #region TaskTempates

        void AddTaskTempatesTable();
        void DeleteTaskTempateTable();
        void AddRecordToTaskTempateTable(FieldValue[] fieldValues);
        void DeleteRecordFromTaskTempateTable(string whereClause);
        DataTable SelectRecordsFromTaskTempateTable(string whereClause);
        DataTable SelectRecordsFromTaskTempateTable();
        void EditTaskTempateRecords(IEnumerable<FieldValue> fieldValues);

        #endregion


        #region Tasks

        void AddTasksTable();
        void DeleteTasksTable();
        void AddRecordToTasksTable(FieldValue[] fieldValues);
        void DeleteRecordFromTasksTable(string whereClause);
        DataTable SelectRecordsFromTasksTable();
        DataTable SelectRecordsFromTasksTable(string whereClause);
        /// <summary>
        /// Takes only part of a where clause rather than a whole one, unlike the other task
        /// selects.
        /// </summary>
        DataTable SelectGroupRecordsFromTasksTable(string whereClausePart);

        #endregion


        #region TaskStatuses

        DataTable SelectRecordsFromTaskStatusesTable();
        DataTable SelectCustomRecordsFromTaskStatusesTable(string query);
        long SelectCountTasksTable(string whereClause);
        void EditTaskStatusesRecords(IEnumerable<FieldValue> fieldValues);

        #endregion

        /// <summary>
        /// Add tables TaskTempates, Tasks, TaskStatuses to JavAdd.db
        /// </summary>
        void AddAutoTasksTables();

    }
}
