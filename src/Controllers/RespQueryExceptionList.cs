/*
 * Takes signed XML replies to a tag exception query, posted on two routes, and turns them into
 * blacklist records. Both routes read the body as UTF-8 and pass it to SaveRespQueryException.
 * That method rejects short or unsigned bodies, reads Head, Txn and Resp attributes into one
 * Exceptions object, and then does one of three things: parses and saves the tags on a background
 * task, files the raw reply in a DIFF folder, or saves a header row only. On the background path
 * SaveBlacklistData saves each Exception element in turn, and when all succeed the matching
 * FastagRequestDetails row is closed. Incomplete or unparsable replies are filed as IVT or Err XML
 * and answered 400.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;
using System.IO;
using MySqlConnector;
using System.Text;
using System.Xml.Linq;
using System.Data;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class RespQueryExceptionList : ControllerBase
    {
        private bool IsProcess = false;
        /// <summary>
        /// Static, so one lock is shared by every controller instance and every background save
        /// task that issues FasTagRHID values.
        /// </summary>
        private static readonly object IdLock = new object();

        [HttpPost]
        [Route("api/RespQueryExceptionList")]

        public IActionResult GetRespQueryException()
        {
            try
            {
                Common.WriteLog("Resp Query Exception Event received.", true, WriteLogType.Pullerrtask);
                string Result = "";
                using (StreamReader sr = new StreamReader(Request.Body, System.Text.Encoding.UTF8))
                {
                    // Blocks on the async read; an empty body gives an empty string, which
                    // SaveRespQueryException then rejects as shorter than 300 characters.
                    Result = sr.ReadToEndAsync().Result;
                }

                // SaveRespQueryException catches its own parsing and saving errors, so this catch
                // mainly covers failures while reading the body.
                return SaveRespQueryException(Result);
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetRespQueryException()" + ex.Message, false, WriteLogType.Pullerrtask);
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Route("api/RespQueryException")]
        public IActionResult GetRespQuery()
        {
            // Prefix for the error file written in the catch below; the tick count keeps each file
            // name distinct.
            var _ErrFilePrefix = "IVS" + DateTime.Now.Ticks.ToString();
            var Result = "";
            try
            {
                using (StreamReader sr = new StreamReader(Request.Body, System.Text.Encoding.UTF8))
                {
                    Result = sr.ReadToEndAsync().Result;
                }
                return SaveRespQueryException(Result);

            }
            catch (Exception ex)
            {
                Common.WriteLog("GetRespQueryException()" + ex.Message, false, WriteLogType.Pullerrtask); clsCommon.SaveDataToXML(_ErrFilePrefix, Result, "RespQueryException");
                return BadRequest(ex.Message);
            }
        }

        private IActionResult SaveRespQueryException(string Result)
        {
            System.Collections.Generic.IEnumerable<Exceptions> exceptions;
            // Shared record that collects header, transaction and response fields;
            // ExtractQueryExeption later overwrites its exception fields once per Exception
            // element.
            Exceptions clsExep = new Exceptions();

            {
                // IsSign starts as the signature result and is then reused as a running "reply is
                // complete" flag; sElement names the first required element found missing, and
                // isOk marks a respCode of 0.
                bool IsSign; bool isOk = false; string sElement = "";

                try
                {
                    // Bodies under 300 characters are turned away before the signature check and
                    // are not filed.
                    if (Result.Length < 300)
                    {
                        Common.WriteLog("GetRespQueryException() data not found.", false, WriteLogType.Pullerrtask);
                        return BadRequest("data not found");
                    }
                    Common.WriteLog("Receive Response", true, WriteLogType.Pullerrtask);

                    clsCommon.VerifyXmlFile(Result, out IsSign);
                    if (IsSign.Equals(false))
                    {
                        Common.WriteLog("Signature Verification Failled.", false, WriteLogType.Pullerrtask);
                        return StatusCode(417, "Signature Verification Failled");
                    }

                    MemoryStream m = new MemoryStream(Encoding.UTF8.GetBytes(Result));
                    var xElement = XElement.Load(m);

                    XElement xHeader = xElement.Element("Head");
                    if (xHeader != null)
                    {
                        clsExep.h_msgid = (string)xHeader.Attribute("msgId");
                        clsExep.h_orgId = (string)xHeader.Attribute("orgId");
                        clsExep.h_ts = (string)xHeader.Attribute("ts");
                        // The raw reply is kept under its msgId plus the current milliseconds, so
                        // two copies with the same msgId saved in different milliseconds land in
                        // separate files; a reply without Head is filed only later, as IVT.
                        clsCommon.SaveDataToXML(clsExep.h_msgid + "_" + DateTime.Now.ToString("fff"), Result, "RespQueryException");
                    }
                    else
                    {
                        // Clearing IsSign skips the Txn and Resp checks, so Head is the element
                        // reported missing.
                        IsSign = false; sElement = "Head";
                    }

                    if (IsSign)
                    {
                        XElement xTxn = xElement.Element("Txn");
                        if (xTxn != null)
                        {
                            clsExep.t_id = (string)xTxn.Attribute("id");
                            clsExep.t_ts = (string)xTxn.Attribute("ts");
                            clsExep.t_type = (string)xTxn.Attribute("type");
                        }
                        else
                        {
                            IsSign = false; sElement = "Txn";
                        }
                    }

                    if (IsSign)
                    {
                        // Takes the first Resp found anywhere under any Txn, not only a direct
                        // child.
                        XElement xResp = xElement.Elements("Txn").Descendants("Resp").FirstOrDefault();
                        if (xResp != null)
                        {
                            clsExep.r_respCode = (string)xResp.Attribute("respCode");
                            clsExep.r_result = (string)xResp.Attribute("result");
                            // A missing respCode, or one that is not an integer, throws, which the
                            // catch below turns into an Err file and a 400. Only code 0 fills the
                            // count attributes; for other codes they keep their empty defaults.
                            if (int.Parse(clsExep.r_respCode).Equals(0))
                            {
                                isOk = true;
                                clsExep.r_msgNum = (string)xResp.Attribute("msgNum");
                                clsExep.r_successReqCnt = (string)xResp.Attribute("successReqCnt");
                                clsExep.r_totReqCnt = (string)xResp.Attribute("totReqCnt");
                                clsExep.r_totalMsg = (string)xResp.Attribute("totalMsg");
                                clsExep.r_totalTagsInMsg = (string)xResp.Attribute("totalTagsInMsg");
                                clsExep.r_totalTagsInResponse = (string)xResp.Attribute("totalTagsInResponse");
                                clsExep.r_ts = (string)xResp.Attribute("ts");
                            }
                        }
                        else
                        {
                            IsSign = false; sElement = "Resp";
                        }

                        // Tags are parsed and stored only when respCode is 0 and BlkFileInDB is
                        // 1. Otherwise a valid reply is either filed as raw XML under DIFF
                        // (BlkFileInDB 0) or passed to SaveBlacklistData without Tags, which
                        // writes only the header row.
                        if (IsSign && isOk && ConfigHelper.Config.BlkFileInDB.Equals(1))
                        {
                            // The query is deferred: nothing in it runs until ExtractQueryExeption
                            // enumerates it, so parsing errors in Exception or Tag elements
                            // surface on the background task rather than in this method's catch.
                            exceptions =
                                from c in xResp.Descendants("Exception")

                                select new Exceptions
                                {
                                    e_desc = (string)c.Attribute("desc"),
                                    e_errCode = (string)c.Attribute("errCode"),
                                    e_excCode = (string)c.Attribute("excCode"),
                                    e_priority = (string)c.Attribute("priority"),
                                    e_result = (string)c.Attribute("result"),
                                    e_totalTag = (string)c.Attribute("totalTag"),

                                    Tags =
                                        from Tag in c.Descendants("Tag")
                                        select new Tag
                                        {
                                            TagID = (string)Tag.Attribute("tagId"),
                                            op = (string)Tag.Attribute("op"),
                                            updatedTime = ((string)Tag.Attribute("updatedTime")).Replace("T", " ")
                                        }
                                };

                            // Not awaited, so the caller gets Accepted before any tag is saved,
                            // and save failures are only logged.
                            Task.Run(() =>
                            {
                                ExtractQueryExeption(Result, clsExep, exceptions);
                            });
                        }
                        else
                        {
                            if (IsSign)
                            {
                                if (ConfigHelper.Config.BlkFileInDB.Equals(0))
                                {
                                    // The reply is filed raw under a DIFF folder below the
                                    // blacklist path, named DIFF plus the tick count.
                                    var taskPath = clsCommon.CCHBLACKLISTFILEPATH + ConfigHelper.Config.Seperator + "DIFF";
                                    string _ErrFilePrefix = "DIFF" + DateTime.Now.Ticks.ToString();
                                    clsCommon.SaveBlacklistDataToXML(_ErrFilePrefix, Result, taskPath);
                                }
                                else
                                {
                                    // Tags is still null here, so only the header row is written;
                                    // a false result answers 400 without writing any error file.
                                    if (!SaveBlacklistData(clsExep, Result)) { return BadRequest("data not saved"); }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Names the error file after the Txn id when it was read, otherwise after the
                    // tick count.
                    string _ErrFilePrefix = string.IsNullOrEmpty(clsExep.t_id) ? DateTime.Now.Ticks.ToString() : clsExep.t_id;
                    Common.WriteLog("SaveRespQueryException() " + ex.Message + ", Err" + _ErrFilePrefix, false, WriteLogType.Pullerrtask);
                    clsCommon.SaveDataToXML("Err" + _ErrFilePrefix, Result, "RespQueryException");
                    return BadRequest(ex.Message);
                }



                // A failed signature has already returned 417, so reaching here with IsSign false
                // means Head, Txn or Resp was missing.
                if (!IsSign)
                {
                    string _ErrFilePrefix = string.IsNullOrEmpty(clsExep.t_id) ? DateTime.Now.Ticks.ToString() : clsExep.t_id;
                    Common.WriteLog("SaveRespQueryException()" + sElement + " xml tag not found, IVT" + _ErrFilePrefix, false, WriteLogType.Pullerrtask);
                    clsCommon.SaveDataToXML("IVT" + _ErrFilePrefix, Result, "RespQueryException");
                    return BadRequest(sElement + " xml tag not found");
                }
                Common.WriteLog("Resp Query Exception Event exited.", true, WriteLogType.Pullerrtask);

                return Accepted();
            }
        }

        /// <summary>
        /// Saves each Exception element through SaveBlacklistData, one at a time, reusing clsExep
        /// so the header, transaction and response fields travel with every call. It counts
        /// successful saves and closes the request only when that count equals the number of
        /// Exception elements: three elements with two saved gives 2 against 3, and the request
        /// stays open. A reply with no Exception elements gives 0 against 0 and is closed at once.
        /// </summary>
        private void ExtractQueryExeption(string Result, Exceptions clsExep, IEnumerable<Exceptions> exceptions)
        {
            try
            {
                int i = 0;

                foreach (var exep in exceptions)
                {
                    if (exep != null)
                    {
                        clsExep.e_desc = exep.e_desc;
                        clsExep.e_errCode = exep.e_errCode;
                        clsExep.e_excCode = exep.e_excCode;
                        clsExep.e_priority = exep.e_priority;
                        clsExep.e_result = exep.e_result;
                        clsExep.e_totalTag = exep.e_totalTag;
                        // Tags is a deferred query too; the Count() in the log line and
                        // SaveBlacklistData each enumerate it.
                        clsExep.Tags = exep.Tags;
                        Common.WriteLog("Going to save query exeption(" + exep.e_desc + "). msgid(" + clsExep.h_msgid + ") tag count=" + clsExep.Tags.Count().ToString(), true, WriteLogType.Pullerrtask);
                        exep.IsTagProcess = SaveBlacklistData(clsExep, Result);
                        if (exep.IsTagProcess) { i++; }
                        // A reply with N Exception elements therefore takes at least N times 100
                        // ms on this task.
                        System.Threading.Thread.Sleep(100);
                    }
                }
                // Count() runs the query again and builds fresh objects, so the IsTagProcess
                // values set above are not what is counted; only i carries the results.
                int t = exceptions.Count();
                if (i.Equals(t))
                {
                    // Only a msgId made entirely of digits is placed into the SQL text; an empty
                    // or non-numeric msgId skips the update, sets iu to -1 and logs the close as
                    // pending. Any non-negative return, zero included, is logged as closed.
                    bool isNumericMsgId = !string.IsNullOrEmpty(clsExep.h_msgid) && clsExep.h_msgid.All(char.IsDigit);
                    int iu = isNumericMsgId ? Logic.ExecuteIUQuery("UPDATE FastagRequestDetails SET IsRespClose = 1,IsSystemProcessClose=0, ResponseEndTime = now() WHERE RequestNo = " + clsExep.h_msgid + ";", WriteLogType.Pullerrtask) : -1;
                    if (iu >= 0)
                    {
                        Common.WriteLog(clsExep.h_msgid + " Response closed Successfully.", true, WriteLogType.Pullerrtask); 
                    }
                    else
                    {
                        Common.WriteLog(clsExep.h_msgid + " Response closing pending.", false, WriteLogType.Pullerrtask);
                    }
                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("ExtractQueryExeption()" + ex.Message, false, WriteLogType.Pullerrtask);
            }
        }

        /// <summary>
        /// Writes one Exceptions record. Its tags, cut to one row per TagID, go to
        /// fastagblacklistrespdetails by bulk insert, and a header row goes through
        /// usp_Fastag_BlacklistDetails_IU. Returns true only when the procedure reports more than
        /// zero. A failed bulk insert skips the header and returns false, as does any exception,
        /// which is logged and not rethrown.
        /// </summary>
        private bool SaveBlacklistData(Exceptions exep, string Result)
        {
            bool status = false;
            try
            {
                string FasTagRHID;
                // clsCommon.PrevValue holds the last id issued, and replies are saved by concurrent
                // tasks, so the id is read and issued under a lock. A call whose clock id is not past
                // the last one gets that value plus one, so an id ending in 123 becomes one ending in
                // 124, and no id is issued twice.
                lock (IdLock)
                {
                    // Plaza id followed by a 15-digit yyMMddHHmmssfff clock stamp, parsed as Int64
                    // below.
                    FasTagRHID = clsCommon.PlazaID.ToString() + DateTime.Now.ToString("yyMMddHHmmssfff");
                    if (Convert.ToInt64(FasTagRHID) <= Convert.ToInt64(clsCommon.PrevValue)) { FasTagRHID = (Convert.ToInt64(clsCommon.PrevValue) + 1).ToString(); }
                    clsCommon.PrevValue = FasTagRHID;
                }


                // Rows for the bulk insert, one per unique tag, all sharing this call's
                // FasTagRHID.
                DataTable dtTags = new DataTable();
                dtTags.Columns.Add("ProjectID", typeof(int));
                dtTags.Columns.Add("PlazaID", typeof(int));
                dtTags.Columns.Add("FasTagRHID", typeof(Int64));
                dtTags.Columns.Add("TagID", typeof(string));
                dtTags.Columns.Add("Status", typeof(string));
                dtTags.Columns.Add("excCode", typeof(string));
                dtTags.Columns.Add("Priority", typeof(int));
                dtTags.Columns.Add("UpdatedTime", typeof(DateTime));


                // Rows for the lane export only; Status and UpdatedTime are kept as text here.
                DataTable dtLaneTags = new DataTable();
                dtLaneTags.Columns.Add("FasTagRHID", typeof(Int64));
                dtLaneTags.Columns.Add("TagID", typeof(string));
                dtLaneTags.Columns.Add("Status", typeof(string));
                dtLaneTags.Columns.Add("ReasonCode", typeof(string));
                dtLaneTags.Columns.Add("UpdatedTime", typeof(string));

                if (exep.Tags != null && exep.Tags.Count() > 0)
                {
                    
                    // Sorts newest first, groups by TagID and keeps the first of each group, so
                    // the latest entry per tag wins: a tag listed with op A at an earlier time and
                    // op R at a later time keeps only the R row. An updatedTime that
                    // Convert.ToDateTime cannot parse throws, and the whole save returns false.
                    List<Tag> tagsWO_dulicates = 
                    exep.Tags.OrderByDescending(x => Convert.ToDateTime(x.updatedTime))
                      .GroupBy(x => x.TagID)
                      .Select(y => y.FirstOrDefault()).ToList();


                    Common.WriteLog("Before remove duplicate count = " + exep.Tags.Count().ToString() + ", After remove duplicate count = " + tagsWO_dulicates.Count().ToString(), true, WriteLogType.Pullerrtask);
                    foreach (var tag in tagsWO_dulicates)
                    {
                        DataRow dr = dtTags.NewRow();
                        dr["ProjectID"] = 1;
                        dr["PlazaID"] = clsCommon.PlazaID;
                        dr["FasTagRHID"] = Convert.ToInt64(FasTagRHID);
                        dr["TagID"] = tag.TagID;
                        // Status is the first letter of op in upper case; an empty op throws here.
                        dr["Status"] = tag.op.Substring(0, 1).ToUpper();
                        dr["excCode"] = exep.e_excCode;
                        dr["Priority"] = exep.e_priority;
                        dr["UpdatedTime"] = tag.updatedTime;
                        dtTags.Rows.Add(dr);

                        DataRow drLaneTag = dtLaneTags.NewRow();
                        drLaneTag["FasTagRHID"] = Convert.ToInt64(FasTagRHID);
                        drLaneTag["TagID"] = tag.TagID;
                        // A tag whose op starts with A gets lane status "1" and the exception
                        // description as its reason; every other op gets "0" and the reason
                        // ACCPOSBAL.
                        drLaneTag["Status"] = tag.op.Substring(0, 1).ToUpper().Equals("A") ? "1" : "0";
                        drLaneTag["ReasonCode"] = tag.op.Substring(0, 1).ToUpper().Equals("A") ? exep.e_desc : "ACCPOSBAL";
                        drLaneTag["UpdatedTime"] = tag.updatedTime;
                        dtLaneTags.Rows.Add(drLaneTag);
                    }
                    tagsWO_dulicates.Clear();
                }
                // Lane files are written only for excCode "01" with at least one tag, and only
                // when ExportLaneWise is 1.
                if (exep.e_excCode.Equals("01") && dtLaneTags.Rows.Count > 0)
                {
                    if (ConfigHelper.Config.ExportLaneWise.Equals(1))
                    {
                        ExportToXml(dtLaneTags, exep.e_desc + "-" + exep.h_msgid);
                    }
                }
                dtLaneTags.Clear();
                var IsInsertTags = false;
                if (dtTags.Rows.Count > 0)
                {
                    var tcnt = dtTags.Rows.Count;
                    // Blocks until the bulk insert finishes; its true or false result decides
                    // whether the header is written.
                    Task<bool> T = MySqlHelperDAL.DiffBulkInert(dtTags, "fastagblacklistrespdetails");
                    T.Wait();
                    IsInsertTags = T.Result;
                    if (IsInsertTags) { Common.WriteLog("Total Inserted count = " + tcnt.ToString(), true, WriteLogType.Pullerrtask); } else { Common.WriteLog("Tags processing failed.", true, WriteLogType.Pullerrtask); }
                    dtTags.Clear();
                }
                else
                {
                    Common.WriteLog(exep.e_desc + " tags not found", false, WriteLogType.Pullerrtask);
                    // With no tag rows the header is still written, so an exception with an empty
                    // tag list can succeed.
                    IsInsertTags = true; status = true;
                }
                if (IsInsertTags)
                {
                    // On the header-only path from SaveRespQueryException, every exception field
                    // here is still its empty default.
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    d.Add("PlazaID", clsCommon.PlazaID.ToString());
                    d.Add("FasTagRHID", FasTagRHID);
                    d.Add("TollRequestNo", exep.h_msgid);
                    // h_ts, t_ts and r_ts have 'T' swapped for a space; a timestamp whose
                    // attribute was missing is null and throws, so the save returns false.
                    d.Add("FasTagHederTime", exep.h_ts.Replace("T", " "));
                    d.Add("TxnID", exep.t_id);
                    d.Add("FasTagTxnTime", exep.t_ts.Replace("T", " "));
                    d.Add("MsgNum", exep.r_msgNum);
                    d.Add("RespCode", exep.r_respCode);
                    d.Add("Result", exep.r_result);
                    d.Add("SuccessReqCnt", exep.r_successReqCnt);
                    d.Add("TotalReqCnt", exep.r_totReqCnt);
                    d.Add("TotalMsgCnt", exep.r_totalMsg);
                    d.Add("TotalTagsInMsg", exep.e_totalTag);
                    d.Add("TotalTagsInResponse", exep.r_totalTagsInResponse);
                    d.Add("excCode", exep.e_excCode);
                    d.Add("excResult", exep.e_result);
                    d.Add("excDesc", exep.e_desc);
                    d.Add("excPriority", exep.e_priority);
                    d.Add("lastupdatedTime", exep.r_ts.Replace("T", " "));

                    // A return above zero counts as success; zero or less logs DBErr with the
                    // msgId but writes no file.
                    int i = Logic.ExecuteProcedure(d, "usp_Fastag_BlacklistDetails_IU", WriteLogType.Pullerrtask);
                    if (i > 0) { status = true; Common.WriteLog("Header Updated Successfully.", true, WriteLogType.Pullerrtask); }
                    else
                    {
                        status = false;
                        Common.WriteLog("Header Updation failed. DBErr" + exep.h_msgid, true, WriteLogType.Pullerrtask);
                    }
                }




            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveBlacklistData()" + ex.Message, false, WriteLogType.Pullerrtask);
            }
            return status;
        }
        /// <summary>
        /// Writes the lane table once as XML into the first lane folder, named with the current
        /// seconds and milliseconds, "_5_" and msgid. It then copies that same file into every
        /// other lane folder, overwriting any file of that name. Lane ids come from the first
        /// column of clsCommon.dtLanes, which is loaded on first use; with no lanes nothing is
        /// written. Errors go to the Blacklist log and are not rethrown.
        /// </summary>
        private void ExportToXml(DataTable dt, string msgid)
        {
            try
            {
                DataSet transctionData = new DataSet();
                transctionData.Tables.Add(dt);

                if (clsCommon.dtLanes == null || clsCommon.dtLanes.Rows.Count.Equals(0)) { clsCommon.GetLaneConfiguration(); }

                string zipPath = ConfigHelper.Config.Drive + "TollXpert" + ConfigHelper.Config.Seperator + "BlacklistFilesForLane" + ConfigHelper.Config.Seperator;
                if (clsCommon.dtLanes != null && clsCommon.dtLanes.Rows.Count > 0)
                {
                    string Prevfile = "";
                    foreach (DataRow dp in clsCommon.dtLanes.Rows)
                    {
                        string Path = zipPath + ConfigHelper.Config.Seperator + "Lane" + dp[0].ToString();
                        if (!Directory.Exists(Path))
                        {
                            Common.CreateDirectory(Path);
                        }
                        // Prevfile stays empty until the first write, so this test writes the file
                        // for the first lane and copies it for the rest.
                        if (Prevfile.Length < 5)
                        {
                            string fn = Path + ConfigHelper.Config.Seperator + DateTime.Now.ToString("ssfff") + "_5_" + msgid + ".xml";
                            transctionData.WriteXml(fn);
                            Prevfile = fn;
                            Common.WriteLog("Export To Xml FileName : - " + Prevfile, true, WriteLogType.Blacklist);
                        }
                        else
                        {
                            FileInfo file = new FileInfo(Prevfile);
                            string newpath = Path + ConfigHelper.Config.Seperator + file.Name;
                            file.CopyTo(newpath, true);
                            Common.WriteLog("Export To Xml FileName : - " + newpath, true, WriteLogType.Blacklist);
                        }
                    }
                }

                dt.Rows.Clear();
            }
            catch (Exception ex)
            {
                Common.WriteLog("ExportToXml()" + ex.Message, false, WriteLogType.Blacklist);
            }
        }

        /// <summary>
        /// Carries one reply's Head (h_), Txn (t_) and Resp (r_) attributes plus the attributes of
        /// a single Exception element (e_). Every string starts as "", so fields the reply never
        /// sets reach the database as empty strings. IsTagProcess records whether SaveBlacklistData
        /// succeeded for that element.
        /// </summary>
        public class Exceptions
        {
            public IEnumerable<Tag> Tags { get; set; }
            public bool IsTagProcess = false;
            public string h_msgid = "", h_orgId = "", h_ts = "", t_id = "", t_ts = "", t_type = "", r_msgNum = "", r_respCode = "", r_result = "", r_successReqCnt = "", r_totReqCnt = "", r_totalMsg = "", r_totalTagsInMsg = "", r_totalTagsInResponse = "", r_ts = "", e_desc = "", e_errCode = "", e_excCode = "", e_lastupdatedTime = "", e_priority = "", e_result = "", e_totalTag = "";

        }

        /// <summary>
        /// One Tag element: its id, its op, whose first letter sets the status, and its updatedTime
        /// with 'T' already replaced.
        /// </summary>
        public class Tag
        {
            public string TagID = "", op = "", updatedTime = "";
        }
    }

}
