/*
 * Receives a signed XML cash response in a POST body, archives it, verifies its signature, and
 * reads the Head, Txn, Resp, Ref, Vehicle and VehicleDetails elements into a ResPay object before
 * passing it to a stored procedure. GetCashResp reads the body and SaveCashResp parses it. One
 * flag carries success between steps, so the first missing element stops parsing and is named in a
 * 400 reply. A failed signature gives 417, an exception or a failed save gives 400, and a stored
 * row gives 202. Each rejected body is archived again under a prefix that marks the failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;

namespace TollXpertICDApiService.Controllers
{
    /// <summary>
    /// The route is set on the action, so the request path is api/RespCash.
    /// </summary>
    public class RespCashController : Controller
    {
        [HttpPost]
        [Route("api/RespCash")]
        public IActionResult GetCashResp()
        {
            try
            {
                String _Body = "";
                using (var reader = new System.IO.StreamReader(this.Request.Body, System.Text.Encoding.UTF8))
                {
                    _Body = reader.ReadToEndAsync().Result;
                }

                return SaveCashResp(_Body);
            }
            catch (Exception exc)
            {
                Common.WriteLog("GetCashResp() " + exc.Message, false, 6);
                // Only errors outside SaveCashResp's own handler, such as while reading the body,
                // end here.
                return this.BadRequest(exc.Message);
            }
        }

        /// <summary>
        /// Steps run in the order Head, Txn, Resp, Ref, Vehicle, VehicleDetails. Each runs only
        /// while isValidFlag is true, so _errTag holds the first missing element.
        /// </summary>
        private IActionResult SaveCashResp(String Result)
        {
            var exxData = new ResPay();
            var isValidFlag = false;
            var _errTag = "";
            try
            {
                Common.WriteLog("Receive Response", true, 6);
                // The signature check result comes back only through isValidFlag.
                clsCommon.VerifyXmlFile(Result, out isValidFlag);

                var _fileName = "IVS" + DateTime.Now.Ticks.ToString();

                // Archiving happens before the signature result is tested, so bodies that fail are
                // also kept under the IVS name.
                clsCommon.SaveDataToXML(_fileName, Result, "RespCash");

                if (isValidFlag.Equals(false))
                {
                    Common.WriteLog("VerifyXmlFile() Signature Verification Failled." + _fileName, false, 6);                    
                    return this.StatusCode(417, "Signature Verification Failled");
                }

                var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Result));
                // Malformed XML throws here, and the catch answers it with an Err archive and 400.
                var xdoc = System.Xml.Linq.XElement.Load(stream);

                var Head = xdoc.Element("Head");
                if (Head != null & isValidFlag == true)
                {
                    exxData.h_msgid = (string)Head.Attribute("msgId");
                    exxData.h_orgId = (string)Head.Attribute("orgId");
                    exxData.h_ts = (string)Head.Attribute("ts");
                }
                else
                {
                    isValidFlag = false;
                    _errTag = "Head";
                }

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
                    // Resp must be a direct child of the root. Its plazaId attribute becomes the
                    // toll zone id, and its FareType attribute becomes the fare type.
                    var Resp = xdoc.Element("Resp");
                    if (Resp != null & isValidFlag == true)
                    {
                        exxData.n_tollzoneId = (string)Resp.Attribute("plazaId");
                        exxData.v_RespCode = (string)Resp.Attribute("respCode");
                        exxData.v_Result = (string)Resp.Attribute("result");
                        exxData.v_TollFareType = (string)Resp.Attribute("FareType");
                    }
                    else
                    {
                        isValidFlag = false;
                        _errTag = "Resp";
                    }
                }

                if (isValidFlag)
                {
                    // Ref is searched at any depth under Resp, and only its TollFare attribute is
                    // read. A missing attribute leaves v_TollFare null, which the save turns into
                    // '0'.
                    var Ref = xdoc.Elements("Resp").Descendants("Ref").FirstOrDefault();
                    if (Ref != null & isValidFlag == true)
                    {
                        exxData.v_TollFare = (string)Ref.Attribute("TollFare");
                    }
                    else
                    {
                        isValidFlag = false;
                        _errTag = "Ref";
                    }
                }

                if (isValidFlag)
                {
                    // Vehicle and VehicleDetails are each searched at any depth under Resp, so
                    // VehicleDetails need not sit inside Vehicle here.
                    var vehicle = xdoc.Elements("Resp").Descendants("Vehicle").FirstOrDefault();
                    if (vehicle != null & isValidFlag == true)
                    {
                        exxData.v_TID = (string)vehicle.Attribute("TID");
                        exxData.v_tagId = (string)vehicle.Attribute("tagId");
                    }
                    else
                    {
                        isValidFlag = false;
                        _errTag = "Vehicle";
                    }
                }

                if (isValidFlag)
                {
                    var vehicleDetail = xdoc.Elements("Resp").Descendants("VehicleDetails");
                    if (vehicleDetail.Any() & isValidFlag == true)
                    {
                        // Only VEHICLECLASS and REGNUMBER are read, matched case-insensitively
                        // through ToUpper. If a name repeats, the last value wins. A Detail
                        // lacking a name or value attribute throws, and the catch handles it.
                        foreach (XElement element in vehicleDetail.Elements("Detail"))
                        {
                            if (element.Attribute("name").Value.ToUpper().Equals("VEHICLECLASS") & isValidFlag == true)
                                exxData.v_VEHICLECLASS = element.Attribute("value").Value;

                            if (element.Attribute("name").Value.ToUpper().Equals("REGNUMBER") & isValidFlag == true)
                                exxData.v_REGNUMBER = element.Attribute("value").Value;
                        }
                    }
                    else
                    {
                        isValidFlag = false;
                        _errTag = "VehicleDetails";
                    }
                }


            }
            catch (Exception excp)
            {
                // Uses the Txn id as the suffix when it was parsed, otherwise the tick count.
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveCashResp() " + excp.Message + ", Err" + _nameSuffix, false, 6);
                clsCommon.SaveDataToXML("Err" + _nameSuffix, Result, "RespCash");
                return this.BadRequest(excp.Message);
            }

            // Database failures are logged and archived inside the save, and the sender gets 400.
            if (isValidFlag) { if (!SaveRespCashData(exxData, Result)) { return this.BadRequest("data not saved"); } }
            else
            {
                // Reached when an element is missing. The body is archived with the IVT prefix,
                // and the reply names the element, for example 'Ref xml tag not found'.
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveNotification() " + _errTag + " xml tag not found, IVT" + _nameSuffix, false, 4);
                clsCommon.SaveDataToXML("IVT" + _nameSuffix, Result, "RespCash");
                return this.BadRequest(_errTag + " xml tag not found");
            }

            return this.Accepted();
        }

        /// <summary>
        /// Returns true only when usp_Fastag_CashResp_IU reports a positive count. A zero or
        /// negative count logs the whole body and archives it as DBErr, and an exception is only
        /// logged.
        /// </summary>
        private bool SaveRespCashData(ResPay exep, String Result)
        {
            bool _returnFalg = false;
            try
            {
                // Every 'T' in the Head timestamp becomes a space, and a null h_ts throws here,
                // giving false. TClassID keeps only digits, so 'VC12' becomes '12', with '0' for
                // an empty class. TollFare becomes '0' when it is null, empty or only whitespace,
                // and otherwise the untrimmed text is sent.
                var paraData = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "RequestNo" , exep.h_msgid},
                    { "CCHTRANSACTIONID" , exep.t_id },
                    { "TollZoneId" , exep.n_tollzoneId },
                    { "TransactionDateTime" , exep.h_ts.Replace("T"," ") },
                    { "VehicleNumber" , exep.v_REGNUMBER },
                    { "TagID" , exep.v_tagId },
                    { "TID" , exep.v_TID },
                    { "TClassID", String.IsNullOrEmpty(exep.v_VEHICLECLASS)? "0" : new string(exep.v_VEHICLECLASS.Where(c => char.IsDigit(c)).ToArray())},
                    { "RespCode" , exep.v_RespCode },
                    { "Result" , exep.v_Result },
                    { "FareType" , exep.v_TollFareType},
                    { "TollFare" , String.IsNullOrEmpty(exep.v_TollFare?.Trim())? "0": exep.v_TollFare },                    
                };

                var _execResult = Logic.ExecuteProcedure(paraData, "usp_Fastag_CashResp_IU", 6);
                if (_execResult > 0) _returnFalg = true;
                else
                {
                    var _nameSuffix = String.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                    Common.WriteLog("SaveRespCashData() " + Result + ", DBErr" + _nameSuffix, false, 6);
                    clsCommon.SaveDataToXML("DBErr" + _nameSuffix, Result, "RespCash");
                }
            }
            catch (Exception exc)
            {
                Common.WriteLog("SaveRespCashData() " + exc.Message, false, 6);
            }
            return _returnFalg;
        }

        /// <summary>
        /// Holds parsed attributes until SaveRespCashData maps them to procedure parameters. Fields
        /// default to empty strings, so fields a step never sets stay empty.
        /// </summary>
        public class ResPay
        {
            //===============Header=========================
            public String h_msgid = "";
            public String h_orgId = "";
            public String h_ts = "";
            //===============Transaction====================
            public String t_id = "";
            public String t_ts = "";
            public String t_type = "";
            //===============Response=======================
            public String n_tollzoneId = "";
            //===============Vehicle Node===================
            public String v_TID = "";
            public String v_tagId = "";
            public String v_VEHICLECLASS = "";
            public String v_REGNUMBER = "";
            public String v_COMVEHICLE = "";
            /// <summary>
            /// Filled from the respCode attribute of Resp, although it is grouped with the vehicle
            /// fields.
            /// </summary>
            public String v_RespCode = "";
            public String v_Result = "";
            public String v_TollFare = "";
            public String v_TollFareType = "";
        }
    }
}
