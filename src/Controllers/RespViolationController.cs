/*
 * Receives signed violation audit replies on api/RespViolation and stores their outcome through a
 * stored procedure. The body is read as UTF-8, filed raw as an IVS file, and its signature is
 * checked. Head attributes and named Detail and Item values from AuditResults are then collected
 * into one ViolationProcessing, which SaveRespViolationData hands to
 * usp_Fastag_ValidationResponse_IU. Replies missing Head or AuditResults are filed as IVT, parse
 * errors as Err, and failed writes as DBErr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;
using System.Dynamic;
using Microsoft.Extensions.Configuration.Json;
using System.Xml.Linq;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class RespViolationController : ControllerBase
    {
        [HttpPost]
        [Route("api/RespViolation")]
        public IActionResult GetRespViolation()
        {
            try
            {
                string Result = "";
                using (StreamReader sr = new StreamReader(Request.Body, System.Text.Encoding.UTF8))
                {
                    Result = sr.ReadToEndAsync().Result;
                }
                // SaveRespViolation catches its own parsing and saving errors, so this catch
                // mainly covers reading the body.
                return SaveRespViolation(Result);
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetRespViolation() " + ex.Message, false, WriteLogType.Violation);
                return BadRequest(ex.Message);
            }
        }
        /// <summary>
        /// Returns 417 on a failed signature, 400 on missing elements, parse errors or a failed
        /// save, and Accepted otherwise.
        /// </summary>
        private IActionResult SaveRespViolation(string Result)
        {

            ViolationProcessing exep = new ViolationProcessing();
            {
                // IsSign starts as the signature result and is cleared when a required element is
                // missing; sElement names that element.
                bool IsSign;
                string sElement = "";

                try
                {
                    Common.WriteLog("Receive Response", true, WriteLogType.Violation);
                    clsCommon.VerifyXmlFile(Result, out IsSign);
                    // Every reply is filed here before the signature result is acted on, so
                    // rejected replies are kept too.
                    var _ErrFilePrefix = "IVS" + DateTime.Now.Ticks.ToString();
                    clsCommon.SaveDataToXML(_ErrFilePrefix, Result, "RespViolation");

                    if (IsSign.Equals(false))
                    {
                        Common.WriteLog("VerifyXmlFile() Signature Verification Failled." + _ErrFilePrefix, false, WriteLogType.Violation);
                        return StatusCode(417, "Signature Verification Failled");
                    }
                    System.IO.MemoryStream m = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(Result));
                    var xElement = XElement.Load(m);

                    XElement xHeader = xElement.Element("Head");
                    if ((xHeader != null) && IsSign)
                    {
                        exep.h_msgid = (string)xHeader.Attribute("msgId");
                        exep.h_orgId = (string)xHeader.Attribute("orgId");
                        exep.h_ts = (string)xHeader.Attribute("ts");
                    }
                    else { IsSign = false; sElement = "Head"; }

                    // A missing Head has already cleared IsSign, and sElement keeps naming Head.
                    IEnumerable<XElement> AuditResult = xElement.Elements("AuditResults");
                    // Only direct AuditResults children count; an AuditResults with no Detail
                    // children still passes, and the empty defaults are sent to the database.
                    if (AuditResult.Any() && IsSign)
                    {
                        foreach (XElement Detail in AuditResult.Elements("Detail"))
                        {
                            // A Detail without a name attribute, or an Item without name or value,
                            // throws and ends in the catch below with an Err file.
                            if (Detail.Attribute("name").Value.ToUpper().Equals("TRANSACTIONDETAILS") && IsSign)
                            {
                                // Reads the Items of this Detail. When several Items share a name, or
                                // several TRANSACTIONDETAILS details exist, the last value read is kept.
                                foreach (XElement Item in Detail.Elements("Item"))
                                {
                                    // Names are compared in upper case, so item names match in any
                                    // case; names not listed are skipped.
                                    switch (Item.Attribute("name").Value.ToUpper())
                                    {
                                        case "LANEID": exep.d_LaneId = Item.Attribute("value").Value; break;
                                        case "AVC": exep.d_AVC = Item.Attribute("value").Value; break;
                                        case "MVC": exep.d_MVC = Item.Attribute("value").Value; break;
                                        case "AUDITEDVC": exep.d_AuditedVC = Item.Attribute("value").Value; break;
                                        case "VIOLATIONAMOUNT": exep.d_ViolationAmount = Item.Attribute("value").Value; break;
                                        case "PROCESSEDAMOUNT": exep.d_ProcessedAmount = Item.Attribute("value").Value; break;
                                        case "PROCESSEDDATE": exep.d_ProcessedDate = Item.Attribute("value").Value; break;
                                    }
                                }
                            }

                            // RESPCODE and IMAGEREVIEWRESULT take their value from the Detail's
                            // own value attribute, not from its Items.
                            if (Detail.Attribute("name").Value.ToUpper().Equals("RESPCODE") && IsSign)
                            {
                                exep.d_RespCode = Detail.Attribute("value").Value;
                            }

                            if (Detail.Attribute("name").Value.ToUpper().Equals("IMAGEREVIEWRESULT") && IsSign)
                            {
                                exep.d_ImageReviewResult = Detail.Attribute("value").Value;
                            }
                        }
                    }
                    else if (IsSign) { IsSign = false; sElement = "AuditResults"; }


                }
                catch (Exception ex)
                {
                    // Falls back to the tick count when d_TrasactionId is empty.
                    string _ErrFilePrefix = string.IsNullOrEmpty(exep.d_TrasactionId) ? DateTime.Now.Ticks.ToString() : exep.d_TrasactionId;
                    Common.WriteLog("SaveRespViolation() " + ex.Message + ", Err" + _ErrFilePrefix, false, WriteLogType.Violation);
                    clsCommon.SaveDataToXML("Err" + _ErrFilePrefix, Result, "RespViolation");
                    return BadRequest(ex.Message);
                }
                if (IsSign)
                {
                    // A failed database write is filed as DBErr and answered 400.
                    if (!SaveRespViolationData(exep, Result)) { return BadRequest("data not saved"); }
                }
                else
                {
                    string _ErrFilePrefix = string.IsNullOrEmpty(exep.d_TrasactionId) ? DateTime.Now.Ticks.ToString() : exep.d_TrasactionId;
                    Common.WriteLog("SaveRespViolation() " + sElement + " xml tag not found, IVT" + _ErrFilePrefix, false, WriteLogType.Violation);
                    clsCommon.SaveDataToXML("IVT" + _ErrFilePrefix, Result, "RespViolation");
                    return BadRequest(sElement + " xml tag not found");
                }
                return Accepted();
            }
        }
        /// <summary>
        /// Sends the collected values to usp_Fastag_ValidationResponse_IU under underscore-prefixed
        /// names and returns true only when it reports more than zero. A result of zero or less
        /// logs the full reply and files it as DBErr, named after the msgId or the tick count. An
        /// exception is logged and returns false with no file.
        /// </summary>
        private bool SaveRespViolationData(ViolationProcessing exep, string Result)
        {
            bool status = false;

            try
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add("_PlazaID", clsCommon.PlazaID.ToString());
                d.Add("_RequestNo", exep.h_msgid);
                d.Add("_RespCode", exep.d_RespCode);
                d.Add("_AVC", exep.d_AVC);
                d.Add("_MVC", exep.d_MVC);
                d.Add("_AuditedVC", exep.d_AuditedVC);
                d.Add("_ViolationAmount", exep.d_ViolationAmount);
                d.Add("_ProcessedAmount", exep.d_ProcessedAmount);
                d.Add("_ProcessedDate", exep.d_ProcessedDate);
                d.Add("_ImgPrevResult", exep.d_ImageReviewResult);
               

                int iu = Logic.ExecuteProcedure(d, "usp_Fastag_ValidationResponse_IU", WriteLogType.Violation);
                if (iu > 0) { status = true; }
                else
                {
                    string _ErrFilePrefix = string.IsNullOrEmpty(exep.h_msgid) ? DateTime.Now.Ticks.ToString() : exep.h_msgid;
                    Common.WriteLog("SaveRespViolationData() " + Result + ", DBErr" + _ErrFilePrefix, false, WriteLogType.Violation);
                    clsCommon.SaveDataToXML("DBErr" + _ErrFilePrefix, Result, "RespViolation");
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveRespViolationData() " + ex.Message, false, WriteLogType.Violation);
            }
            return status;

        }
    }
    /// <summary>
    /// Holds the values read from one violation reply. Every field starts as "", so anything the
    /// reply omits is sent as an empty string. Only the fields listed in SaveRespViolationData
    /// reach the database.
    /// </summary>
    public class ViolationProcessing
    {
        public string h_msgid="", h_orgId = "", h_ts = "",
         d_PlazaId="", d_ReaderReadTime = "", d_TransactionTime = "", d_TrasactionId = "", d_LaneId = "", d_AVC = "", d_MVC = "", d_AuditedVC = "", d_ViolationAmount = "", d_ProcessedAmount = "", d_ProcessedDate = "", d_ImageReviewResult = "",d_RespCode = "";

    }
}
