-- WebAdmin: the back-office users, their sessions and the single-sign-on links read by ValidateBackOffice.aspx.
CREATE OR REPLACE TABLE tblUser (
    sUCC VARCHAR(50) PRIMARY KEY,
    sStatus VARCHAR(10) NOT NULL,
    nTemplateId INT NOT NULL,
    sOCProfileDBConString VARCHAR(500) NOT NULL,
    sGroupID VARCHAR(50),
    sPAN VARCHAR(20),
    sFullName VARCHAR(200),
    sMobileNo BLOB,
    sEmail BLOB
);

CREATE OR REPLACE TABLE tblSession (
    sSessionId VARCHAR(100) PRIMARY KEY,
    sUCC VARCHAR(50) NOT NULL,
    sProduct VARCHAR(50) NOT NULL
);

CREATE OR REPLACE TABLE tblSSOConfiguration (
    nLinkId INT PRIMARY KEY,
    UID VARCHAR(50) NOT NULL,
    SessionId VARCHAR(50) NOT NULL,
    Encode INT NOT NULL,
    EncryptionKey VARCHAR(500)
);

CREATE OR REPLACE PROCEDURE stp_GetUserInfo(p_sUCC VARCHAR(50), p_sStatus VARCHAR(10))
    SELECT sOCProfileDBConString, nTemplateId FROM tblUser WHERE sUCC = p_sUCC AND sStatus = p_sStatus;

CREATE OR REPLACE PROCEDURE stp_GetUserBasicDetails(p_sUCC VARCHAR(50))
    SELECT sMobileNo, sEmail, sPAN, sFullName FROM tblUser WHERE sUCC = p_sUCC;

CREATE OR REPLACE PROCEDURE stp_CheckSession(p_sSessionId VARCHAR(100), p_nTemplateId INT, p_sProduct VARCHAR(50))
    SELECT s.sUCC FROM tblSession s JOIN tblUser u ON u.sUCC = s.sUCC
    WHERE s.sSessionId = p_sSessionId AND u.nTemplateId = p_nTemplateId AND s.sProduct = p_sProduct;

CREATE OR REPLACE PROCEDURE stp_SessionValidate(p_sUCC VARCHAR(50), p_sSessionId VARCHAR(100), p_sGroupID VARCHAR(50))
    SELECT s.sUCC FROM tblSession s JOIN tblUser u ON u.sUCC = s.sUCC
    WHERE s.sUCC = p_sUCC AND s.sSessionId = p_sSessionId AND (p_sGroupID = '' OR u.sGroupID = p_sGroupID);

CREATE OR REPLACE PROCEDURE stp_GetSSOConfiguration(p_nLinkId INT)
    SELECT UID, SessionId, Encode, EncryptionKey FROM tblSSOConfiguration WHERE nLinkId = p_nLinkId;
