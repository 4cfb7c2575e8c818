/*
 * Keeps shared static state for the service and provides signature checking, XML file saving and
 * settings loading. Startup sets LogPath, then calls GetConfiguration and GetLaneConfiguration, so
 * BankPublicKey, CCHBLACKLISTFILEPATH and dtLanes hold database values before requests are served.
 * VerifyXmlFile depends on BankPublicKey being loaded. The Save methods depend on LogPath and
 * ConfigHelper.Config.Seperator. Failures are logged or swallowed, never thrown.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using TollXpertICDApiService.Helper;
using System.IO;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;

namespace TollXpertICDApiService
{
    public class clsCommon
    {
        public static int PlazaID = 1;
        public static string PrevValue = "0";
        public static string BankPublicKey = "";
        public static string CCHBLACKLISTFILEPATH = "";
        public static string BlkFileInDB = "1", msgid = "0";
        public static string LogPath;
        public static string FilePath;
        /// <summary>
        /// GetLaneConfiguration replaces this table as a whole; it stays an empty table until then.
        /// </summary>
        public static DataTable dtLanes = new DataTable();

        /// <summary>
        /// An empty BankPublicKey gives false and a log entry. An IsSignApply value other than 1
        /// gives true without parsing the XML. With 1, the first Signature element is checked
        /// against the certificate's RSA public key. Any exception, including a document with no
        /// Signature element, gives false.
        /// </summary>
        public static void VerifyXmlFile(string XmlData, out bool IsValid)
        {
            try
            {
                IsValid = true;
                if (!string.IsNullOrEmpty(BankPublicKey))
                {
                    if (Helper.ConfigHelper.Config.IsSignApply.Equals(1))//Signature is Mandatory
                    {
                        X509Certificate2 MYCERT = new X509Certificate2(BankPublicKey);
                        RSA key = MYCERT.GetRSAPublicKey();
                        XmlDocument xmlDoc = new XmlDocument();
                        // A null XmlResolver stops the loader from fetching external entities or
                        // DTDs, and whitespace is preserved because the signed digest covers the
                        // exact text.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.PreserveWhitespace = true;
                        xmlDoc.LoadXml(XmlData);
                        SignedXml signedXml = new SignedXml(xmlDoc);
                        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
                        signedXml.LoadXml((XmlElement)nodeList[0]);
                        IsValid = signedXml.CheckSignature(key);
                    }
                    else
                    {
                        IsValid = true;
                    }
                }
                else
                {
                    IsValid = false;
                    Common.WriteLog("VerifyXmlFile() Invalid Bank Publickey Path.", false);
                }
            }
            catch (Exception ex)
            {
                IsValid = false;
                Common.WriteLog("VerifyXmlFile()" + ex.Message, false);
            }
        }
        public static void SaveDataToXML(string FileName, string Data, string FolderName)
        {
            try
            {
                // Files go to LogPath/FolderName/dd-MM-yyyy/FileName.xml, and WriteAllText
                // overwrites a file of the same name saved earlier that day.
                string path = LogPath + ConfigHelper.Config.Seperator + FolderName + ConfigHelper.Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");
                if (!Directory.Exists(path))
                {
                    Common.CreateDirectory(path);
                }
                var filePath = path + ConfigHelper.Config.Seperator + FileName + ".xml";
                System.IO.File.WriteAllText(filePath, Data);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes exactly as SaveDataToXML does; the two are told apart only by the FolderName the
        /// caller passes.
        /// </summary>
        public static void SaveFailledDataToXML(string FileName, string Data, string FolderName)
        {
            try
            {
                string path = LogPath + ConfigHelper.Config.Seperator + FolderName + ConfigHelper.Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");
                if (!Directory.Exists(path))
                {
                    Common.CreateDirectory(path);
                }
                var filePath = path + ConfigHelper.Config.Seperator + FileName + ".xml";
                System.IO.File.WriteAllText(filePath, Data);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Uses FinalPath as the whole folder, with no date subfolder, and logs failures instead of
        /// swallowing them.
        /// </summary>
        public static void SaveBlacklistDataToXML(string FileName, string Data, string FinalPath)
        {
            try
            {
                if (!Directory.Exists(FinalPath))
                {
                    Common.CreateDirectory(FinalPath);
                }
                var filePath = FinalPath + ConfigHelper.Config.Seperator + FileName + ".xml";
                System.IO.File.WriteAllText(filePath, Data);
            }

            catch (Exception ex)
            {
                Common.WriteLog("SaveBlacklistDataToXML() " + ex.Message, false, WriteLogType.Pullerrtask);
            }
        }
        public static void GetConfiguration()
        {
            try
            {
                // Only the first MFastagBank row is read, and both paths are stored with
                // ConfigHelper.Config.Drive prefixed.
                DataTable dt = Helper.Logic.GetDataTableByQuery("select BankAPIPublicKeyPath,BlacklistFilepath from MFastagBank;");
                // If the query fails or the backend is not MySql, the table comes back empty and
                // both values keep their previous contents.
                if (dt != null && dt.Rows.Count > 0)
                {
                    BankPublicKey = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["BankAPIPublicKeyPath"]);
                    CCHBLACKLISTFILEPATH = ConfigHelper.Config.Drive + Convert.ToString(dt.Rows[0]["BlacklistFilepath"]);
                }
                else
                {
                    Common.WriteLog("GetConfiguration() MFastagBank data not found.", false);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetConfiguration()" + ex.Message, false);
            }
        }

        public static void GetLaneConfiguration()
        {
            try
            {
                // A failed query yields an empty table rather than an exception, so dtLanes then
                // becomes empty instead of keeping the earlier lanes.
                dtLanes = Helper.Logic.GetDataTableByQuery("select TollLaneID from mlaneconfiguration where LaneTypeID in (1,3);");
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetLaneConfiguration()" + ex.Message, false);
            }
        }
    }
}
