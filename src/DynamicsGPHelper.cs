/*
 * Provides two nested helpers for SQL Server stored procedures and plain model classes.
 * StoredProcedure runs a named procedure. On every call it asks the server for the procedure's
 * parameter list, fills those parameters by position from the given values, and then executes,
 * returning a row count, rows, a scalar or a reader. ModelHandler<T> converts result rows into
 * objects of T by matching public property names to column names, and it can also build a
 * DataTable back from a list of T. Each call opens and disposes its own connection, except the
 * reader call, where the caller must dispose the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace Obdalia.Int.Platform.BSPDynamicsGP
{
    class DynamicsGPHelper
    {
        /// <summary>
        /// Maps by name only: every public property of T needs a column with the same name and a
        /// public setter, and columns with no matching property are ignored.
        /// </summary>
        public class ModelHandler<T> where T : new()
        {
            public List<T> FillModel(DataSet ds)
            {
                // Returns null rather than an empty list when there is no first table or that
                // table has no rows, so callers must check for null.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    return null;
                }

                return FillModel(ds.Tables[0]);
            }

            public List<T> FillModel(DataSet ds, int index)
            {
                // Gives the same null result as the overload above, but for the table at the given
                // index; for example, index 1 on a set with one table returns null.
                if (ds == null || ds.Tables.Count <= index || ds.Tables[index].Rows.Count == 0)
                {
                    return null;
                }

                return FillModel(ds.Tables[index]);
            }

            public List<T> FillModel(DataTable dt)
            {
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                List<T> modelList = new List<T>();
                // The DataRow indexer throws ArgumentException for a column name the table lacks,
                // so one missing column fails the whole list, not just one property.
                foreach (DataRow dr in dt.Rows)
                {
                    T model = new T();
                    foreach (PropertyInfo pi in typeof(T).GetProperties())
                    {
                        // The cell is assigned as it is, with no conversion; a database null
                        // gives null, or the default of a value type. A column whose type differs
                        // from the property type, such as an int column for a decimal property,
                        // makes SetValue throw.
                        pi.SetValue(model, dr[pi.Name] == DBNull.Value ? null : dr[pi.Name], null);
                    }

                    modelList.Add(model);
                }

                return modelList;
            }

            public T FillModel(DataRow dr)
            {
                // A null row gives default(T), which is null for a class such as ASN.
                if (dr == null)
                {
                    return default(T);
                }

                T model = new T();
                foreach (PropertyInfo pi in typeof(T).GetProperties())
                {
                    pi.SetValue(model, dr[pi.Name] == DBNull.Value ? null : dr[pi.Name], null);
                }

                return model;
            }


            public DataSet FillDataSet(List<T> modelList)
            {
                // Returns null for null or empty input; otherwise returns a new DataSet holding
                // the single table from FillDataTable.
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }
                else
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(FillDataTable(modelList));
                    return ds;
                }
            }

            public DataTable FillDataTable(List<T> modelList)
            {
                if (modelList == null || modelList.Count == 0)
                {
                    return null;
                }

                // The schema comes from typeof(T) in CreateData, so every row shares it regardless
                // of the values in the first element.
                DataTable dt = CreateData(modelList[0]);

                foreach (T model in modelList)
                {
                    DataRow dataRow = dt.NewRow();
                    foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
                    {
                        // Each property value goes into the column of the same name that
                        // CreateData made; null goes in as a database null.
                        dataRow[propertyInfo.Name] = propertyInfo.GetValue(model, null) ?? DBNull.Value;
                    }
                    dt.Rows.Add(dataRow);
                }

                return dt;
            }

            /// <summary>
            /// Column names and types mirror T's public properties, in the order reflection returns
            /// them; a nullable property gets a column of its underlying type.
            /// </summary>
            private DataTable CreateData(T model)
            {
                // The table is named after T, so a List<ASN> produces a table called ASN.
                DataTable dataTable = new DataTable(typeof(T).Name);
                foreach (PropertyInfo propertyInfo in typeof(T).GetProperties())
                {
                    dataTable.Columns.Add(new DataColumn(propertyInfo.Name, Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType));
                }

                return dataTable;
            }
        }

        public class StoredProcedure
        {
            private string connectionString;
            private string storedProcedureName;
            /// <summary>
            /// Stays 0 unless SqlTimeout is set; ADO.NET treats a CommandTimeout of 0 as no time
            /// limit.
            /// </summary>
            private int sqlTimeout;

            /// <summary>
            /// With this constructor, StoredProcedureName must be set before any Execute method is
            /// called, because CreateSqlCommand uses it as the command text.
            /// </summary>
            public StoredProcedure(string connectionString)
            {
                this.connectionString = connectionString;
            }

            public StoredProcedure(string connectionString, string storedProcedureName)
            {
                this.connectionString = connectionString;
                this.storedProcedureName = storedProcedureName;
            }

            public string StoredProcedureName
            {
                get { return storedProcedureName; }
                set { storedProcedureName = value; }
            }

            public int SqlTimeout
            {
                get { return sqlTimeout; }
                set { sqlTimeout = value; }
            }

            /// <summary>
            /// The Execute methods share one order: derive parameters on a briefly opened
            /// connection, assign the values, then run. This one returns the rows affected as
            /// reported by SQL Server, which is -1 when the procedure uses SET NOCOUNT ON.
            /// </summary>
            public int ExecuteNonQuery(params object[] paraValues)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        // DeriveParameters opens and closes conn itself, so it must run while conn
                        // is still closed; calling it after conn.Open would throw.
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        conn.Open();
                        return cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            public DataTable ExecuteDataTable(params object[] paraValues)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        DataTable dt = new DataTable();
                        // There is no explicit Open here because Fill opens the closed connection
                        // itself and closes it again when it is done.
                        adapter.Fill(dt);
                        return dt;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            public DataSet ExecuteDataSet(params object[] paraValues)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        DataSet ds = new DataSet();
                        adapter.Fill(ds);
                        // Renames result tables from their DatasetTableName column; tables without
                        // that column keep the adapter's default names, such as Table and Table1.
                        UpdateTableNames(ds);
                        return ds;
                    }
                    catch
                    {
                        throw;
                    }
                }

            }

            public void ExecuteFillDataTable(DataTable dataTable, params object[] paraValues)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        conn.Open();
                        SqlDataAdapter dtAdapter = new SqlDataAdapter(cmd);
                        // Adds rows to the caller's table; any rows already in it are kept.
                        dtAdapter.Fill(dataTable);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            /// <summary>
            /// The connection is not disposed here. CloseConnection ties it to the returned reader,
            /// so the caller must dispose the reader to release it. If anything fails before the
            /// reader is returned, the connection is disposed and the exception rethrown.
            /// </summary>
            public SqlDataReader ExecuteDataReader(params object[] paraValues)
            {
                SqlConnection conn = new SqlConnection(connectionString);
                SqlCommand cmd = CreateSqlCommand(conn);

                try
                {
                    DeriveParameters(cmd);
                    AssignParameterValues(cmd, paraValues);
                    conn.Open();
                    return cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch
                {
                    conn.Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Returns the first column of the first row, or null when the procedure returns no
            /// rows.
            /// </summary>
            public object ExecuteScalar(params object[] paraValues)
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        conn.Open();
                        return cmd.ExecuteScalar();
                    }
                    catch
                    {
                        throw;
                    }

                }
            }

            /// <summary>
            /// Reads every row but keeps only the count that GetValues returns for the last one.
            /// Because tmp has FieldCount slots, that count is the column count, or 0 when no rows
            /// come back; for example, a three-column result with two rows returns 3.
            /// </summary>
            public int ExecuteProcAndGetValues(params object[] paraValues)
            {
                int s = 0;
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = CreateSqlCommand(conn);
                    try
                    {
                        DeriveParameters(cmd);
                        AssignParameterValues(cmd, paraValues);
                        conn.Open();
                        SqlDataReader dr = cmd.ExecuteReader();
                        object[] tmp = new object[dr.FieldCount];

                        while (dr.Read())
                        {
                            s = dr.GetValues(tmp);
                        }
                        dr.Dispose();
                        return s;
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            /// <summary>
            /// SqlCommandBuilder.DeriveParameters needs an open connection and asks the server for
            /// the procedure's parameters, with a return-value parameter first. The connection is
            /// closed again on both success and failure so that callers can open it afterwards.
            /// </summary>
            internal void DeriveParameters(SqlCommand sqlCommand)
            {
                try
                {
                    sqlCommand.Connection.Open();
                    SqlCommandBuilder.DeriveParameters(sqlCommand);
                    sqlCommand.Connection.Close();
                }
                catch
                {
                    if (sqlCommand.Connection != null)
                    {
                        sqlCommand.Connection.Close();
                    }
                    throw;
                }
            }

            /// <summary>
            /// Values are assigned by position from index 1, skipping the return-value parameter
            /// that DeriveParameters places at index 0. A procedure with two parameters has a
            /// Parameters.Count of 3, so it takes exactly two values, and any other count throws.
            /// Output parameters are counted too and need a placeholder value. Null values become
            /// DBNull. A null array skips assignment, while a call with no arguments passes an
            /// empty array and therefore only suits a procedure without parameters.
            /// </summary>
            private void AssignParameterValues(SqlCommand sqlCommand, params object[] paraValues)
            {

                if (paraValues != null)
                {
                    if ((sqlCommand.Parameters.Count - 1) != paraValues.Length)
                    {
                        throw new ArgumentNullException("The number of parameters does not match number of values for stored procedure.");
                    }
                    for (int i = 0; i < paraValues.Length; i++)
                    {
                        sqlCommand.Parameters[i + 1].Value = paraValues[i] ?? DBNull.Value;
                    }
                }
            }

            private SqlCommand CreateSqlCommand(SqlConnection connection)
            {
                SqlCommand cmd = new SqlCommand(storedProcedureName, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = sqlTimeout;
                return cmd;
            }

            /// <summary>
            /// Lets a procedure name its own result sets. Each non-empty table that has a
            /// DatasetTableName column is renamed to that column's value in its first row, and the
            /// column is then dropped; for example, a first row holding Lines yields
            /// ds.Tables["Lines"]. Empty tables are skipped, and giving two tables the same name
            /// makes the rename throw.
            /// </summary>
            private void UpdateTableNames(DataSet ds)
            {
                for (int i = 0; i <= ds.Tables.Count - 1; i++)
                {
                    if (ds.Tables[i].Rows.Count > 0)
                    {
                        int columnIndex = ds.Tables[i].Columns.IndexOf("DatasetTableName");
                        if (columnIndex != -1)
                        {
                            ds.Tables[i].TableName = ds.Tables[i].Rows[0].ItemArray[columnIndex].ToString();
                            ds.Tables[i].Columns.Remove("DatasetTableName");
                        }
                    }
                }
            }

            /// <summary>
            /// Opens and closes a connection to test the connection string. It returns true on
            /// success and never returns false, because a failed open rethrows the exception.
            /// </summary>
            public bool ValidateConnection()
            {
                bool validConnection = false;
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    try
                    {
                        conn.Open();
                        validConnection = true;
                    }
                    catch (Exception exp)
                    {
                        throw exp;
                    }
                }
                return validConnection;
            }
        }
    }
}
