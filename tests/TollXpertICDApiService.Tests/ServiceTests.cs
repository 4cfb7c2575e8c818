/*
 * Integration tests for a hosted message-receiving API. Each test builds an XML message, puts its
 * own Id into it, signs it through the shared ServiceFixture, and posts it to one api route. It
 * then checks the HTTP status and reads back the stored row with the fixture's static Query
 * helper, or looks for the files the service wrote under the fixture's Drive. Tests that seed rows
 * or change static settings do so before posting, and restore the settings afterwards, because
 * every test in the class shares one host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using TollXpertICDApiService.Helper;
using Xunit;

namespace TollXpertICDApiService.Tests
{
    /// <summary>
    /// Through IClassFixture, xUnit creates one ServiceFixture and hands that same instance to
    /// every test, so its host, database and static configuration are shared across all tests here.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        // {0} is a number new for each test, {1} the respCode and {2} the Ref errCode.
        private const string PayXml = "<ns2:RespPay xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"MSG{0}\" orgId=\"BANK\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"TXN{0}\" ts=\"2026-12-15T10:00:00\" type=\"DEBIT\"><EntryTxn id=\"E{0}\" ts=\"2026-12-15T09:59:00\" tsRead=\"2026-12-15T09:59:00\" type=\"DEBIT\"/></Txn><Resp respCode=\"{1}\" result=\"SUCCESS\" plazaId=\"700001\" FareType=\"N\" ts=\"2026-12-15T10:00:01\"><Ref errCode=\"{2}\" TollFare=\"85.00\" approvalNum=\"AP{0}\" settCurrency=\"INR\"/><Vehicle TID=\"TID1\" tagId=\"TAG1\"><VehicleDetails><Detail name=\"VEHICLECLASS\" value=\"VC4\"/><Detail name=\"REGNUMBER\" value=\"KA01AB1234\"/><Detail name=\"COMVEHICLE\" value=\"F\"/></VehicleDetails></Vehicle></Resp></ns2:RespPay>";
        /// <summary>
        /// Tag A is listed twice, ADD and then REMOVE with a later updatedTime, and tag B once with
        /// ADD. The exception-list test expects A to end as removed and B as added, so the later
        /// operation for a tag is the one that counts.
        /// </summary>
        private const string ExceptionListXml = "<ns2:RespQueryExceptionList xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"{0}\" orgId=\"NPCI\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"QTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"Query\"><Resp respCode=\"000\" result=\"SUCCESS\" msgNum=\"1\" successReqCnt=\"1\" totReqCnt=\"1\" totalMsg=\"1\" totalTagsInMsg=\"3\" totalTagsInResponse=\"3\" ts=\"2026-12-15T10:00:00\"><Exception excCode=\"01\" desc=\"HOTLIST\" errCode=\"000\" priority=\"1\" result=\"SUCCESS\" totalTag=\"3\"><Tag tagId=\"A{0}\" op=\"ADD\" updatedTime=\"2026-12-15T09:00:00\"/><Tag tagId=\"A{0}\" op=\"REMOVE\" updatedTime=\"2026-12-15T09:30:00\"/><Tag tagId=\"B{0}\" op=\"ADD\" updatedTime=\"2026-12-15T09:10:00\"/></Exception></Resp></Txn></ns2:RespQueryExceptionList>";

        private readonly ServiceFixture Service;
        /// <summary>
        /// Set when the instance is created, and xUnit creates one instance per test, so each
        /// test's message, transaction and request ids get their own tick value and do not match
        /// rows left by earlier runs.
        /// </summary>
        private readonly string Id = DateTime.Now.Ticks.ToString();

        public ServiceTests(ServiceFixture service)
        {
            Service = service;
        }

        /// <summary>
        /// Returns only the status code. Tests that also need the response body call Service.Post
        /// themselves.
        /// </summary>
        private HttpStatusCode PostSigned(string route, string xml)
        {
            // string.Format runs before Sign, so the signature covers the final text. With only
            // one argument, any {1} or {2} still left in the template would make Format throw, so
            // PayXml callers replace those placeholders first.
            return Service.Post(route, Service.Sign(string.Format(xml, Id))).StatusCode;
        }

        [Fact]
        public void StartAnswersAndReadsTheBankRow()
        {
            Assert.Equal("Rallelor ICD2.5 Api is running...", Service.CreateClient().GetStringAsync("/").Result);
            // The bank public key path is expected to be built from the fixture's Drive, which
            // shows the host read its settings when it started.
            Assert.Equal(Service.Drive + "certs/bank.cer", clsCommon.BankPublicKey);
        }

        [Fact]
        public void RespPayIsStoredThroughItsProcedure()
        {
            // Signed as sent, with indentation; the log goes under the absolute Drive.
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespPay", PayXml.Replace("{1}", "000").Replace("{2}", "000").Replace("><", ">\n  <")));
            // VEHICLECLASS VC4 in the message is expected to be stored as class "4", found by Txn
            // id "TXN"+Id and request number Id.
            Assert.Equal("4", ServiceFixture.Query("SELECT TClassID FROM fastagresptransactiondetails WHERE CCHTRANSACTIONID = @p0 AND RequestNo = @p1", "TXN" + Id, Id));
            Assert.NotEmpty(Directory.GetFiles(Service.Drive + "TollXpert/Log/TollXpertICDApiService/RespPay", "*.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public void RespPayWithoutVehicleDetailsIsRefused()
        {
            // Id is formatted in and the tag is renamed before signing, so the signature still
            // matches. The refusal must therefore come from the missing VehicleDetails element and
            // not from the signature check.
            var response = Service.Post("api/RespPay", Service.Sign(string.Format(PayXml.Replace("{1}", "000").Replace("{2}", "000"), Id).Replace("<VehicleDetails>", "<Other>").Replace("</VehicleDetails>", "</Other>")));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("VehicleDetails tag not found", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RespPayWithErrCode299UpdatesTheManualUpload()
        {
            // Seeds the manual-upload row that an errCode 299 response is expected to update.
            ServiceFixture.Query("INSERT INTO fasttagmanualtransactionupload (RequestNumber) VALUES (@p0)", Id);
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespPay", PayXml.Replace("{1}", "000").Replace("{2}", "299")));
            // The 299 path writes ApprovalNum "AP"+Id and ErrorCode 299 into the seeded row.
            Assert.Equal("AP" + Id, ServiceFixture.Query("SELECT ApprovalNum FROM fasttagmanualtransactionupload WHERE RequestNumber = @p0 AND ErrorCode = '299'", Id));
            // No normal response row is written, so the 299 path takes the place of the usual
            // insert rather than adding to it.
            Assert.Null(ServiceFixture.Query("SELECT 1 FROM fastagresptransactiondetails WHERE CCHTRANSACTIONID = @p0", "TXN" + Id));
        }

        [Fact]
        public void NotificationIsStored()
        {
            string xml = "<ns2:RespNotification xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"N{0}\" orgId=\"BANK\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"NTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"DEBIT\"/><Notify NPCIErrCode=\"000\" result=\"SUCCESS\" plazaId=\"700001\" ts=\"2026-12-15T10:00:00\"><Vehicle TID=\"TID2\" tagId=\"TAG2\"><VehicleDetails><Detail name=\"VEHICLECLASS\" value=\"VC5\"/><Detail name=\"TOLLFARE\" value=\"100\"/></VehicleDetails></Vehicle></Notify></ns2:RespNotification>";
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/Notification", xml));
            // VEHICLECLASS VC5 becomes class 5, and the TOLLFARE detail item becomes the fare,
            // giving "5|100".
            Assert.Equal("5|100", ServiceFixture.Query("SELECT CONCAT(TClassID, '|', TollFare) FROM fastagnotificationdetails WHERE CCHTRANSACTIONID = @p0", "NTX" + Id));
        }

        [Fact]
        public void RespCashIsStored()
        {
            string xml = "<ns2:RespCash xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"C{0}\" orgId=\"BANK\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"CTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"CASH\"/><Resp plazaId=\"700001\" respCode=\"000\" result=\"SUCCESS\" FareType=\"N\"><Ref TollFare=\"60\"/><Vehicle TID=\"TID3\" tagId=\"TAG3\"><VehicleDetails><Detail name=\"REGNUMBER\" value=\"KA03EF9012\"/></VehicleDetails></Vehicle></Resp></ns2:RespCash>";
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespCash", xml));
            // The vehicle number comes from the REGNUMBER detail and the fare from Ref TollFare,
            // giving "KA03EF9012|60".
            Assert.Equal("KA03EF9012|60", ServiceFixture.Query("SELECT CONCAT(VehicleNumber, '|', TollFare) FROM fastagcashrespdetails WHERE CCHTRANSACTIONID = @p0", "CTX" + Id));
        }

        [Fact]
        public void RespListParticipantAddsBanksAndMarksTheTable()
        {
            // Clears the flag first, so the 1 checked at the end can only have been set by this
            // message.
            ServiceFixture.Query("UPDATE dtsltableslist SET TFDStatus = 0 WHERE TableValue = 34");
            string xml = "<ns2:RespListParticipant xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"L{0}\" orgId=\"NPCI\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"LTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"ListParticipant\"><Resp respCode=\"000\" result=\"SUCCESS\" ts=\"2026-12-15T10:00:00\" NoOfParticipant=\"1\"><ParticipantList><Participant issuerIin=\"{0}\" name=\"Sample Bank\"/></ParticipantList></Resp></Txn></ns2:RespListParticipant>";
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespListParticipant", xml));
            // The bank is keyed by issuerIin, which is Id. From name "Sample Bank", the first word
            // is expected as ShortName.
            Assert.Equal("Sample", ServiceFixture.Query("SELECT ShortName FROM missuerbank WHERE IssuerIIN = @p0", Id));
            // The comparison is against the int 1, so the value that comes back must be an
            // integer, not text.
            Assert.Equal(1, ServiceFixture.Query("SELECT TFDStatus FROM dtsltableslist WHERE TableValue = 34"));
        }

        [Fact]
        public void ParticipantWithoutANameIsNotAccepted()
        {
            string xml = "<ns2:RespListParticipant xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"L{0}\" orgId=\"NPCI\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"LTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"ListParticipant\"><Resp respCode=\"000\" result=\"SUCCESS\" ts=\"2026-12-15T10:00:00\"><ParticipantList><Participant issuerIin=\"{0}\"/></ParticipantList></Resp></Txn></ns2:RespListParticipant>";
            // Signed and well formed, but the Participant has no name attribute, which is expected
            // to reject the whole message.
            Assert.Equal(HttpStatusCode.BadRequest, PostSigned("api/RespListParticipant", xml));
            Assert.Null(ServiceFixture.Query("SELECT 1 FROM missuerbank WHERE IssuerIIN = @p0", Id));
        }

        [Fact]
        public void RespQueryExceptionListStoresTagsClosesTheRequestAndExportsLaneFiles()
        {
            // Seeds the open request row that the response, matched on Head msgId = Id, is
            // expected to close.
            ServiceFixture.Query("INSERT INTO FastagRequestDetails (RequestNo) VALUES (@p0)", Id);
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespQueryExceptionList", ExceptionListXml));
            // The closed flag is read with WaitFor instead of a single Query.
            Assert.Equal(1, ServiceFixture.WaitFor("SELECT IsRespClose FROM FastagRequestDetails WHERE RequestNo = @p0 AND IsRespClose = 1", Id));
            // Takes the first letter of each tag id with its status, ordered by tag id. A was
            // added then removed, giving R, and B was only added, giving A, so the result is
            // "A:R,B:A".
            Assert.Equal("A:R,B:A", ServiceFixture.Query("SELECT GROUP_CONCAT(LEFT(TagID, 1), ':', Status ORDER BY TagID) FROM fastagblacklistrespdetails WHERE TagID IN (@p0, @p1)", "A" + Id, "B" + Id));
            Assert.Equal("01", ServiceFixture.Query("SELECT excCode FROM fastagblacklistrespheader WHERE TollRequestNo = @p0", Id));
            string lanes = Service.Drive + "TollXpert/BlacklistFilesForLane/";
            // Exactly one export file per lane folder is expected, with Id in its name, in both
            // Lane1 and Lane2.
            Assert.Single(Directory.GetFiles(lanes + "Lane1", "*_5_HOTLIST-" + Id + ".xml"));
            Assert.Single(Directory.GetFiles(lanes + "Lane2", "*_5_HOTLIST-" + Id + ".xml"));
            // No folder is created for Lane3.
            Assert.False(Directory.Exists(lanes + "Lane3"));
        }

        [Fact]
        public void RespQueryExceptionIsFiledAsDiffWhenBlkFileInDBIs0()
        {
            try
            {
                // WithWebHostBuilder starts a second host with BlkFileInDB set to 0 in memory, and
                // the using block disposes it after the single post.
                using (var fileOnly = Service.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { { "BlkFileInDB", "0" } }))))
                {
                    // The list XML is posted to the RespQueryException route, not
                    // RespQueryExceptionList.
                    var response = fileOnly.CreateClient().PostAsync("api/RespQueryException", new System.Net.Http.StringContent(Service.Sign(string.Format(ExceptionListXml, Id)))).Result;
                    Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
                }
                string[] files = Directory.GetFiles(Service.Drive + "blacklist/DIFF", "DIFF*.xml");
                // A DIFF file is expected to carry the Txn id "QTX"+Id.
                Assert.Contains(files, f => File.ReadAllText(f).Contains("QTX" + Id));
                // With the database setting off, no tag rows are written.
                Assert.Null(ServiceFixture.Query("SELECT 1 FROM fastagblacklistrespdetails WHERE TagID = @p0", "B" + Id));
            }
            finally
            {
                // The settings are static: give the shared host back the value it started with.
                ConfigHelper.Config.BlkFileInDB = 1;
            }
        }

        [Fact]
        public void RespViolationIsStored()
        {
            string xml = "<ns2:RespViolation xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"V{0}\" orgId=\"BANK\" ts=\"2026-12-15T10:00:00\"/><AuditResults><Detail name=\"TRANSACTIONDETAILS\"><Item name=\"AVC\" value=\"4\"/><Item name=\"VIOLATIONAMOUNT\" value=\"40\"/></Detail><Detail name=\"RESPCODE\" value=\"000\"/><Detail name=\"IMAGEREVIEWRESULT\" value=\"ACCEPTED\"/></AuditResults></ns2:RespViolation>";
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespViolation", xml));
            // This message has no Txn, so the row is keyed by Head msgId "V"+Id. AVC and the
            // violation amount come from the TRANSACTIONDETAILS items, and the review result comes
            // from its own Detail.
            Assert.Equal("4|40|ACCEPTED", ServiceFixture.Query("SELECT CONCAT(AVC, '|', ViolationAmount, '|', ImgPrevResult) FROM fastagvalidationresponse WHERE RequestNo = @p0", "V" + Id));
        }

        [Fact]
        public void HeartbeatReplyIsStored()
        {
            string xml = "<ns2:RespTollplazaHbeat xmlns:ns2=\"http://npci.org/etc/schema/\"><Head msgId=\"H{0}\" orgId=\"NPCI\" ts=\"2026-12-15T10:00:00\"/><Txn id=\"HTX{0}\" ts=\"2026-12-15T10:00:00\" type=\"Hbt\"><Resp errCode=\"000\" result=\"SUCCESS\" ts=\"2026-12-15T10:00:05\"/></Txn></ns2:RespTollplazaHbeat>";
            Assert.Equal(HttpStatusCode.Accepted, PostSigned("api/RespTollPlazaHbeat", xml));
            // The ts on Resp, not the one on Head, is expected as ResponseTime, with the row keyed
            // by Head msgId "H"+Id.
            Assert.Equal("2026-12-15 10:00:05", ServiceFixture.Query("SELECT ResponseTime FROM fastagrespheartbeat WHERE TollRequestNo = @p0", "H" + Id));
        }

        [Fact]
        public void ReqBankIsAccepted()
        {
            // The body is posted unsigned and without a Head, yet it is still expected to be
            // accepted.
            Assert.Equal(HttpStatusCode.Accepted, Service.Post("api/ReqBank", "<ReqBank/>").StatusCode);
        }

        [Fact]
        public void ChangedSignedMessageIsRefused()
        {
            string signed = Service.Sign(string.Format(PayXml.Replace("{1}", "000").Replace("{2}", "000"), Id));
            // Changing the fare after signing no longer matches the signature, and the expected
            // reply is 417, not 400.
            Assert.Equal((HttpStatusCode)417, Service.Post("api/RespPay", signed.Replace("85.00", "95.00")).StatusCode);
        }

        [Fact]
        public void MessageWithoutHeadIsRefusedNamingHead()
        {
            // Correctly signed but without a Head element. The reply body names the missing tag
            // exactly.
            var response = Service.Post("api/RespViolation", Service.Sign("<ns2:RespViolation xmlns:ns2=\"http://npci.org/etc/schema/\"><AuditResults/></ns2:RespViolation>"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("Head xml tag not found", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RespCodeThatIsNotANumberIsRefused()
        {
            // Signed, so the 400 comes from the respCode "OK" not being a number, not from the
            // signature.
            Assert.Equal(HttpStatusCode.BadRequest, PostSigned("api/RespPay", PayXml.Replace("{1}", "OK").Replace("{2}", "000")));
        }

        [Fact]
        public void ShortRespQueryExceptionIsRefused()
        {
            // Unsigned and holding only a Head, this body is expected to get 400 with "data not
            // found", not the 417 that a broken signature gets on RespPay.
            var response = Service.Post("api/RespQueryException", "<RespQueryException><Head msgId=\"1\"/></RespQueryException>");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("data not found", response.Content.ReadAsStringAsync().Result);
        }
    }
}
