-- Database of the toll plaza API service: tables read or written by the controllers and
-- clsCommon, and the stored procedures that Logic.ExecuteProcedure calls. Safe to run again:
--   mysql -uroot < src/Database/tollplaza.sql
CREATE DATABASE IF NOT EXISTS tollplaza;
USE tollplaza;

-- Startup formats the connection string with this user and password.
CREATE USER IF NOT EXISTS 'DB_USER_PLACEHOLDER'@'%' IDENTIFIED BY 'DB_PASSWORD_PLACEHOLDER';
GRANT ALL PRIVILEGES ON tollplaza.* TO 'DB_USER_PLACEHOLDER'@'%';

-- clsCommon.GetConfiguration: both paths are relative to Drive.
CREATE TABLE IF NOT EXISTS MFastagBank (
    BankAPIPublicKeyPath VARCHAR(255) NOT NULL,
    BlacklistFilepath VARCHAR(255) NOT NULL
);

-- clsCommon.GetLaneConfiguration: lanes of type 1 or 3 get the lane blacklist files.
CREATE TABLE IF NOT EXISTS mlaneconfiguration (
    TollLaneID INT NOT NULL PRIMARY KEY,
    LaneTypeID INT NOT NULL
);

-- RespListParticipantController
CREATE TABLE IF NOT EXISTS missuerbank (
    IssuerIIN VARCHAR(20) NOT NULL PRIMARY KEY,
    BankName VARCHAR(255),
    ShortName VARCHAR(100),
    Active INT,
    AddedBy INT,
    AddedDate DATETIME,
    isApproved INT,
    ApprovedDate DATETIME,
    ApprovedBy INT
);

CREATE TABLE IF NOT EXISTS dtsltableslist (
    TableValue INT NOT NULL PRIMARY KEY,
    TFDStatus INT NOT NULL DEFAULT 0
);
-- 34 is the participant bank list.
INSERT IGNORE INTO dtsltableslist (TableValue, TFDStatus) VALUES (34, 0);

-- RespPayController.SaveResPayManualData
CREATE TABLE IF NOT EXISTS fasttagmanualtransactionupload (
    RequestNumber BIGINT NOT NULL PRIMARY KEY,
    RespCode VARCHAR(20),
    Result VARCHAR(50),
    ResponseTime DATETIME,
    ErrorCode VARCHAR(20),
    ApprovalNum VARCHAR(50),
    TollFare VARCHAR(20)
);

-- RespQueryExceptionList closes the request of an exception list here.
CREATE TABLE IF NOT EXISTS FastagRequestDetails (
    RequestNo BIGINT NOT NULL PRIMARY KEY,
    IsRespClose INT NOT NULL DEFAULT 0,
    IsSystemProcessClose INT NOT NULL DEFAULT 0,
    ResponseEndTime DATETIME
);

-- RespQueryExceptionList.SaveBlacklistData: MySqlBulkCopy maps its DataTable by position.
CREATE TABLE IF NOT EXISTS fastagblacklistrespdetails (
    ProjectID INT,
    PlazaID INT,
    FasTagRHID BIGINT,
    TagID VARCHAR(50),
    Status VARCHAR(5),
    excCode VARCHAR(10),
    Priority INT,
    UpdatedTime DATETIME
);

CREATE TABLE IF NOT EXISTS fastagresptransactiondetails (
    PlazaID VARCHAR(20), RequestNo VARCHAR(50), CCHTRANSACTIONID VARCHAR(100) NOT NULL PRIMARY KEY,
    TollZoneId VARCHAR(50), TransactionDateTime VARCHAR(30), RespCode VARCHAR(20), Result VARCHAR(50),
    FareType VARCHAR(20), TollFare VARCHAR(20), ApprovalNum VARCHAR(50), ErrCode VARCHAR(20),
    SettCurrency VARCHAR(10), TagID VARCHAR(50), TID VARCHAR(50), TClassID VARCHAR(10), VRN VARCHAR(30),
    VehicleType VARCHAR(20), ResponseTime VARCHAR(30), OperationType VARCHAR(5)
);

CREATE TABLE IF NOT EXISTS fastagnotificationdetails (
    PlazaID VARCHAR(20), RequestNo VARCHAR(50), CCHTRANSACTIONID VARCHAR(100) NOT NULL PRIMARY KEY,
    TollZoneId VARCHAR(50), TransactionDateTime VARCHAR(30), RespCode VARCHAR(20), Result VARCHAR(50),
    TagID VARCHAR(50), TID VARCHAR(50), TClassID VARCHAR(10), VRN VARCHAR(30), TollFare VARCHAR(20),
    TollFareType VARCHAR(20), VehicleType VARCHAR(20), OperationType VARCHAR(5)
);

CREATE TABLE IF NOT EXISTS fastagcashrespdetails (
    RequestNo VARCHAR(50), CCHTRANSACTIONID VARCHAR(100) NOT NULL PRIMARY KEY, TollZoneId VARCHAR(50),
    TransactionDateTime VARCHAR(30), VehicleNumber VARCHAR(30), TagID VARCHAR(50), TID VARCHAR(50),
    TClassID VARCHAR(10), RespCode VARCHAR(20), Result VARCHAR(50), FareType VARCHAR(20), TollFare VARCHAR(20)
);

CREATE TABLE IF NOT EXISTS fastagrespheartbeat (
    PlazaID VARCHAR(20), TollRequestNo VARCHAR(50) NOT NULL PRIMARY KEY, ResponseTime VARCHAR(30),
    RespCode VARCHAR(20), Result VARCHAR(50), OperationType VARCHAR(5)
);

CREATE TABLE IF NOT EXISTS fastagblacklistrespheader (
    PlazaID VARCHAR(20), FasTagRHID BIGINT NOT NULL PRIMARY KEY, TollRequestNo VARCHAR(50),
    FasTagHederTime VARCHAR(30), TxnID VARCHAR(100), FasTagTxnTime VARCHAR(30), MsgNum VARCHAR(20),
    RespCode VARCHAR(20), Result VARCHAR(50), SuccessReqCnt VARCHAR(20), TotalReqCnt VARCHAR(20),
    TotalMsgCnt VARCHAR(20), TotalTagsInMsg VARCHAR(20), TotalTagsInResponse VARCHAR(20), excCode VARCHAR(10),
    excResult VARCHAR(50), excDesc VARCHAR(255), excPriority VARCHAR(10), lastupdatedTime VARCHAR(30)
);

CREATE TABLE IF NOT EXISTS fastagvalidationresponse (
    PlazaID VARCHAR(20), RequestNo VARCHAR(50) NOT NULL PRIMARY KEY, RespCode VARCHAR(20), AVC VARCHAR(10),
    MVC VARCHAR(10), AuditedVC VARCHAR(10), ViolationAmount VARCHAR(20), ProcessedAmount VARCHAR(20),
    ProcessedDate VARCHAR(30), ImgPrevResult VARCHAR(50)
);

-- Each procedure stores its parameters, replacing the row with the same key, so that its
-- caller sees a positive row count. Parameter names are the keys the callers bind by name.
DELIMITER //

DROP PROCEDURE IF EXISTS usp_Fastag_RespTransactionDetails_IU //
CREATE PROCEDURE usp_Fastag_RespTransactionDetails_IU (
    IN PlazaID VARCHAR(20), IN RequestNo VARCHAR(50), IN CCHTRANSACTIONID VARCHAR(100), IN TollZoneId VARCHAR(50),
    IN TransactionDateTime VARCHAR(30), IN RespCode VARCHAR(20), IN Result VARCHAR(50), IN FareType VARCHAR(20),
    IN TollFare VARCHAR(20), IN ApprovalNum VARCHAR(50), IN ErrCode VARCHAR(20), IN SettCurrency VARCHAR(10),
    IN TagID VARCHAR(50), IN TID VARCHAR(50), IN TClassID VARCHAR(10), IN VRN VARCHAR(30), IN VehicleType VARCHAR(20),
    IN ResponseTime VARCHAR(30), IN OperationType VARCHAR(5))
BEGIN
    REPLACE INTO fastagresptransactiondetails VALUES (PlazaID, RequestNo, CCHTRANSACTIONID, TollZoneId,
        TransactionDateTime, RespCode, Result, FareType, TollFare, ApprovalNum, ErrCode, SettCurrency, TagID, TID,
        TClassID, VRN, VehicleType, ResponseTime, OperationType);
END //

DROP PROCEDURE IF EXISTS usp_Fastag_Notification_IU //
CREATE PROCEDURE usp_Fastag_Notification_IU (
    IN PlazaID VARCHAR(20), IN RequestNo VARCHAR(50), IN CCHTRANSACTIONID VARCHAR(100), IN TollZoneId VARCHAR(50),
    IN TransactionDateTime VARCHAR(30), IN RespCode VARCHAR(20), IN Result VARCHAR(50), IN TagID VARCHAR(50),
    IN TID VARCHAR(50), IN TClassID VARCHAR(10), IN VRN VARCHAR(30), IN TollFare VARCHAR(20),
    IN TollFareType VARCHAR(20), IN VehicleType VARCHAR(20), IN OperationType VARCHAR(5))
BEGIN
    REPLACE INTO fastagnotificationdetails VALUES (PlazaID, RequestNo, CCHTRANSACTIONID, TollZoneId,
        TransactionDateTime, RespCode, Result, TagID, TID, TClassID, VRN, TollFare, TollFareType, VehicleType,
        OperationType);
END //

DROP PROCEDURE IF EXISTS usp_Fastag_CashResp_IU //
CREATE PROCEDURE usp_Fastag_CashResp_IU (
    IN RequestNo VARCHAR(50), IN CCHTRANSACTIONID VARCHAR(100), IN TollZoneId VARCHAR(50),
    IN TransactionDateTime VARCHAR(30), IN VehicleNumber VARCHAR(30), IN TagID VARCHAR(50), IN TID VARCHAR(50),
    IN TClassID VARCHAR(10), IN RespCode VARCHAR(20), IN Result VARCHAR(50), IN FareType VARCHAR(20),
    IN TollFare VARCHAR(20))
BEGIN
    REPLACE INTO fastagcashrespdetails VALUES (RequestNo, CCHTRANSACTIONID, TollZoneId, TransactionDateTime,
        VehicleNumber, TagID, TID, TClassID, RespCode, Result, FareType, TollFare);
END //

DROP PROCEDURE IF EXISTS usp_FasTag_RespHeartBeat_IU //
CREATE PROCEDURE usp_FasTag_RespHeartBeat_IU (
    IN PlazaID VARCHAR(20), IN TollRequestNo VARCHAR(50), IN ResponseTime VARCHAR(30), IN RespCode VARCHAR(20),
    IN Result VARCHAR(50), IN OperationType VARCHAR(5))
BEGIN
    REPLACE INTO fastagrespheartbeat VALUES (PlazaID, TollRequestNo, ResponseTime, RespCode, Result, OperationType);
END //

DROP PROCEDURE IF EXISTS usp_Fastag_BlacklistDetails_IU //
CREATE PROCEDURE usp_Fastag_BlacklistDetails_IU (
    IN PlazaID VARCHAR(20), IN FasTagRHID BIGINT, IN TollRequestNo VARCHAR(50), IN FasTagHederTime VARCHAR(30),
    IN TxnID VARCHAR(100), IN FasTagTxnTime VARCHAR(30), IN MsgNum VARCHAR(20), IN RespCode VARCHAR(20),
    IN Result VARCHAR(50), IN SuccessReqCnt VARCHAR(20), IN TotalReqCnt VARCHAR(20), IN TotalMsgCnt VARCHAR(20),
    IN TotalTagsInMsg VARCHAR(20), IN TotalTagsInResponse VARCHAR(20), IN excCode VARCHAR(10),
    IN excResult VARCHAR(50), IN excDesc VARCHAR(255), IN excPriority VARCHAR(10), IN lastupdatedTime VARCHAR(30))
BEGIN
    REPLACE INTO fastagblacklistrespheader VALUES (PlazaID, FasTagRHID, TollRequestNo, FasTagHederTime, TxnID,
        FasTagTxnTime, MsgNum, RespCode, Result, SuccessReqCnt, TotalReqCnt, TotalMsgCnt, TotalTagsInMsg,
        TotalTagsInResponse, excCode, excResult, excDesc, excPriority, lastupdatedTime);
END //

DROP PROCEDURE IF EXISTS usp_Fastag_ValidationResponse_IU //
CREATE PROCEDURE usp_Fastag_ValidationResponse_IU (
    IN _PlazaID VARCHAR(20), IN _RequestNo VARCHAR(50), IN _RespCode VARCHAR(20), IN _AVC VARCHAR(10),
    IN _MVC VARCHAR(10), IN _AuditedVC VARCHAR(10), IN _ViolationAmount VARCHAR(20), IN _ProcessedAmount VARCHAR(20),
    IN _ProcessedDate VARCHAR(30), IN _ImgPrevResult VARCHAR(50))
BEGIN
    REPLACE INTO fastagvalidationresponse VALUES (_PlazaID, _RequestNo, _RespCode, _AVC, _MVC, _AuditedVC,
        _ViolationAmount, _ProcessedAmount, _ProcessedDate, _ImgPrevResult);
END //

DELIMITER ;
