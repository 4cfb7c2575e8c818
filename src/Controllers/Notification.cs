/*
 * Receives a signed XML notification in a POST body, archives the raw text, checks its signature,
 * and copies attributes of the Head, Txn, Notify, Vehicle and VehicleDetails elements into a
 * ResPay object that is passed to a stored procedure. GetNotification only reads the body, and
 * SaveNotification verifies, parses and maps each outcome to a status code. A failed signature
 * gives 417, an exception, a missing element or a failed save gives 400, and a stored row gives
 * 202. One flag, isValidFlag, carries success from step to step, so the first missing element
 * stops parsing and is named in the reply. Each rejected body is archived again under a prefix
 * that marks the kind of failure.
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
    public class Notification : ControllerBase
    {
        [HttpPost]
        [Route("api/Notification")]
        public IActionResult GetNotification()
        {
            try
            {
                String _Body = "";
                // The whole body is read as UTF-8 text before any parsing, so the same string can
                // be archived, verified and parsed.
                using (var reader = new System.IO.StreamReader(Request.Body, System.Text.Encoding.UTF8))
                {
                    _Body = reader.ReadToEndAsync().Result;
                }

                return SaveNotification(_Body);
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetNotification() " + ex.Message, false, 4);
                // Only exceptions raised outside SaveNotification's own handler, such as while
                // reading the body, reach this catch and return 400 with the message.
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Result is the raw body. The parsing steps run in the order Head, Txn, Notify, Vehicle,
        /// VehicleDetails, and each later step runs only while isValidFlag is still true, so
        /// _errTag keeps the name of the first element found missing.
        /// </summary>
        private IActionResult SaveNotification(String Result)
        {
            // All ResPay fields start as empty strings, so t_id stays empty if Txn is never
            // parsed, and the archive names below then fall back to the tick count.
            var exxData = new ResPay();
            var isValidFlag = false;
            var _errTag = "";
            try
            {
                Common.WriteLog("Receive Response", true, 4);
                // VerifyXmlFile reports its result only through the out parameter, and every later
                // check reads this same flag.
                clsCommon.VerifyXmlFile(Result, out isValidFlag);

                // The IVS name uses the current tick count rather than anything from the body,
                // because the body is not yet verified or parsed.
                var _fileName = "IVS" + DateTime.Now.Ticks.ToString();

                // The body is archived before the signature result is tested, so bodies that fail
                // verification are also kept.
                clsCommon.SaveDataToXML(_fileName, Result, "Notification");

                if (isValidFlag.Equals(false))
                {
                    Common.WriteLog("VerifyXmlFile() Signature Verification Failled." + _fileName, false, 4);
                    return StatusCode(417, "Signature Verification Failled");
                }

                var stream = new MemoryStream(Encoding.UTF8.GetBytes(Result));
                // XElement.Load returns the root element. Element() below searches only its direct
                // children, while Descendants() searches at any depth. Malformed XML throws here
                // and ends in the Err archive and a 400 reply.
                var xdoc = XElement.Load(stream);

                var Head = xdoc.Element("Head");
                if (Head != null & isValidFlag == true)
                {
                    // Casting a missing attribute to string gives null, not an empty string. A
                    // null h_ts later makes Replace throw inside SaveNoticationData, which then
                    // returns false.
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
                    var Notify = xdoc.Element("Notify");
                    if (Notify != null & isValidFlag == true)
                    {
                        exxData.n_NPCIErrCode = (string)Notify.Attribute("NPCIErrCode");
                        exxData.n_result = (string)Notify.Attribute("result");
                        exxData.n_plazaId = (string)Notify.Attribute("plazaId");
                        exxData.n_ts = (string)Notify.Attribute("ts");
                    }
                    else
                    {
                        isValidFlag = false;
                        _errTag = "Notify";
                    }
                }

                if (isValidFlag)
                {
                    // Takes the first Vehicle element at any depth below any Notify child, and any
                    // further Vehicle elements are ignored for TID and tagId.
                    var vehicle = xdoc.Elements("Notify").Descendants("Vehicle").FirstOrDefault();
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
                    // This collects VehicleDetails under every Vehicle, not only the first one, so
                    // Detail entries from all vehicles are read and a later entry overwrites an
                    // earlier one with the same name.
                    var vehicleDetail = xdoc.Elements("Notify").Descendants("Vehicle").Descendants("VehicleDetails");
                    if (vehicleDetail.Any() & isValidFlag == true)
                    {
                        // Names are compared after ToUpper, so 'VehicleClass' matches
                        // VEHICLECLASS, and unknown names are skipped. A Detail without a name or
                        // value attribute throws NullReferenceException, which ends in the Err
                        // archive and 400.
                        foreach (XElement element in vehicleDetail.Elements("Detail"))
                        {
                            if (element.Attribute("name").Value.ToUpper().Equals("VEHICLECLASS") & isValidFlag == true)
                                exxData.v_VEHICLECLASS = element.Attribute("value").Value;

                            if (element.Attribute("name").Value.ToUpper().Equals("REGNUMBER") & isValidFlag == true)
                                exxData.v_REGNUMBER = element.Attribute("value").Value;

                            if (element.Attribute("name").Value.ToUpper().Equals("COMVEHICLE") & isValidFlag == true)
                                exxData.v_COMVEHICLE = element.Attribute("value").Value;

                            if (element.Attribute("name").Value.ToUpper().Equals("TOLLFARE") & isValidFlag == true)
                                exxData.v_TollFare = element.Attribute("value").Value;

                            if (element.Attribute("name").Value.ToUpper().Equals("FARETYPE") & isValidFlag == true)
                                exxData.v_TollFareType = element.Attribute("value").Value;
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
                // Uses the Txn id as the archive suffix when it was parsed, otherwise the tick
                // count, for example when the XML itself failed to load.
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveNotification() " + excp.Message + ", Err" + _nameSuffix, false, 4);
                clsCommon.SaveDataToXML("Err" + _nameSuffix, Result, "Notification");
                return BadRequest(excp.Message);
            }

            // A database failure is logged and archived inside the save, and the sender gets 400.
            if (isValidFlag) { if (!SaveNoticationData(exxData, Result)) { return BadRequest("data not saved"); } }
            else
            {
                // Reached when an element is missing. The archive gets the IVT prefix and the
                // reply names the element, for example 'Notify xml tag not found'.
                var _nameSuffix = String.IsNullOrEmpty(exxData.t_id) ? DateTime.Now.Ticks.ToString() : exxData.t_id;
                Common.WriteLog("SaveNotification() " + _errTag + " xml tag not found, IVT" + _nameSuffix, false, 4);
                clsCommon.SaveDataToXML("IVT" + _nameSuffix, Result, "Notification");
                return BadRequest(_errTag + " xml tag not found");
            }

            // 202 is sent only after the stored procedure reports at least one affected row.
            return Accepted();
        }

        /// <summary>
        /// Returns true only when ExecuteProcedure returns a positive count. A zero or negative
        /// count logs and archives the body as DBErr, and any exception is logged and also gives
        /// false.
        /// </summary>
        private bool SaveNoticationData(ResPay exep, String Result)
        {
            bool _returnFalg = false;
            try
            {
                // PlazaID comes from clsCommon, not from the message, and the message's own plaza
                // id is sent as TollZoneId. Every 'T' in the Head timestamp becomes a space.
                // TClassID keeps only the digits of the class: 'VC4' gives '4' and 'VC12' gives
                // '12'. An empty class gives '0', but a class with no digits gives an empty
                // string.
                var paraData = new Dictionary<string, string>
                {
                    { "PlazaID" , clsCommon.PlazaID.ToString() },
                    { "RequestNo" , exep.h_msgid},
                    { "CCHTRANSACTIONID" , exep.t_id },
                    { "TollZoneId" , exep.n_plazaId },
                    { "TransactionDateTime" , exep.h_ts.Replace("T"," ") },
                    { "RespCode" , exep.n_NPCIErrCode },
                    { "Result" , exep.n_result },
                    { "TagID" , exep.v_tagId },
                    { "TID" , exep.v_TID },
                    { "TClassID", String.IsNullOrEmpty(exep.v_VEHICLECLASS)? "0" : new string(exep.v_VEHICLECLASS.Where(c => char.IsDigit(c)).ToArray())},
                    { "VRN" , exep.v_REGNUMBER },
                    { "TollFare" , exep.v_TollFare },
                    { "TollFareType" , exep.v_TollFareType},
                    { "VehicleType" , exep.v_COMVEHICLE },
                    { "OperationType" , "1" }, //for Notification
                };

                var _execResult = Logic.ExecuteProcedure(paraData, "usp_Fastag_Notification_IU", 4);
                if (_execResult > 0) _returnFalg = true;
                else
                {
                    var _nameSuffix = String.IsNullOrEmpty(exep.t_id) ? DateTime.Now.Ticks.ToString() : exep.t_id;
                    // The full body is written to the log here, not only an error text.
                    Common.WriteLog("SaveNoticationData() " + Result + ", DBErr" + _nameSuffix, false, 4);
                    clsCommon.SaveDataToXML("DBErr" + _nameSuffix, Result, "Notification");
                }
            }
            catch (Exception exc)
            {
                // An exception, such as one from a null h_ts, is only logged, and the body is not
                // archived as DBErr in this case.
                Common.WriteLog("SaveNoticationData() " + exc.Message, false, 4);
            }
            return _returnFalg;
        }

        /// <summary>
        /// Flat holder for parsed attributes. Fields starting h_ come from Head, t_ from Txn, n_
        /// from Notify, and v_ from Vehicle and its Detail entries.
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
            public String n_plazaId = "";
            public String n_NPCIErrCode = "";
            public String n_result = "";
            public String n_ts = "";
            //===============Vehicle Node===================
            public String v_TID = "";
            public String v_tagId = "";
            /// <summary>
            /// Raw class text, for example 'VC4'. Only its digits are stored as TClassID.
            /// </summary>
            public String v_VEHICLECLASS = "";
            public String v_REGNUMBER = "";
            public String v_COMVEHICLE = "";
            public String v_TollFare = "";
            public String v_TollFareType = "";
        }
    }
}
