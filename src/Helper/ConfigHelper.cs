/*
 * Holds process-wide settings as static properties on Config, filled once by Startup and read by
 * the logging, file and database helpers; DbConnectionType tells Logic which database backend to
 * route calls to.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace TollXpertICDApiService.Helper
{
    public class ConfigHelper
    {
        public enum DbConnectionType
        {
            None = 0,
            SqlServer = 1,
            MySql = 2,
            Oracle = 3,
            Postgres = 4,
            Other = 5
        }
        public class Config
        { 
            public static IConfiguration Configuration { get; set; }
            public static String ServerConString { get; set; }
            public static DbConnectionType ServerDbType { get; set; }
            public static String Seperator { get; set; }
            public static String Drive { get; set; }
            public static int BlkFileInDB { get; set; }
            public static int IsSignApply { get; set; }
            public static int ExportLaneWise { get; set; }
            /// <summary>
            /// Chooses between single-call and segment-by-segment directory creation in
            /// Common.CreateDirectory.
            /// </summary>
            public static Boolean IsLinux { get; set; }
           
        }

    }
}
