/*
 * Receives a signed XML list of participating issuer banks, archives and verifies it, reads the
 * Head, Txn and Resp data with its participant list, and inserts the banks into missuerbank.
 * SaveRespListParticipant parses step by step under one validity flag. SaveResIssuerData builds a
 * single multi-row INSERT IGNORE from the list, so the database skips rows that already exist. A
 * status row in dtsltableslist is updated only when at least one new bank was inserted. Replies
 * are 417 for a bad signature, 400 for an exception, a missing element or a failed save, and 202
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class RespListParticipantController : ControllerBase
    {
        [HttpPost]
        [Route("api/RespListParticipant")]
        public IActionResult GetData()
        {
            try
            {
                String _Body = "";
                using (var reader = new System.IO.StreamReader(Request.Body, System.Text.Encoding.UTF8))
                {
                    _Body = reader.ReadToEndAsync().Result;
                }

                return SaveRespListParticipant(_Body);
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetData() " + ex.Message, false, 8);
                return BadRequest(ex.Message);
            }
        }

        private IActionResult SaveRespListParticipant(String Result)
        {
            Issuer exxData = new Issuer();
            // Needs no initial value, because VerifyXmlFile assigns it through its out parameter
            // before any read.
            bool isValidFlag;
            string _errTag = "";
            try
            {
                Common.WriteLog("Receive Response", true, 8);
                clsCommon.VerifyXmlFile(Result, out isValidFlag);

                var _fileName = "IVS" + DateTime.Now.Ticks.ToString();

                // The body is archived under IVS before the signature check, so rejected lists are
                // kept too.
                clsCommon.SaveDataToXML(_fileName, Result, "ListParticipant");

                if (isValidFlag.Equals(false))
                {
                    Common.WriteLog("Signature Verification Failled." + _fileName, false, 8);
                    return StatusCode(417, "Signature Verification Failled");
                }

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(Result));
                var xdoc = XElement.Load(stream);

                var Head = xdoc.Element("Head");
                if (Head != null & isValidFlag == true)
                {
                    exxData.h_msgid = (string)Head.Attribute("msgId");
                    exxData.h_orgId = (string)Head.Attribute("orgId");
                    exxData.h_ts = (string)Head.Attribute("ts");
                }
                else { isValidFlag = false; _errTag = "Head"; }

                if (isValidFlag)
                {
                    var Txn = xdoc.Element("Txn");
                    if (Txn != null)
                    {
                        exxData.t_id = (string)Txn.Attribute("id");
                        exxData.t_ts = (string)Txn.Attribute("ts");
                        exxData.t_type = (string)Txn.Attribute("type");
                    }
                    else { isValidFlag = false; _errTag = "Txn"; }
                }

                if (isValidFlag)
                {
                    // Resp is the first one found at any depth under Txn, not a direct child of
                    // the root as in the other response controllers.
                    var Resp = xdoc.Elements("Txn").Descendants("Resp").FirstOrDefault();
                    if (Resp != null & isValidFlag == true)
                    {
                        exxData.r_respCode = (string)Resp.Attribute("respCode");
                        exxData.r_result = (string)Resp.Attribute("result");
                        exxData.r_ts = (string)Resp.Attribute("ts");
                        // NoOfParticipant is kept as text. The list below is built from the
                        // Participant entries themselves.
                        exxData.r_NoOfParticipant = (string)Resp.Attribute("NoOfParticipant");

                        // Each Participant under any ParticipantList becomes one IssuerList, with
                        // null for a missing attribute. ToList runs the query once, and an empty
                        // list is accepted here.
                        IEnumerable<IssuerList> issBanks = from bankList in Resp.Descendants("ParticipantList").Descendants("Participant")
                                                           select new IssuerList()
                                                           {
                                                               issuerIin = (string)bankList.Attribute("issuerIin"),
                                                               name = (string)bankList.Attribute("name")
                                                           };
                        exxData.IssuerLists = issBanks.ToList();

                    }
                    else { isValidFlag = false; _errTag = "Resp"; }
                }
            }
            catch (Exception exc)
            {
                // Uses the Txn id as the archive suffix when it was parsed, otherwise the tick
                // count.
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveRespListParticipant() " + exc.Message + ", Err" + _nameSuffix, false, 8);
                clsCommon.SaveDataToXML("Err" + _nameSuffix, Result, "ListParticipant");
                return BadRequest(exc.Message);
            }

            // A false result from the save, whether from a database error or an exception, becomes
            // 400 'data not saved'.
            if (isValidFlag) { if (!SaveResIssuerData(exxData, Result)) { return BadRequest("data not saved"); } }
            else
            {
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveRespListParticipant() " + _errTag + " xml tag not found, IVT" + _nameSuffix, false, 8);
                clsCommon.SaveDataToXML("IVT" + _nameSuffix, Result, "ListParticipant");
                return BadRequest(_errTag + " xml tag not found");
            }

            return Accepted();
        }

        /// <summary>
        /// Builds one INSERT with a tuple per participant and runs it through ExecuteIUQuery. The
        /// returned number is treated as the count of inserted rows.
        /// </summary>
        private bool SaveResIssuerData(Issuer exep, String Result)
        {
            bool _returnFalg = false;
            try
            {
                StringBuilder sb = new StringBuilder();
                int _execResult = 0;

                // A participant without a name attribute makes Split throw. The whole list is then
                // skipped, logged and answered 400.
                foreach (IssuerList li in exep.IssuerLists)
                {
                    // Each tuple fills nine columns: the IIN, the name, the first space-separated
                    // word of the name as ShortName, Active 1, AddedBy 2, the current time,
                    // isApproved 1, the current time again, and ApprovedBy 2. For example, the
                    // name 'State Bank' gives ShortName 'State'.
                    sb.Append(string.Format("('{0}','{1}','{2}',{3},{4},'{5}',{6},'{7}',{8}),",
                        EscapeSql(li.issuerIin), EscapeSql(li.name), EscapeSql(li.name.Split(" ")[0]), 1, 2, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 2));
                }

                // An empty list leaves the builder empty and skips the query, so _execResult stays
                // 0.
                if (sb.Length > 0)
                {
                    // The trailing comma of the last tuple is trimmed. INSERT IGNORE makes the
                    // database skip rows that clash with an existing unique key instead of failing
                    // the statement, so the count covers only new banks.
                    var lstSql = string.Format("INSERT IGNORE INTO missuerbank (IssuerIIN, BankName, ShortName, Active, AddedBy, AddedDate, isApproved, ApprovedDate, ApprovedBy) VALUES {0} ", sb.ToString().TrimEnd(','));
                    _execResult = Logic.ExecuteIUQuery(lstSql, 0);
                }

                // If every bank already exists or the list is empty, the count is 0. The message
                // is then archived as DBErr and the status update is not run, but that is no
                // failure. A database error (-1) or an exception returns false.
                if (_execResult > 0)
                {
                    _returnFalg = true; Common.WriteLog("SaveResIssuerData() Total record save in missuerbank = " + _execResult.ToString(), true, 8);

                    // Runs only after new banks were inserted. Its result overwrites _execResult
                    // but does not change the return value, which is already set.
                    _execResult = Logic.ExecuteIUQuery("update dtsltableslist set TFDStatus = 1 where TableValue = 34;", 0);
                }
                else
                {
                    // True for a count of 0 and false for a negative count.
                    _returnFalg = _execResult == 0;
                    var _nameSuffix = String.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                    Common.WriteLog("SaveResIssuerData()DBErr" + _nameSuffix, false, 8);
                    clsCommon.SaveDataToXML("DBErr" + _nameSuffix, Result, "ListParticipant");
                }
            }
            catch (Exception exc)
            {
                // An exception leaves _returnFalg false, and the body is not archived.
                Common.WriteLog("SaveResIssuerData() " + exc.Message, false, 8);
            }
            return _returnFalg;
        }

        /// <summary>
        /// Doubles each backslash and each single quote, so such characters are written twice
        /// inside the quoted literal, and null becomes an empty string. For example, A'B\C becomes
        /// A''B\\C.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Parsed message data. The auto-properties start as null, so t_id is null until Txn is
        /// read, and IssuerLists stays null unless Resp was found.
        /// </summary>
        private class Issuer
        {
            public String h_msgid { get; set; }
            public String h_orgId { get; set; }
            public String h_ts { get; set; }
            public String t_id { get; set; }
            public String t_ts { get; set; }
            public String t_type { get; set; }
            public String r_plazaId { get; set; }
            public String r_respCode { get; set; }
            public String r_result { get; set; }
            public String r_ts { get; set; }
            public String r_NoOfParticipant { get; set; }
            public IEnumerable<IssuerList> IssuerLists { get; set; }
        }

        /// <summary>
        /// One participant bank. The fields start empty, but the query above sets them to null when
        /// an attribute is missing.
        /// </summary>
        public class IssuerList
        {
            public String issuerIin = "";
            public String name = "";
        }
    }
}
