/*
 * Handles an HTTP POST of an XML heartbeat response: reads the body as UTF-8 text and passes it to
 * SaveRespHeartBeat. That method calls clsCommon.VerifyXmlFile, passes the raw XML to
 * clsCommon.SaveDataToXML, then reads Head, Txn and the first Resp under Txn into a ResPay. A
 * success flag and TagName, shared across those steps, record the first missing element and skip
 * the later steps. When all three elements are found, SaveResHBData sends header and response
 * values to a stored procedure. The endpoint returns 202 on success, 417 when verification fails,
 * and 400 for parse errors, a missing element or a failed save.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class TollPlazaHbeatRespController : ControllerBase
    {
        //POST-RESPONSE
        #region[POST SAVE PAYMENT RESPONSE ]
        [HttpPost]
        [Route("api/RespTollPlazaHbeat")]
        public IActionResult GetData()
        {
            try
            {
                string responseResult = "";
                // The whole body is read into one string before any parsing. An empty body passes
                // through as an empty string; if verification accepts it, XElement.Load throws and
                // SaveRespHeartBeat's catch returns 400.
                using (StreamReader stream = new StreamReader(Request.Body, Encoding.UTF8))
                {
                    responseResult = stream.ReadToEndAsync().Result;
                }

                return SaveRespHeartBeat(responseResult);
            }
            catch (Exception exep)
            {
                // SaveRespHeartBeat catches its own exceptions, so this handler mostly covers
                // failures while reading the body.
                TollXpertICDApiService.Helper.Common.WriteLog("GetData() " + exep.Message);
                return BadRequest(exep.Message);
            }
        }

        private IActionResult SaveRespHeartBeat(string Result)
        {
            ResPay exep = new ResPay();
            bool success;
            string TagName = "";
            try
            {
                TollXpertICDApiService.Helper.Common.WriteLog("Receive Response", true);
                // VerifyXmlFile reports its outcome only through the out parameter success, which
                // later steps read.
                clsCommon.VerifyXmlFile(Result, out success);
                string FileName = "IVS" + System.DateTime.Now.Ticks.ToString();
                // The body is saved under a ticks-based "IVS" name before the verification result
                // is checked, so rejected bodies are saved too.
                clsCommon.SaveDataToXML(FileName, Result, "HeartBeat");
                if (success.Equals(false))
                {
                    TollXpertICDApiService.Helper.Common.WriteLog("Signature Verification Failled." + FileName);
                    return StatusCode(417, "Signature Verification Failled");
                }
                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(Result));
                XElement xEle = XElement.Load(memStream);
                XElement hEle = xEle.Element("Head");
                // success is already true here because a false value returned 417 above, so this
                // branch depends only on Head being present.
                if (hEle != null & success)
                {
                    exep.h_msgid = (string)hEle.Attribute("msgId");
                    exep.h_orgId = (string)hEle.Attribute("orgId");
                    exep.h_ts = (string)hEle.Attribute("ts");
                }
                else
                {
                    success = false;
                    TagName = "Head";
                }
                if (success)
                {
                    XElement tEle = xEle.Element("Txn");
                    if (tEle != null)
                    {
                        exep.t_id = (string)tEle.Attribute("id");
                        exep.t_ts = (string)tEle.Attribute("ts");
                        exep.t_type = (string)tEle.Attribute("type");
                    }
                    else
                    {
                        success = false;
                        TagName = "Txn";
                    }
                }
                if (success)
                {
                    // Descendants searches every Txn element at any depth and takes the first Resp
                    // in document order. A Resp nested inside a child of Txn is still found.
                    var respEle = xEle.Elements("Txn").Descendants("Resp").FirstOrDefault();
                    if (respEle != null & success)
                    {
                        // Casting an absent attribute to string gives null, so missing attributes
                        // leave the matching ResPay fields null without throwing.
                        exep.r_respCode = (string)respEle.Attribute("errCode");
                        exep.r_result = (string)respEle.Attribute("result");
                        exep.r_ts = (string)respEle.Attribute("ts");
                    }
                    else
                    {
                        success = false;
                        TagName = "Resp";
                    }
                }

            }
            catch (Exception exp)
            {
                // The error file name uses the Txn id when parsing got that far, otherwise the
                // current ticks. For example, Txn id "A1" gives "ErrA1".
                string FileName = string.IsNullOrEmpty(exep.t_id) ? System.DateTime.Now.Ticks.ToString() : exep.t_id;
                TollXpertICDApiService.Helper.Common.WriteLog("SaveRespHeartBeat() " + exp.Message + ", Err" + FileName);
                clsCommon.SaveDataToXML("Err" + FileName, Result, "HeartBeat");
                return BadRequest(exp.Message);
            }

            if (success)
            {
                // SaveResHBData logs and archives a database failure itself; the sender gets 400.
                if (!SaveResHBData(exep, Result)) { return BadRequest("data not saved"); }
            }
            else
            {
                // On this path TagName names the first missing element, which is Head, Txn or Resp
                // in that order.
                string FileName = string.IsNullOrEmpty(exep.t_id) ? System.DateTime.Now.Ticks.ToString() : exep.t_id;
                TollXpertICDApiService.Helper.Common.WriteLog("SaveRespHeartBeat() " + TagName + " xml tag not found, IVT" + FileName);
                clsCommon.SaveDataToXML("IVT" + FileName, Result, "HeartBeat");
                return BadRequest(TagName + " xml tag not found");
            }

            // Returned only after SaveResHBData reports true.
            return Accepted();
        }

        private bool SaveResHBData(ResPay exep, string Result)
        {
            bool rt = false;
            try
                {
                    System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
                    param.Add("PlazaID", clsCommon.PlazaID.ToString());
                    param.Add("TollRequestNo", exep.h_msgid);
                    // Turns an ISO timestamp "yyyy-MM-ddTHH:mm:ss" into "yyyy-MM-dd HH:mm:ss". A
                    // missing ts attribute throws here, and the catch below logs it.
                    param.Add("ResponseTime", exep.r_ts.Replace("T", " "));
                    param.Add("RespCode", exep.r_respCode);
                    param.Add("Result", exep.r_result);
                    param.Add("OperationType", "1");

                    // Only a result above zero counts as saved. Zero or a negative value takes the
                    // DBErr path below.
                    int mFlag = TollXpertICDApiService.Helper.Logic.ExecuteProcedure(param, "usp_FasTag_RespHeartBeat_IU");

                    if (mFlag > 0)
                    {
                        rt = true;
                    }
                    else
                    {
                        // The file name falls back to ticks when the Txn id is empty, in the same
                        // way as in SaveRespHeartBeat.
                        string FileName = string.IsNullOrEmpty(exep.t_id) ? System.DateTime.Now.Ticks.ToString() : exep.t_id;
                        TollXpertICDApiService.Helper.Common.WriteLog("SaveResHBData()" + "DBErr" + FileName);
                        clsCommon.SaveDataToXML("DBErr" + FileName, Result, "HeartBeat");
                    }
                }
                catch (Exception exp)
                {
                    // Exceptions here are logged but the body is not saved to a file. rt stays
                    // false, so the caller returns 400.
                    TollXpertICDApiService.Helper.Common.WriteLog("SaveResHBData() " + exp.Message);
                }
            return rt;
        }
        #endregion

        #region Response Class
        /// <summary>
        /// Holds attribute values copied from the Head, Txn and Resp elements. Of these values,
        /// SaveResHBData uses only h_msgid, r_ts, r_respCode and r_result, plus t_id for file
        /// names.
        /// </summary>
        class ResPay
        {
            public string h_msgid { get; set; }
            public string h_orgId { get; set; }
            public string h_ts { get; set; }
            public string t_id { get; set; }
            public string t_ts { get; set; }
            public string t_type { get; set; }
            public string r_plazaId { get; set; }
            public string r_respCode { get; set; }
            public string r_result { get; set; }
            public string r_ts { get; set; }
        }
        #endregion
    }
}
