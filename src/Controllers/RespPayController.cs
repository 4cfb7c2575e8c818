/*
 * Receives a signed XML payment response over HTTP POST, archives the raw body, checks its
 * signature and copies attributes from the Head, Txn, EntryTxn and Resp elements into a ResPay
 * object. RespPay loads the body and hands the root element's markup to SaveResposePay.
 * SaveResposePay walks the levels in order and stops at the first missing element. Ref, Vehicle
 * and VehicleDetails are required only when respCode is 0. A parsed response is written either by
 * a stored procedure or, for codes 299 and 217, by a direct UPDATE of the manual-upload table. Any
 * failure answers 400 and success answers 202 Accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;
using System.Security.Cryptography;
using MySqlConnector;
using System.Transactions;
using System.Xml.Linq;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class RespPayController : ControllerBase
    {
        /// <summary>
        /// Returns a fixed status text at the root route and reads no input.
        /// </summary>
        [Route("")]
        public string Index()
        {
            return "Rallelor ICD2.5 Api is running...";
        }

        /// <summary>
        /// Reads the body as UTF-8 text and parses it into a DOM. An empty or malformed body
        /// throws, and the catch turns that into a logged 400 carrying the parser's message.
        /// </summary>
        [HttpPost]
        [Route("api/RespPay")]
        public IActionResult RespPay()
        {
            try
            {

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the body are not
                // fetched.
                xmlDoc.XmlResolver = null;
                // White space is signed content, so it is kept for the signature check.
                xmlDoc.PreserveWhitespace = true;
                using (StreamReader reader = new StreamReader(Request.Body, Encoding.UTF8))
                {
                    // Blocks on the asynchronous read until the whole body is in memory, then
                    // parses it in one pass.
                    xmlDoc.LoadXml(reader.ReadToEndAsync().Result);
                }

                // Only the root element's markup is passed on, so an XML declaration or comments
                // outside the root are dropped. Whitespace inside the root survives because of the
                // setting above.
                string xmlResult = xmlDoc.DocumentElement.OuterXml;
                return SaveResposePay(xmlResult);
            }
            catch (Exception ex)
            {
              
                Common.WriteLog("GetRespPay() " + ex.Message, false, 0);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Validates and maps the response, then routes it to one of the two save methods. It
        /// returns 417 for a failed signature check, 400 for a missing element, a parse error or a
        /// failed save, and 202 otherwise.
        /// </summary>
        private IActionResult SaveResposePay(string Result)
        {
            ResPay exep = new ResPay();

            // IsValidFile first holds the verification result, then is cleared by the first
            // missing element, whose name goes into missingResp. IsSuccessResp turns true only
            // when respCode parses to 0.
            bool IsValidFile;
            bool IsSuccessResp = false;
            string missingResp = "";
            try
            {

                Common.WriteLog("Receive Response", true, 0);

                // The verifier reports through the out flag, and the flag is tested only after the
                // body has been archived below.
                clsCommon.VerifyXmlFile(Result, out IsValidFile);

                // Every received body is archived under an IVS prefix plus the current tick count,
                // whether or not its signature passes.
                string Error = "IVS" + DateTime.Now.Ticks.ToString();
                clsCommon.SaveDataToXML(Error, Result, "RespPay");
                if (IsValidFile.Equals(false))
                {
                    Common.WriteLog("Signature Verification Failled." + Error, false, 0);
                    return StatusCode(417, "Signature Verification Failled");
                }

                // The body is parsed again as LINQ to XML. pdoc is the root, so Element and
                // Elements look only at its direct children.
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(Result));
                XElement pdoc = XElement.Load(stream);

                //Head
                XElement header = pdoc.Element("Head");
                // Head is checked first. If it is absent the response is marked invalid and every
                // later level is skipped, so missingResp names only the first element that was
                // missing.
                if (header != null & IsValidFile)
                {
                    exep.h_msgid = (string)header.Attribute("msgId");
                    exep.h_orgId = (string)header.Attribute("orgId");
                    exep.h_ts = (string)header.Attribute("ts");
                }
                else
                {
                    IsValidFile = false;
                    missingResp = "Head";
                }

                //Txn level
                if (IsValidFile)
                {
                    XElement TXnLevel = pdoc.Element("Txn");
                    if (TXnLevel != null)
                    {
                        exep.t_id = (string)TXnLevel.Attribute("id");
                        exep.t_ts = (string)TXnLevel.Attribute("ts");
                        exep.t_type = (string)TXnLevel.Attribute("type");
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "Txn";
                    }
                }

                //EntryTxn Level
                if (IsValidFile)
                {
                    // EntryTxn may sit at any depth under any Txn child, and the first match in
                    // document order is used.
                    XElement EntryTxnLevel = pdoc.Elements("Txn").Descendants("EntryTxn").FirstOrDefault();
                    if (EntryTxnLevel != null & IsValidFile)
                    {
                        exep.et_id = (string)EntryTxnLevel.Attribute("id");
                        exep.et_ts = (string)EntryTxnLevel.Attribute("ts");
                        exep.et_tsRead = (string)EntryTxnLevel.Attribute("tsRead");
                        exep.et_type = (string)EntryTxnLevel.Attribute("type");
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "EntryTxn";
                    }
                }

                //Response Level
                if (IsValidFile)
                {
                    XElement ResLevel = pdoc.Element("Resp");
                    if (ResLevel != null & IsValidFile)
                    {
                        // A missing attribute casts to null, which replaces the field's empty
                        // default.
                        exep.r_respCode = (string)ResLevel.Attribute("respCode");
                        exep.r_result = (string)ResLevel.Attribute("result");
                        exep.r_plazaId = (string)ResLevel.Attribute("plazaId");

                        // A missing or non-numeric respCode throws here, which goes to the catch
                        // block and returns BadRequest with the body archived as "Err".
                        if (int.Parse(exep.r_respCode).Equals(0))
                        {
                            // Only a respCode that parses to 0, such as 0 or 000, counts as
                            // success. FareType and ts are read only then, and the Ref, Vehicle
                            // and VehicleDetails checks below run only then.
                            IsSuccessResp = true;
                            //Success Attributers
                            exep.r_FareType = (string)ResLevel.Attribute("FareType");
                            exep.r_ts = (string)ResLevel.Attribute("ts");
                        }
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "Resp";
                    }
                }

                //Response Ref
                if (IsValidFile & IsSuccessResp)
                {
                    XElement RefLevel = pdoc.Elements("Resp").Descendants("Ref").FirstOrDefault();
                    if (RefLevel != null & IsValidFile)
                    {
                        exep.rf_errCode = (string)RefLevel.Attribute("errCode");
                        // If errCode is absent the cast gives null and Trim throws, so the catch
                        // answers 400. A blank or whitespace-only value becomes 0, and any other
                        // value keeps its original spacing.
                        exep.rf_errCode = string.IsNullOrEmpty(exep.rf_errCode.Trim()) ? "0" : exep.rf_errCode;
                        exep.rf_TollFare = (string)RefLevel.Attribute("TollFare");
                        // TollFare follows the same rule: an absent attribute throws and a blank
                        // one becomes 0.
                        exep.rf_TollFare = string.IsNullOrEmpty(exep.rf_TollFare.Trim()) ? "0" : exep.rf_TollFare;
                        exep.rf_approvalNum = (string)RefLevel.Attribute("approvalNum");
                        exep.rf_settCurrency = (string)RefLevel.Attribute("settCurrency");
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "Ref";
                    }
                }

                //Vehicle Level
                if (IsValidFile & IsSuccessResp)
                {
                    // Vehicle is searched at any depth under Resp, and the first one found
                    // supplies TID and tagId.
                    XElement VehicleLevel = pdoc.Elements("Resp").Descendants("Vehicle").FirstOrDefault();
                    if (VehicleLevel != null & IsValidFile)
                    {
                        exep.v_TID = (string)VehicleLevel.Attribute("TID");
                        exep.v_tagId = (string)VehicleLevel.Attribute("tagId");
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "Vehicle";
                    }
                }

                //VehicleDetails Level
                if (IsValidFile & IsSuccessResp)
                {
                    // VehicleDetails are gathered from every Vehicle under every Resp, not only
                    // the Vehicle read above. If they hold no Detail children, the class,
                    // registration and commercial fields stay empty.
                    IEnumerable<XElement> VehicleDetailsLevel = pdoc.Elements("Resp").Descendants("Vehicle").Descendants("VehicleDetails");
                    if (VehicleDetailsLevel.Any() & IsValidFile)
                    {
                        // Detail names match case-insensitively through ToUpper, and unknown names
                        // are ignored. A repeated name overwrites the earlier value. A Detail
                        // without a name, or a matching Detail without a value, throws into the
                        // catch.
                        foreach (XElement item in VehicleDetailsLevel.Elements("Detail"))
                        {
                            if (item.Attribute("name").Value.ToUpper().Equals("VEHICLECLASS") & IsValidFile)
                            {
                                exep.v_VEHICLECLASS = item.Attribute("value").Value;
                            }

                            if (item.Attribute("name").Value.ToUpper().Equals("REGNUMBER") & IsValidFile)
                            {
                                exep.v_REGNUMBER = item.Attribute("value").Value;
                            }

                            if (item.Attribute("name").Value.ToUpper().Equals("COMVEHICLE") & IsValidFile)
                            {
                                exep.v_COMVEHICLE = item.Attribute("value").Value;
                            }
                        }
                    }
                    else
                    {
                        IsValidFile = false;
                        missingResp = "VehicleDetails";
                    }
                }
            }
            catch (Exception ex)
            {
                // The archive and log name uses the transaction id once Txn has been read, and the
                // current tick count otherwise.
                string fileErr = string.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                Common.WriteLog("SaveResposePay() " + ex.Message + ", Err"+ fileErr , false, 0);
                clsCommon.SaveDataToXML("Err"+ fileErr, Result, "RespPay");
                return BadRequest(ex.Message);
            }

            if (IsValidFile )
            {
                // Routing looks at both codes. A rejected response never read Ref, so its
                // rf_errCode is still empty and only respCode can pick the manual path. For
                // example, respCode 0 with errCode 217 goes to the manual UPDATE, while respCode 5
                // goes to the stored procedure.
                if (exep.r_respCode.Equals("299") || exep.r_respCode.Equals("217") || exep.rf_errCode.Equals("299") || exep.rf_errCode.Equals("217"))
                {
                    if (!SaveResPayManualData(exep, Result)) { return BadRequest("data not saved"); }
                }
                else
                {
                    if (!SaveResPayData(exep, Result)) { return BadRequest("data not saved"); }
                }
            }
            else
            {
                // Invalid responses are logged with the first missing element and archived under
                // an IVT prefix.
                string fileErr = string.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                Common.WriteLog("SaveResposePay()" + missingResp + " xml tag not found, IVT"+ fileErr , false, 0);
                clsCommon.SaveDataToXML("IVT"+ fileErr, Result, "RespPay"); 
                return BadRequest(missingResp + " tag not found");
            }

            // A save that stored nothing has already answered 400. Database failures are also
            // logged and archived as "DBErr".
            return Accepted();
        }

        /// <summary>
        /// Maps the parsed fields to named procedure parameters and reports whether the procedure
        /// stored anything. Every failure returns false, so the caller answers 400.
        /// </summary>
        private bool SaveResPayData(ResPay exep, string Result)
        {
            bool rStatus = false;
            try
            {
              
                Dictionary<string, string> pParms = new Dictionary<string, string>();
                // The plaza id comes from clsCommon, not from the response, which supplies
                // TollZoneId separately.
                pParms.Add("PlazaID", clsCommon.PlazaID.ToString());//From DCS
                // Only the digits of msgId are kept, so a value like AB0012 becomes 0012.
                pParms.Add("RequestNo", new string(exep.h_msgid.Where(char.IsDigit).ToArray()));
                pParms.Add("CCHTRANSACTIONID", exep.t_id);
                pParms.Add("TollZoneId", exep.r_plazaId);
                // Every T becomes a space, so an ISO date-time separator turns into the same
                // space-separated form used for ResponseTime below.
                pParms.Add("TransactionDateTime", exep.t_ts.Replace("T", " "));
                pParms.Add("RespCode", exep.r_respCode);
                pParms.Add("Result", exep.r_result);
                // For rejected responses, these success-only fields still carry their empty
                // defaults, or 0 for the fare.
                pParms.Add("FareType", exep.r_FareType);
                pParms.Add("TollFare", exep.rf_TollFare);
                pParms.Add("ApprovalNum", exep.rf_approvalNum);
                pParms.Add("ErrCode", exep.rf_errCode);
                pParms.Add("SettCurrency", exep.rf_settCurrency);
                pParms.Add("TagID", exep.v_tagId);
                pParms.Add("TID", exep.v_TID);
                // Only the digits of the class are kept, so VC4 gives 4. An empty class is sent as
                // 0, but a class with no digits is sent as an empty string.
                pParms.Add("TClassID", string.IsNullOrEmpty(exep.v_VEHICLECLASS)?"0" :new string(exep.v_VEHICLECLASS.Where(char.IsDigit).ToArray()));
                pParms.Add("VRN", exep.v_REGNUMBER);
                pParms.Add("VehicleType", exep.v_COMVEHICLE);
                // ResponseTime is the local server clock at processing, not the ts from the
                // response.
                pParms.Add("ResponseTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                pParms.Add("OperationType", "2");//1 Entry, 2 RespPay

                int strStatus = Logic.ExecuteProcedure(pParms, "usp_Fastag_RespTransactionDetails_IU", 0);
                // A positive procedure result counts as stored. Zero or less is logged and
                // archived under a DBErr prefix.
                if (strStatus > 0)
                {
                    rStatus = true;
                }
                else
                {
                    string fileErr = string.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                    Common.WriteLog("SaveResPayData() DBErr"+ fileErr, false, 0);
                    clsCommon.SaveDataToXML("DBErr" + fileErr, Result, "RespPay");
                }
            }
            catch (Exception ex)
            {
                // Exceptions here are only logged, not archived, and they leave rStatus false.
                Common.WriteLog("SaveResPayData() " + ex.Message, false, 0);
            }

            return rStatus;
        }

        /// <summary>
        /// Records the response on an existing manual-upload row matched by the digits of msgId,
        /// instead of calling the stored procedure.
        /// </summary>
        private bool SaveResPayManualData(ResPay exep, string Result)
        {

            bool rStatus = false;
            try
            {
                // Text values are escaped and single-quoted. The request number is built from
                // msgId's digits, like RequestNo above, and goes in unquoted as a number.
                string query = "UPDATE fasttagmanualtransactionupload SET RespCode = '" + EscapeSql(exep.r_respCode) + "', Result='" + EscapeSql(exep.r_result) + "', ResponseTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', ErrorCode='" + EscapeSql(exep.rf_errCode) + "', ApprovalNum='" + EscapeSql(exep.rf_approvalNum) + "', TollFare='" + EscapeSql(exep.rf_TollFare) + "' WHERE RequestNumber  = " + new string(exep.h_msgid.Where(char.IsDigit).ToArray()) + ";";
                int strStatus = Logic.ExecuteIUQuery(query, 0);
                // A positive return counts as saved. Otherwise the body is archived under a DBErr
                // prefix, just as in SaveResPayData.
                if (strStatus > 0)
                {
                    rStatus = true;
                }
                else
                {
                    string fileErr = string.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                    Common.WriteLog("SaveResPayManualData() DBErr"+ fileErr, false, 0);
                    clsCommon.SaveDataToXML("DBErr" + fileErr, Result, "RespPay");
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveResPayManualData() " + ex.Message, false, 0);
            }

            return rStatus;
        }

        /// <summary>
        /// Doubles each backslash and each single quote so the value stays inside a single-quoted
        /// literal; for example, a'b becomes a''b. Null passes through and concatenates as empty
        /// text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Plain holder for one parsed response, with prefixes grouping fields by the element they
        /// come from. Fields start empty, or 0 for TollFare, and a later cast of a missing
        /// attribute sets them to null.
        /// </summary>
        public class ResPay
        {
            //Head
            public String h_msgid = "";
            public string h_orgId = "";
            public string h_ts = "";

            //Txn Level
            public String t_id = "";
            public String t_ts = "";
            public string t_type = "";

            //EntryTxn Level
            public String et_id = "";
            public String et_ts = "";
            public string et_tsRead = "";  //optional
            public string et_type = "";

            //Response
            public String r_plazaId = "";
            public string r_respCode = "";
            public string r_result = "";
            public string r_ts = "";

            //Success Response Only
            public string r_FareType = "";
            /// <summary>
            /// The 0 default only reaches the database when Ref is never read, which happens on a
            /// rejected response.
            /// </summary>
            public string rf_TollFare = "0";    //optional
            public string rf_approvalNum = ""; //optional
            public string rf_errCode = "";//optional
            public string rf_settCurrency = "";//optional

            //Vehicle Level
            public string v_TID = "";
            public string v_tagId = "";
            public String v_VEHICLECLASS = "";
            public string v_REGNUMBER = "";
            public String v_COMVEHICLE = "";
        }
    }
}
