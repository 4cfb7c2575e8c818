/*
 * Routes database calls to the backend chosen by ConfigHelper.Config.ServerDbType. Only MySql
 * reaches MySqlHelperDAL. SqlServer and every other value fall through, so callers get an empty
 * DataTable or DataSet, or a status of 0. The type argument is passed on unchanged and selects the
 * log category used when the MySQL call fails.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TollXpertICDApiService.Helper
{
    public class Logic
    {
        /// <summary>
        /// There is no try here because MySqlHelperDAL.GetDataTableByQuery already catches and logs
        /// its errors, returning an empty or partly filled table.
        /// </summary>
        public static DataTable GetDataTableByQuery(string query, int type = 0)
        {
            DataTable dt = new DataTable();
            switch (ConfigHelper.Config.ServerDbType)
            {
                case ConfigHelper.DbConnectionType.SqlServer:
                    break;
                case ConfigHelper.DbConnectionType.MySql:
                    dt = MySqlHelperDAL.GetDataTableByQuery(query, type);
                    break;
            }
            return dt;
        }

        public static DataSet GetDataTableByProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            DataSet ds = new DataSet();
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        ds = MySqlHelperDAL.GetDataTableByProcedure(prams, ProcedureName, type);
                        break;
                }
            }
            catch (Exception ex) { }
            return ds;
        }
        /// <summary>
        /// Returns the affected-row count from the procedure; a failure inside MySqlHelperDAL is
        /// logged there and also yields 0.
        /// </summary>
        public static int ExecuteProcedure(Dictionary<string, string> prams, string ProcedureName, int type = 0)
        {
            int Status = 0;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        Status = MySqlHelperDAL.ExecuteProcedure(prams, ProcedureName, type);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            return Status;
        }
        /// <summary>
        /// A status of 0 here can mean zero affected rows or a non-MySql backend, while a MySQL
        /// failure comes through as -1 from MySqlHelperDAL.ExecuteIUQuery.
        /// </summary>
        public static int ExecuteIUQuery(string Query, int type = 0)
        {
            int Status = 0;
            try
            {
                switch (ConfigHelper.Config.ServerDbType)
                {
                    case ConfigHelper.DbConnectionType.SqlServer:
                        break;
                    case ConfigHelper.DbConnectionType.MySql:
                        Status = MySqlHelperDAL.ExecuteIUQuery(Query, type);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            return Status;
        }
    }
}
