using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using LocalResources.Properties;

namespace Utilities
{
    /// <summary>Utilities for the HubDb database.</summary>
    public static class HubDbUtilities
    {
        #region Fields

        /// <summary>
        /// Separator that is used in the object's string lists,
        /// e.g. Antenna = Invar_1 | 0.015 | 0.02 | 0.03 | 1,25
        /// </summary>
        private const string StringArraySeparator = "|\r\n";

        #endregion Fields

        #region Methods

        /// <summary>Create an empty database file.</summary>
        /// <param name="dbName">Full name of the data base file to be created.</param>
        public static void CreateDb(string dbName)
        {
            if (string.IsNullOrEmpty(dbName))
            {
                throw new ArgumentNullException("dbName");
            }

            try
            {
                // File may exist after a previous aborted projecting. Overwrite it:
                if (File.Exists(dbName))
                {
                    File.Delete(dbName);
                }

                SQLiteConnection.CreateFile(dbName);
            }
            catch (DravirixNetException)
            {
                throw;
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.DbCreatingError, dbName), exc);
            }
            catch (Exception exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.FileCreatingError, dbName), exc);
            }
        }

        /// <summary>Connects to the SQLite database.</summary>
        /// <param name="connection">The database connection to connect.</param>
        public static bool ConnectToSqLiteDb(SQLiteConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                // If connection is broken or close states are open it.
                if (connection.State == ConnectionState.Broken || connection.State == ConnectionState.Closed)
                {
                    connection.Open();
                }

                // Busy states count as connected, so a connection that is already executing is
                // reused rather than reopened. Any other state makes the callers return -1, false
                // or null instead of running the query.
                return connection.State == ConnectionState.Open ||
                       connection.State == ConnectionState.Connecting ||
                       connection.State == ConnectionState.Executing ||
                       connection.State == ConnectionState.Fetching;
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.DbOpenningError, connection.ConnectionString),
                    exc);
            }
        }

        /// <summary>Closes the connection to the SQLite database.</summary>
        /// <param name="connection">Connection to the database.</param>
        internal static void CloseSqLiteDb(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            try
            {
                connection.Close();
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.DbOpenningError, connection.ConnectionString),
                    exc);
            }
        }

        /// <summary>Executes non query SQL command.</summary>
        /// <param name="sqLiteConnection">Connection to the database.</param>
        /// <param name="query">SQL command.</param>
        /// <returns>Number of affected rows.</returns>
        public static int ExecuteNonQuery(SQLiteConnection sqLiteConnection, string query)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("query");
            }

            // If the connection cannot be made usable, -1 is returned instead of an exception.
            // Callers must not read -1 as a row count.
            if (!ConnectToSqLiteDb(sqLiteConnection))
            {
                return -1;
            }

            try
            {
                using (var sqLiteCommand = new SQLiteCommand(sqLiteConnection))
                {
                    sqLiteCommand.CommandText = query;
                    sqLiteCommand.CommandType = CommandType.Text;
                    // For a DDL statement such as CREATE TABLE, the affected-row count is not
                    // meaningful.
                    return sqLiteCommand.ExecuteNonQuery();
                }
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ParamQueryExecutingError, query), exc);
            }
        }

        /// <summary>Create parameter for given data column.</summary>
        /// <param name="columnName">Data column name.</param>
        /// <param name="dbType">Field DB type.</param>
        /// <param name="length">Data column length.</param>
        /// <returns>Parameter for the given property.</returns>
        public static SQLiteParameter CreateParameter(string columnName, DbType dbType, int length)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException("columnName");
            }

            return new SQLiteParameter(
                string.Format(CultureInfo.CurrentCulture, "@{0}", columnName), DbType.String, 100, columnName);
        }

        /// <summary>Create parameter to the given data column.</summary>
        /// <param name="dataColumn">Data column.</param>
        /// <returns>New parameter for the given data column.</returns>
        public static SQLiteParameter CreateParameterByColumn(DataColumn dataColumn)
        {
            if (dataColumn == null)
            {
                throw new ArgumentNullException("dataColumn");
            }

            var parameter = new SQLiteParameter();
            // The parameter name is "@" followed by the column name, so the query must use the
            // same name. SourceColumn lets a data adapter take the value from that column of each
            // row.
            parameter.ParameterName = string.Format(CultureInfo.CurrentCulture, "@{0}", dataColumn.ColumnName);
            // Only DateTime and Int32 are mapped to their own DbType. Every other type, including
            // double and bool, is sent as String.
            parameter.DbType = SystemToSqLiteType(dataColumn.DataType);
            parameter.SourceColumn = dataColumn.ColumnName;
            return parameter;
        }

        /// <summary>Create insert command for given data table columns.</summary>
        /// <param name="sqLiteConnection">Connection to the database.</param>
        /// <param name="insertQuery">Insert query string.</param>
        /// <param name="dataColumnCollection">Data table columns collection.</param>
        /// <returns>SQLiteCommand for insert in the given SQLiteConnection. </returns>
        public static SQLiteCommand CreateInsertCommandByColumns(
            SQLiteConnection sqLiteConnection, string insertQuery, DataColumnCollection dataColumnCollection)
        {
            if (dataColumnCollection == null)
            {
                throw new ArgumentNullException("dataColumnCollection");
            }

            var command = new SQLiteCommand(insertQuery, sqLiteConnection);
            // Auto-increment columns get no parameter, because SQLite assigns their values. The
            // query text must not reference them either.
            foreach (DataColumn dataColumn in dataColumnCollection.Cast<DataColumn>().Where(dc => !dc.AutoIncrement)
                )
            {
                command.Parameters.Add(CreateParameterByColumn(dataColumn));
            }

            return command;
        }

        /// <summary>Create update command for given data table columns.</summary>
        /// <param name="sqLiteConnection">Connection to the database.</param>
        /// <param name="updateQuery">Update query string.</param>
        /// <param name="dataColumnCollection">Data table columns collection.</param>
        /// <returns>SQLiteCommand for update in the given SQLiteConnection. </returns>
        public static SQLiteCommand CreateUpdateCommandByColumns(
            SQLiteConnection sqLiteConnection, string updateQuery, DataColumnCollection dataColumnCollection)
        {
            if (dataColumnCollection == null)
            {
                throw new ArgumentNullException("dataColumnCollection");
            }

            var command = new SQLiteCommand(updateQuery, sqLiteConnection);
            foreach (DataColumn dataColumn in dataColumnCollection.Cast<DataColumn>().Where(dc => !dc.AutoIncrement)
                )
            {
                command.Parameters.Add(CreateParameterByColumn(dataColumn));
            }

            return command;
        }

        /// <summary>Creates a new table in the DB file.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="tableName">Table name to be added in the DB file.</param>
        /// <param name="fields">Fields to be added in the given table.</param>
        public static void AddTable(SQLiteConnection sqLiteConnection, string tableName, Collection<Field> fields)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (fields == null)
            {
                throw new ArgumentNullException("fields");
            }

            // The table name is bracket-quoted. The column list comes from
            // Field.FieldCollectionToString and must be valid SQLite column definitions.
            ExecuteNonQuery(
                sqLiteConnection,
                string.Format(
                    CultureInfo.CurrentCulture,
                    "CREATE TABLE [{0}] ({1});",
                    tableName,
                    Field.FieldCollectionToString(fields)));
        }

        /// <summary>Removes a table in the DB file.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="tableName">Table name to be removed in the DB file.</param>
        public static void DeleteTable(SQLiteConnection sqLiteConnection, string tableName)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            ExecuteNonQuery(
                sqLiteConnection, string.Format(CultureInfo.CurrentCulture, "DROP TABLE [{0}];", tableName));
        }

        /// <summary>Executes the given parameterized query.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="query">Query to be executed.</param>
        /// <param name="fieldValues">Paramerters.</param>
        public static void ExecuteParamQuery(
            SQLiteConnection sqLiteConnection, string query, IEnumerable<FieldValue> fieldValues)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentNullException("query");
            }

            if (fieldValues == null)
            {
                throw new ArgumentNullException("fieldValues");
            }

            if (!ConnectToSqLiteDb(sqLiteConnection))
            {
                return;
            }

            try
            {
                using (var sqLiteCommand = new SQLiteCommand(sqLiteConnection))
                {
                    // Add parameters
                    foreach (var fieldValue in fieldValues)
                    {
                        // Each FieldValue name is used as-is as the parameter name, so it must
                        // match the placeholder in the query, including any prefix.
                        var parameter = new SQLiteParameter
                        {
                            ParameterName = fieldValue.Name,
                            Value = fieldValue.Value
                        };
                        // The DbType is set only when the field gives one. Otherwise SQLite infers
                        // the type from the value.
                        if (fieldValue.DbType != null)
                        {
                            parameter.DbType = SystemToSqLiteType(fieldValue.DbType);
                        }
                        sqLiteCommand.Parameters.Add(parameter);
                    }

                    sqLiteCommand.CommandText = query;
                    sqLiteCommand.CommandType = CommandType.Text;

                    sqLiteCommand.ExecuteNonQuery();
                }
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.UpdateRecordError, query),
                    exc);
            }
        }

        /// <summary>Returns a number of records in the table.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="tableName">Table name to be counted.</param>
        /// <param name="whereClause">WHERE clause.</param>
        /// <returns>Number of records in the table.</returns>
        public static long ExecuteCountQuery(SQLiteConnection sqLiteConnection, string tableName, string whereClause)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            // An empty clause is allowed, but null is not.
            if (whereClause == null)
            {
                throw new ArgumentNullException("whereClause");
            }

            // The table name and WHERE clause are inserted as raw text. The clause must include
            // its own WHERE keyword, and an empty string counts every row.
            string query = string.Format(
                CultureInfo.CurrentCulture, "Select Count(*) from {0} {1}", tableName, whereClause);

            if (!ConnectToSqLiteDb(sqLiteConnection))
            {
                return -1;
            }

            try
            {
                using (var sqLiteCommand = new SQLiteCommand(sqLiteConnection))
                {
                    sqLiteCommand.CommandText = query;
                    sqLiteCommand.CommandType = CommandType.Text;
                    // SQLite returns COUNT(*) as a 64-bit integer, so the boxed result unboxes to
                    // long. Unboxing it as int would throw.
                    return (long)sqLiteCommand.ExecuteScalar();
                }
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.UpdateRecordError, query),
                    exc);
            }
        }

        /// <summary>Selects records from the db file.</summary>
        /// <param name="sqLiteConnection">Connection to the database.</param>
        /// <param name="selectCommand">Store query string.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <returns>Selected records.</returns>
        public static DataTable SelectRecordsFromTable(
            SQLiteConnection sqLiteConnection, string selectCommand, string tableName)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(selectCommand))
            {
                throw new ArgumentNullException("selectCommand");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            try
            {
                if (!ConnectToSqLiteDb(sqLiteConnection))
                {
                    // A connection that cannot be brought into a usable state gives null, not an
                    // empty table. Callers must check for null.
                    return null;
                }

                using (var dataAdapter = new SQLiteDataAdapter(selectCommand, sqLiteConnection))
                {
                    // MissingSchemaAction.Add creates the table columns from the query result, so
                    // no schema has to be defined beforehand.
                    dataAdapter.MissingSchemaAction = MissingSchemaAction.Add;
                    using (var ds = new DataSet())
                    {
                        ds.Locale = CultureInfo.InvariantCulture;
                        ds.Reset();
                        dataAdapter.Fill(ds, tableName);
                        // The DataSet is reset before Fill and holds only the table filled here,
                        // so index 0 is the table named tableName.
                        return ds.Tables[0];
                    }
                }
            }
            catch (SQLiteException exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ErrorWhileSelectingRecords, tableName),
                    exc);
            }
        }

        /// <summary>Delete a record in the table.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="tableName">Table name that will be deleted.</param>
        /// <param name="whereClause">WHERE clause.</param>
        public static void DeleteRecord(SQLiteConnection sqLiteConnection, string tableName, string whereClause)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            // The WHERE text is used as-is. It is not checked for null, so a null clause produces
            // "WHERE " with nothing after it and the statement fails in SQLite.
            ExecuteNonQuery(
                sqLiteConnection,
                string.Format(CultureInfo.CurrentCulture, "DELETE FROM {0} WHERE {1}", tableName, whereClause));
        }

        /// <summary>Deletes all records in the given table.</summary>
        /// <param name="sqLiteConnection">SQLiteConnection to be used in the execution.</param>
        /// <param name="tableName">Table name to be deleted.</param>
        public static void DeleteAllRecords(SQLiteConnection sqLiteConnection, string tableName)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            // There is no WHERE clause, so every row is removed while the table itself stays.
            ExecuteNonQuery(sqLiteConnection, string.Format(CultureInfo.CurrentCulture, "DELETE FROM {0}", tableName));
        }

        /// <summary>Converts the data from the database into a correct representation.</summary>
        /// <param name="value">Actual database value.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="dbFormat">DB format.</param>
        /// <returns>Formatted value.</returns>
        public static object CorrectTypeValue(string value, string dataType, string dbFormat)
        {
            if (string.IsNullOrEmpty(dataType))
            {
                throw new ArgumentNullException("dataType");
            }

            try
            {
                // Only "DateTime" and "Int32" are converted. Any other type name returns the
                // string unchanged.
                switch (dataType)
                {
                    case "DateTime":
                        // The value must match dbFormat exactly, with invariant culture. For
                        // example, "2020-01-02" matches only the format "yyyy-MM-dd".
                        return DateTime.ParseExact(
                            value,
                            dbFormat,
                            CultureInfo.InvariantCulture);
                    case "Int32":
                        return int.Parse(
                            value,
                            CultureInfo.InvariantCulture);
                    default:
                        return value;
                }
            }
            catch (FormatException fe)
            {
                throw new DravirixNetException(
                    string.Format(
                        CultureInfo.CurrentCulture, Resources.DataFormatError, value, dataType), fe);
            }
            catch (OverflowException oe)
            {
                throw new DravirixNetException(
                    string.Format(
                        CultureInfo.CurrentCulture, Resources.IntegerDataOverflowError, value), oe);
            }
        }

        /// <summary>Converter from System type to SQLite type.</summary>
        /// <param name="dataType">C# type.</param>
        /// <returns>Corresponding SQLite type.</returns>
        public static DbType SystemToSqLiteType(Type dataType)
        {
            // The match uses the full type name, so a Nullable<Int32> falls to String.
            switch (dataType.ToString())
            {
                case "System.DateTime":
                    return DbType.DateTime;
                case "System.Int32":
                    return DbType.Int32;
                default:
                    return DbType.String;
            }
        }

        /// <summary>Is either a given table exists..</summary>
        /// <param name="sqLiteConnection">Connection to the database.</param>
        /// <param name="tableName">The name of the table to be checked.</param>
        /// <returns>True if the table exists in the DB, and false if it does not.</returns>
        public static bool IsTableExists(SQLiteConnection sqLiteConnection, string tableName)
        {
            if (sqLiteConnection == null)
            {
                throw new ArgumentNullException("sqLiteConnection");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (!ConnectToSqLiteDb(sqLiteConnection))
            {
                return false;
            }

            using (
                var dataAdapter =
                    new SQLiteDataAdapter(
                        string.Format(CultureInfo.InvariantCulture, "Select * from {0}", tableName), sqLiteConnection)
                )
            {
                dataAdapter.MissingSchemaAction = MissingSchemaAction.Add;
                using (var ds = new DataSet())
                {
                    ds.Locale = CultureInfo.InvariantCulture;
                    ds.Reset();
                    // Existence is tested by selecting every row of the table. Any
                    // SQLiteException, not only "no such table", is read as "table does not
                    // exist".
                    try
                    {
                        dataAdapter.Fill(ds, tableName);
                        return true;
                    }
                    catch (SQLiteException)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>Gets the fields from properties.</summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>Fields values from the data row.</returns>
        private static IEnumerable<FieldValue> GetFieldsFromDataRow(DataRow dataRow)
        {
            // Values are read by column Caption and turned into strings. A DBNull cell therefore
            // becomes "", which fails to parse for numeric property types.
            return dataRow.Table.Columns.Cast<DataColumn>()
                .Select(
                    column =>
                    new FieldValue(
                        column.Caption,
                        dataRow[column.Caption].ToString())).ToArray();
        }

        /// <summary>Gets the fields from properties.</summary>
        /// <param name="obj">Object to get the fields from its properties.</param>
        /// <returns>The fields from the properties.</returns>
        public static FieldValue[] GetDbFieldsFromProperties(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var fields = new List<FieldValue>();
            // Any exception from reflection, ToString or XML conversion ends the walk. It is
            // rethrown as a DravirixNetException, so no partial array is returned.
            try
            {
                foreach (PropertyInfo property in obj.GetType().GetProperties())
                {
                    // Only properties marked with Db take part. All other properties are neither
                    // written nor read back by SetPropertiesValue.
                    if (Attribute.GetCustomAttribute(property, typeof(Db)) != null)
                    {
                        // return the actual object's value, or string.Empty if it is null
                        object value = property.GetValue(obj, null);

                        // A null value is stored as string.Empty, not as a database null.
                        string valStr = value != null ? value.ToString() : string.Empty;

                        Type baseType = property.PropertyType.BaseType;
                        // Arrays are stored as one string: each element's ToString() joined by
                        // StringArraySeparator, so an int[] of 1, 2, 3 is written as
                        // "1|\r\n2|\r\n3". SetPropertyValue reverses this with StringToArray.
                        if (baseType != null && baseType.FullName == "System.Array" && value != null)
                        {
                            valStr = ArrayToString(value as Array);
                        }

                        // An XmlField property with a value is stored as one XML string. A null
                        // XmlField value skips this branch and is stored like any other property.
                        if (property.GetCustomAttributes(typeof(XmlField), true).Length > 0 && value != null)
                        {
                            fields.Add(new FieldValue(property.Name, XmlUtilities.ObjectToXml(property.PropertyType, value)));
                        }
                        else
                        {
                            // A property whose type carries DbObject is not a column itself. Its
                            // own Db properties are flattened into this same field list, so their
                            // names must not clash with the outer object's names.
                            if (property.PropertyType.GetCustomAttributes(typeof(DbObject), true).Length > 0)
                            {
                                // A nested DbObject property that is null reaches the null check
                                // of the recursive call. That exception is rethrown below, so the
                                // walk stops there.
                                fields.AddRange(GetDbFieldsFromProperties(value));
                            }
                            else
                            {
                                fields.Add(new FieldValue(property.Name, valStr));
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // reflection can raise exceptions; report them to the caller
                throw new DravirixNetException(
                    string.Format(
                        CultureInfo.CurrentCulture, "Reading Db fields of {0} failed.", obj.GetType().FullName), exc);
            }

            return fields.ToArray();
        }

        /// <summary>
        /// Gets the object from given DataRow.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dataRow">The data row.</param>
        /// <returns>The given object filled with the data.</returns>
        public static object GetObjectFromDataRow(object obj, DataRow dataRow)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return SetPropertiesValue(obj, GetFieldsFromDataRow(dataRow).ToList());
        }

        /// <summary>Gets the object from given DataRow.</summary>
        /// <param name="type">Type of the object to be queried from the database.</param>
        /// <param name="dataRow">The data row.</param>
        /// <returns>New object of the given type filled with the data.</returns>
        public static object GetObjectFromDataRow(Type type, DataRow dataRow)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // The type needs a public parameterless constructor, otherwise
            // Activator.CreateInstance throws.
            return SetPropertiesValue(Activator.CreateInstance(type), GetFieldsFromDataRow(dataRow).ToList());
        }

        /// <summary>Gets list of objects from given DataTable.</summary>
        /// <param name="type">Type of objects.</param>
        /// <param name="dataTable">DataTable to set values to the properties.</param>
        /// <returns>IList filled with the objects with data from the given data table.</returns>
        public static object GetObjectsFromTable(Type type, DataTable dataTable)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }

            // A List<type> is built by reflection, so the caller can cast the result to List<T>,
            // as GetAntennas does.
            var result = Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as IList;
            if (result == null)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, "Impossible to create list of object {0}", type.FullName));
            }

            // One new object is created per row, in row order. An empty table gives an empty list,
            // not null.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                result.Add(GetObjectFromDataRow(type, dataRow));
            }

            return result;
        }

        /// <summary>Sets the values of the object.</summary>
        /// <param name="obj">The object.</param>
        /// <param name="fieldValues">The fields values.</param>
        /// <returns>The object with set properties values by given parameters.</returns>
        public static object SetPropertiesValue(object obj, List<FieldValue> fieldValues)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (fieldValues == null)
            {
                throw new ArgumentNullException("fieldValues");
            }

            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                if (Attribute.GetCustomAttribute(property, typeof(Db)) != null)
                {
                    if (property.PropertyType.GetCustomAttributes(typeof(DbObject), true).Length > 0)
                    {
                        // A DbObject property is always replaced by a new instance, built with a
                        // parameterless constructor and filled from the same flat field list. This
                        // mirrors the flattening done in GetDbFieldsFromProperties.
                        property.SetValue(obj, SetPropertiesValue(Activator.CreateInstance(property.PropertyType), fieldValues), null);
                    }
                    else
                    {
                        PropertyInfo pi = property;
                        // Names are matched ignoring case. If several fields share a name, each
                        // one is applied in turn and the last one wins.
                        foreach (FieldValue fieldValue in fieldValues
                            .Where(fv => fv.Name.Equals(pi.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            SetPropertyValue(property, obj, fieldValue.Value);
                        }
                    }
                }
            }

            return obj;
        }

        /// <summary>Sets the specified property value.</summary>
        /// <param name="propertyInfo">The property information.</param>
        /// <param name="obj">The object to set value.</param>
        /// <param name="fieldValue">The field value.</param>
        public static void SetPropertyValue(PropertyInfo propertyInfo, object obj, string fieldValue)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (fieldValue == null)
            {
                throw new ArgumentNullException("fieldValue");
            }

            Type baseType = propertyInfo.PropertyType.BaseType;
            // This is the array path, used only for types whose base is System.Array and that have
            // an element type. It is checked before XmlField, so an array property marked XmlField
            // is still read as a separator-joined string.
            if (baseType != null && baseType.FullName == "System.Array" && propertyInfo.PropertyType.HasElementType)
            {
                propertyInfo.SetValue(
                    obj,
                    StringToArray(
                        fieldValue,
                        propertyInfo.PropertyType.GetElementType(),
                        StringArraySeparator.ToString(CultureInfo.InvariantCulture).ToCharArray()),
                    null);
                return;
            }

            if (propertyInfo.GetCustomAttributes(typeof(XmlField), true).Length > 0)
            {
                propertyInfo.SetValue(obj, XmlUtilities.GetObjectFromXml(propertyInfo.PropertyType, fieldValue), null);
            }
            else
            {
                propertyInfo.SetValue(
                    obj, StringToObject(fieldValue, propertyInfo.PropertyType), null);
            }
        }

        /// <summary>Convert the objects array to the string in format: objArray[i].ToString() + Separator.</summary>
        /// <param name="array">Array to convert.</param>
        /// <returns>String array representation.</returns>
        public static string ArrayToString(Array array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            return
                string.Join(
                    StringArraySeparator.ToString(CultureInfo.InvariantCulture),
                    array.Cast<object>().Select(obj => obj.ToString()).ToArray());
        }

        /// <summary>Convert the string in format objArray[i].ToString() + Separator to the array.</summary>
        /// <param name="str">String to be converted.</param>
        /// <param name="type"> Type of the object from the array.</param>
        /// <param name="separator">Separator in the stirng array "str".</param>
        /// <returns>Objects array.</returns>
        public static Array StringToArray(string str, Type type, char[] separator)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (separator == null || separator.Length == 0)
            {
                throw new ArgumentNullException("separator");
            }

            // Splitting "1|\r\n2" on each separator character gives "1", "", "", "2". Empty pieces
            // are dropped below, which leaves 1 and 2. An element whose own text contains '|' or a
            // line break would be split apart.
            var stringValues = str.Split(separator);
            var genList = Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as IList;

            if (genList == null)
            {
                throw new DravirixNetException(
                    string.Format(
                        CultureInfo.CurrentCulture, "Impossible to create list of object {0}", type.FullName));
            }

            // Empty pieces are skipped, so an empty stored string yields an empty array, not an
            // array with one empty element.
            foreach (var value in stringValues.Where(s => !string.IsNullOrEmpty(s)))
            {
                genList.Add(StringToObject(value, type));
            }

            // The list must be converted to a typed array, because PropertyInfo.SetValue needs the
            // exact array type, such as int[], not object[].
            return ListToArray(genList, type);
        }

        /// <summary>Converts list to the array according to the given type.</summary>
        /// <param name="list">Array values.</param>
        /// <param name="type">Type of the parameters in the array.</param>
        /// <returns>Array filled with the list values.</returns>
        private static Array ListToArray(IList list, Type type)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            try
            {
                // Only the element types listed here can be read back as arrays. Any other type,
                // or a list that fails the cast, ends in the "Unknown type" exception.
                switch (type.FullName)
                {
                    case "System.String":
                        return ((List<string>)list).ToArray();
                    case "System.Int32":
                        return ((List<int>)list).ToArray();
                    case "System.Double":
                        return ((List<double>)list).ToArray();
                    case "System.Boolean":
                        return ((List<bool>)list).ToArray();
                    case "Utilities.UUID":
                        return ((List<UUID>)list).ToArray();
                    default:
                        throw new Exception();
                }
            }
            catch (Exception exc)
            {
                throw new DravirixNetException(
                    string.Format(CultureInfo.CurrentCulture, "Unknown type {0}.", type), exc);
            }
        }

        /// <summary>Converts a string into a specified object.</summary><param name="val">Value to convert.</param>
        /// <param name="type">Type of the object to be created.</param>
        /// <returns>New object created from the given value set to the given type.</returns>
        public static object StringToObject(string val, Type type)
        {
            if (val == null)
            {
                throw new ArgumentNullException("val");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            try
            {
                // Numbers are parsed with the invariant culture, so "1.25" is read as 1.25
                // whatever the current culture is. DateTime.Parse uses the current culture, so
                // dates must be stored in a form that culture accepts.
                switch (type.FullName)
                {
                    case "System.Int32":
                        return int.Parse(val, CultureInfo.InvariantCulture);
                    case "System.Int64":
                        return long.Parse(val, CultureInfo.InvariantCulture);
                    case "System.Double":
                        return double.Parse(val, CultureInfo.InvariantCulture);
                    case "System.Boolean":
                        // bool.Parse accepts only "True" or "False", in any case and with
                        // surrounding spaces.
                        return bool.Parse(val);
                    case "System.DateTime":
                        return DateTime.Parse(val);
                    case "Utilities.UUID":
                        return new UUID(val);
                    default:
                        // Any other type keeps the raw string. This works only if the property
                        // type can be assigned from string.
                        return val;
                }
            }
            catch (FormatException exc)
            {
                throw new DravirixNetException(
                    string.Format(
                        CultureInfo.CurrentCulture, "Parse {0} value of type{1} exception.", val, type), exc);
            }
        }

        /// <summary>Selects all antenna's names from the databse file.</summary>
        /// <param name="dbPath">Full path to the database file.</param>
        /// <returns>DataTable with Regime of Antenna database.</returns>
        public static DataTable SelectAntennas(string dbPath)
        {
            string con =
                string.Format(CultureInfo.InvariantCulture, "Data Source={0};Version=3;", dbPath);
            // The connection is disposed when the method returns. The returned DataTable has
            // already been filled and stays usable.
            using (var connection = new SQLiteConnection(con))
            {
                return SelectRecordsFromTable(
                    connection,
                    "Select Id, Radius, MeasurePointHeight from tab_Antennas ORDER BY Id",
                    "tab_Antennas");
            }
        }

        /// <summary> Get all antenna's types from the specified database file. </summary>
        /// <param name="dbPath">Full path to the database file.</param>
        /// <returns>Array of antennas names.</returns>
        public static string[] GetAntennasType(string dbPath)
        {
            try
            {
                // Each antenna's ToString() gives the entry in the returned list of names.
                return GetAntennas(dbPath).Select(antenna => antenna.ToString()).ToArray();
            }
            catch (Exception)
            {
                throw new DravirixNetException(Resources.AntennaTypesListGetError);
            }
        }

        /// <summary> Get all antennas from the specified database file. </summary>
        /// <param name="dbPath">Full path to the database file.</param>
        /// <returns>Array of antenna objects from the specified database.</returns>
        public static Antenna[] GetAntennas(string dbPath)
        {
            try
            {
                var dataTable = SelectAntennas(dbPath);
                // The rows are mapped through the Db attributes of Antenna. The selected columns
                // Id, Radius and MeasurePointHeight must match its property names, ignoring case.
                return ((List<Antenna>)GetObjectsFromTable(typeof(Antenna), dataTable)).ToArray();
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
                throw new DravirixNetException(Resources.AntennaListGetError);
            }
        }

        /// <summary>Gets the NetView connections.</summary>
        /// <returns>
        /// <c>Connections</c> DataTable from <c>DravirixNetDb.db3</c> database file from the NetView's
        /// working directory.
        /// </returns>
        public static DataTable GetNetViewConnections()
        {
            const string NetView3Db = @"C:\ProgramData\DRAVIRIX NET\NetView\DravirixNetDb.db3";
            // A missing file gives null, the same result as a connection that cannot be opened.
            if (!File.Exists(NetView3Db))
            {
                return null;
            }

            string conString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Version=3;", NetView3Db);
            using (var objCon = new SQLiteConnection(conString))
            {
                return SelectRecordsFromTable(objCon, "SELECT * FROM [Connections]", "Connections");
            }
        }

        /// <summary>
        /// Creates DataTable with data of SystemStatistic table.
        /// </summary> 
        /// <param name="conString">Db file connection string.</param>
        /// <returns>New DataTable instance.</returns>
        public static DataTable SelectAllRecordsFromSystemStatisticFTable(string conString)
        {
            // The connection string is passed in by the caller, so this table can be read from any
            // database file.
            using (SQLiteConnection objCon = new SQLiteConnection(conString))
            {
                return SelectRecordsFromTable(objCon, "SELECT ID, Data FROM [SystemStatistic]", "SystemStatistic");
            }
        }

        #endregion
    }
}
