/*
 * Writes timestamped entries into hourly text files and creates the directories they need.
 * WriteLog maps OpertionType to a category folder and builds the path from
 * ConfigHelper.Config.Drive and Seperator. It calls CreateDirectory when the dated folder is
 * missing, then appends one line. CreateDirectory uses a single call on Windows and builds the
 * path one segment at a time on Linux. Both need ConfigHelper.Config filled before first use, and
 * both swallow every exception so a logging failure never reaches the caller.
 */
using System;
using System.IO;

namespace TollXpertICDApiService.Helper
{
    public class Common
    {
        /// <summary>
        /// Every call reopens the hour file in append mode, so entries from separate calls build up
        /// in call order within that file.
        /// </summary>
        public static void WriteLog(string message, bool IsSuccess = false, int OpertionType = 0)
        {
            try
            {
                string FileName = "";
                // Cases 0 to 8 each pick a folder named prefix, separator, category, separator,
                // yyyy-MM-dd date; any other value leaves FileName empty, so the hour file lands
                // directly inside the Log folder.
                switch (OpertionType)
                {
                    case 0:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespPay" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 1:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespException" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 2:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespQueryException" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 3:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespHeartBeat" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 4:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespNotification" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 5:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespViolation" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 6:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespCash" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 7:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "ExportQueryExeption" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case 8:
                        FileName = "TollXpertICDApiService" + ConfigHelper.Config.Seperator + "RespListParticipant" + ConfigHelper.Config.Seperator + System.DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                }
                // On Windows with Drive "D:\" and type 0 this gives
                // D:\TollXpert\Log\TollXpertICDApiService\RespPay\ followed by the date; Drive is
                // prepended as is, with no separator added after it.
                string FolderName = ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "Log" + ConfigHelper.Config.Seperator + FileName;
                if (!Directory.Exists(FolderName))
                {
                    CreateDirectory(FolderName);
                }
                // There is one file per hour of the local clock and the hour is not zero-padded,
                // so an entry at 9:15 goes to 9.txt and one at 14:05 goes to 14.txt.
                String FilePath = FolderName + ConfigHelper.Config.Seperator + System.DateTime.Now.Hour.ToString() + ".txt";
                FileStream FS = null;
                if (!File.Exists(FilePath))
                {
                    using (FS = File.Create(FilePath))
                    {

                    }
                    FS.Close();
                }
                // FileShare.ReadWrite lets other readers and writers keep the file open while this
                // entry is appended.
                using (FileStream _FileStream = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter _TextWriter = new StreamWriter(_FileStream))
                    {
                        // Each entry starts with a newline, so a fresh file begins with a blank
                        // line, and an entry reads like "14:05:09.123 | message, Status=Failed".
                        _TextWriter.Write(Environment.NewLine);
                        _TextWriter.Write(DateTime.Now.ToString("HH:mm:ss.fff"));
                        _TextWriter.Write(" | " + message + ", Status=" + (IsSuccess ? "Success" : "Failed"));
                        _TextWriter.Flush();
                        _TextWriter.Close();
                    }
                }

            }
            catch (Exception ex) { }
        }

        public static void CreateDirectory(string Path)
        {
            try
            {
                // On Windows, Directory.CreateDirectory creates every missing parent in one call.
                if (ConfigHelper.Config.IsLinux.Equals(false))
                {
                    Directory.CreateDirectory(Path);
                }
                else
                {
                    // Splitting "/var/log/x" on "/" gives "", "var", "log" and "x", and the loop
                    // then tries "", "/var", "/var/log" and "/var/log/x" in turn; the empty first
                    // step fails inside the inner try and is skipped.
                    var Folders = Path.Split(ConfigHelper.Config.Seperator);
                    if (Folders.Length > 0)
                    {
                        // An absolute path starts with an empty segment; null marks the start, so
                        // that segment keeps the root.
                        string CurrPath = null;
                        foreach (var Folder in Folders)
                        {
                            // The inner try keeps a failure on one segment from stopping the
                            // attempts on the later ones.
                            try
                            {
                                CurrPath = CurrPath != null ? CurrPath + ConfigHelper.Config.Seperator + Folder : Folder;
                                if (!Directory.Exists(CurrPath))
                                    Directory.CreateDirectory(CurrPath);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
                
            }
            catch (Exception ex) {
            }
        }
    }
}
