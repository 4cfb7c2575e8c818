/*
 * Runs MySQL work through MySqlConnector. Each call opens its own connection from
 * ConfigHelper.Config.ServerConString and disposes it afterwards, so no connection is shared
 * between calls. The query and procedure methods catch every exception and log it through
 * Common.WriteLog, using the caller's type value as the log category. They then return a default
 * result instead of throwing. DiffBulkInert streams a whole DataTable into a named table, and
 * CheckDbConnection blocks until the server accepts a connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TollXpertICDApiService.Helper
{
    public class MySqlHelperDAL
    {

        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();
            try
            {

                // The adapter opens and closes the connection itself around Fill, so no explicit
                // Open is needed.
                using (MySqlConnector.MySqlConnection Conn = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(query, Conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(cmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the table is returned as it stands, empty or partly filled, with the
                // error logged under the type category.
                Common.WriteLog("GetDataTable. Error=" + ex.ToString(), false, type);
            }
            return dt;
        }

        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet ds = new DataSet();
            try
            {
                using (MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(ProcedureName, conn))
                    {

                        cmd.CommandType = CommandType.StoredProcedure;
                        // Every value is passed as a string, and each key must match a parameter
                        // name of the procedure; a null or empty dictionary calls the procedure
                        // with no arguments.
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> item in prams)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        using (MySqlConnector.MySqlDataAdapter da = new MySqlConnector.MySqlDataAdapter(cmd))
                        {
                            // Each result set the procedure returns becomes its own table in the
                            // DataSet, in the order returned.
                            da.Fill(ds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetDataTable. Error=" + ex.ToString(), false, type);
            }
            return ds;
        }
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            int Status = 0;
            try
            {
                using (MySqlConnector.MySqlConnection conn = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(ProcedureName, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        if (prams != null && prams.Count > 0)
                        {
                            foreach (KeyValuePair<string, string> item in prams)
                            {
                                cmd.Parameters.AddWithValue(item.Key, item.Value);
                            }
                        }
                        if (conn.State == ConnectionState.Closed)
                            conn.Open();
                        // ExecuteNonQuery returns the affected-row count; the explicit Close below
                        // is also covered when the using block disposes the connection.
                        Status = cmd.ExecuteNonQuery();
                        if (conn.State == ConnectionState.Open)
                            conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                string keyValues = "";
                Common.WriteLog("ExecuteProcedure(" + ProcedureName + "). Error=" + ex.ToString(), false, type);
                // Parameters are logged in a second entry as key(value) pairs, so
                // {"p1":"5","p2":"x"} becomes "p1(5) | p2(x) | ".
                if (prams != null)
                {
                    foreach (KeyValuePair<string, string> item in prams)
                    {
                        keyValues = keyValues + item.Key + "(" + item.Value + ") | ";
                    }
                }
                Common.WriteLog("ExecuteProcedure Prameter (" + keyValues + ")", false, type);
            }
            return Status;
        }

        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            // Starting at -1 lets a failed statement be told apart from one that ran and affected
            // 0 rows.
            int Status = -1;
            try
            {
                using (MySqlConnector.MySqlConnection Conn = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString))
                {
                    using (MySqlConnector.MySqlCommand Cmd = new MySqlConnector.MySqlCommand(Query, Conn))
                    {
                        Cmd.CommandType = CommandType.Text;
                        if (Conn.State == ConnectionState.Closed)
                            Conn.Open();
                        Status = Cmd.ExecuteNonQuery();
                        if (Conn.State == ConnectionState.Open)
                            Conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExecuteIUQuery(). Error=" + ex.ToString(), false, type);
            }
            return Status;
        }

        public static async Task<bool> DiffBulkInert(DataTable dataTable, string tablenme)
        {
            bool IsSuccess = false;
            try
            {
                // MySqlBulkCopy sends rows by loading local data, which this connection option
                // permits; the option text is appended to the configured string as is.
                using (var connection = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString + "AllowLoadLocalInfile = True"))
                {
                    await connection.OpenAsync();
                    var bulkCopy = new MySqlConnector.MySqlBulkCopy(connection);
                    bulkCopy.DestinationTableName = tablenme;
                    await bulkCopy.WriteToServerAsync(dataTable);
                    IsSuccess = true;
                    // Rows are cleared only after a successful copy, so after a failure the caller
                    // still holds the data.
                    dataTable.Clear();
                } 
                return IsSuccess;
            }
            catch (Exception ex)
            {
                // An exception whose text mentions rows copied to fastagblacklistrespdetails still
                // counts as success, and the table is cleared as after a normal copy; the error is
                // logged either way.
                if (ex.ToString().Contains("rows were copied to fastagblacklistrespdetails"))
                {
                    IsSuccess = true;
                    dataTable.Clear();
                }
                Common.WriteLog("DiffBulkInert. Error=" + ex.ToString(), false, WriteLogType.Pullerrtask);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Retries every 2000 ms until a connection opens and closes, blocking the calling thread
        /// with no limit; only then is the OK line written to the type-0 log.
        /// </summary>
        public static void CheckDbConnection()
        {
            while (true)
            {
                try
                {
                    using (MySqlConnector.MySqlConnection Conn = new MySqlConnector.MySqlConnection(ConfigHelper.Config.ServerConString))
                    {
                        Conn.Open();
                        Conn.Close();
                        break;
                    }
                }
                catch { }
                System.Threading.Thread.Sleep(2000);
            }
            Common.WriteLog("Checking mysql connection....OK", true, 0);
        }
    }
}
