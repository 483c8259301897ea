/*
 * Checks whether a back-office user's session is valid and writes an XML-style result straight to
 * the response. With a CheckSession key in the query string, the user id and session id are read
 * directly, the user's profile is loaded, and the session is checked through the data fetcher;
 * Mode 1 also returns the user's contact details. Otherwise an SSO link configuration is read from
 * the admin database, naming the query-string keys that carry the ids and the encoding they use.
 * The ids are decoded with that scheme, validated by the authentication utility, and the reply is
 * encoded with the same scheme.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using FT;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

public partial class ValidateBackOffice : FT.BasePageUI
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Any exception escaping the branches below is only logged, so the caller then gets an
        // empty body.
        try
        {
            // The SSO configuration defaults to link 1 when the request gives no Link value.
            string strLink = "1";
            string sUCC = null, sSesId = null, sEncode = null;
            // These start as empty strings rather than null so the later Trim calls do not throw
            // when a key is absent.
            string sUserId = "",sSessionId = "";
            string sGroupID = "";
            if (Request.QueryString.Count > 0)
            {
                FT.LogWriter.WriteLog("ValidateBackOffice.aspx", "Page_Load", string.Join(",", Request.QueryString.AllKeys));
                if (Request.QueryString["CheckSession"] != null)
                {
                    if (Request.QueryString["UserId"] != null)
                    {
                        // Uppercasing is applied before the profile lookup and is echoed back in
                        // the UCC element of the Mode 1 reply.
                        sUCC = Request.QueryString["UserId"].ToUpper();
                    }
                    if (Request.QueryString["SessionId"] != null)
                    {
                        sSesId = Request.QueryString["SessionId"];
                    }
                    FT.GenericBL.UserInfo oUserInfo = new FT.GenericBL.UserInfo(sUCC, string.Empty, GenericConfigManager.SINGLEINTERFACE_ACTIVE_STATUS);
                    // An empty profile connection string is treated as an unknown user and
                    // answered with code 10104 without checking the session.
                    if (!string.IsNullOrEmpty(oUserInfo.OCProfileDBConString))
                    {
                        NetNetSL.WebGenericResponse oResponse = WEBBL.DataFetcher.CheckSession(sSesId, oUserInfo.TemplateId, false, FT.Constant.Constants.RequestProduct.BackOffice);
                        if (oResponse.ResponseStatus)
                        {
                            if (Request.QueryString["Mode"] == "1")
                            {
                                string sMobNo = "";
                                string sEmail = "";
                                string sPAN = "";
                                string sFullName = "";
                                // Only the first row of the first table is used.
                                DataSet dsUserDTls = GenericMethods.GetUserBasicDetails(sUCC);
                                if (dsUserDTls != null && dsUserDTls.Tables[0].Rows.Count > 0)
                                {
                                    // DBNull converts to an empty string with ToString, so null
                                    // columns are skipped and leave the empty default.
                                    if (!string.IsNullOrEmpty(dsUserDTls.Tables[0].Rows[0]["sMobileNo"].ToString()))
                                    {
                                        // Mobile number and email are stored as byte arrays and
                                        // must be uncompressed, while PAN and full name are read
                                        // as plain text.
                                        sMobNo = GenericMethods.UnCompress((byte[])dsUserDTls.Tables[0].Rows[0]["sMobileNo"]);
                                    }
                                    if (!string.IsNullOrEmpty(dsUserDTls.Tables[0].Rows[0]["sEmail"].ToString()))
                                    {
                                        sEmail = GenericMethods.UnCompress((byte[])dsUserDTls.Tables[0].Rows[0]["sEmail"]);
                                    }
                                    if (!string.IsNullOrEmpty(dsUserDTls.Tables[0].Rows[0]["sPAN"].ToString()))
                                    {
                                        sPAN = dsUserDTls.Tables[0].Rows[0]["sPAN"].ToString();
                                    }
                                    if (!string.IsNullOrEmpty(dsUserDTls.Tables[0].Rows[0]["sFullName"].ToString()))
                                    {
                                        sFullName = dsUserDTls.Tables[0].Rows[0]["sFullName"].ToString();
                                    }
                                }
                                // Mode 1 extends the 10000 success reply with the profile fields,
                                // which are empty strings when no row was found.
                                string sOut = "<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message><PAN>" + sPAN + "</PAN><EMAILID>" + sEmail + "</EMAILID><MOBILENO>" + sMobNo + "</MOBILENO><FULLNAME>" + sFullName + "</FULLNAME><UCC>" + sUCC + "</UCC></Response>";
                                Response.Write(sOut);
                            }
                            else
                            {
                                Response.Write("<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message></Response>");
                            }
                        }
                        else
                        {
                            Response.Write("<Response><Code>10104</Code><Message>AUTHENTICATION FAILED</Message></Response>");
                        }
                    }
                    else
                    {
                        Response.Write("<Response><Code>10104</Code><Message>AUTHENTICATION FAILED</Message></Response>");
                    }
                }
                else
                {
                    if (Request.QueryString["Link"] != null)
                    {
                        strLink = Request.QueryString["Link"];
                    }
                    string sEncKeyAES = "";
                    try
                    {
                        // Failures in this block, including a non-numeric Link that
                        // Convert.ToInt32 rejects, are logged by the inner catch and processing
                        // continues with sEncode still null, which selects the plain branches
                        // below.
                        Database db = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                        DataSet Ds = db.ExecuteDataSet("stp_GetSSOConfiguration", Convert.ToInt32(strLink));
                        if (Ds != null && Ds.Tables[0].Rows.Count > 0)
                        {
                            // UID and SessionId are not the ids themselves but the names of the
                            // query-string keys that carry them. For example, a row with UID
                            // "uid", SessionId "sid" and Encode "2" means the request sends
                            // ?Link=1&uid=<base64>&sid=<base64>.
                            sUCC = Ds.Tables[0].Rows[0]["UID"].ToString();
                            sSesId = Ds.Tables[0].Rows[0]["SessionId"].ToString();
                            sEncode = Ds.Tables[0].Rows[0]["Encode"].ToString();

                            // The per-link AES key is read only for encoding 6 and only when the
                            // configuration result has that column.
                            if (Ds.Tables[0].Columns.Contains("EncryptionKey") && sEncode == "6")
                            {
                                sEncKeyAES = Convert.ToString(Ds.Tables[0].Rows[0]["EncryptionKey"]);
                                if (string.IsNullOrWhiteSpace(sEncKeyAES))
                                {
                                    FT.LogWriter.WriteLog("ValidateBackOffice.aspx", "Page_Load ", "AES encryption key is not configured for SSO Link " + strLink + " ");
                                    // Passing false does not end the response, so the return is
                                    // what stops the rest of the page from running.
                                    Response.Redirect("ApplicationError.aspx", false);
                                    return;
                                }
                                // The stored key is itself AES-encrypted and is decrypted with the
                                // application-wide SSO key before use.
                                sEncKeyAES = FT.GenericBL.GenericMethods.AESEncodeDecode(sEncKeyAES, 'D', GenericConfigManager.SSO_ENCRYPTION_KEY);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteLog("ValidateBackOffice", "Page_Load", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                    }
                    // Encode selects the decoding of both incoming ids: 2 is Base64, 3 is
                    // query-string decryption, 5 decodes only the user id and takes the session id
                    // as sent, 6 is AES with the per-link key, and any other value uses both ids
                    // as sent.
                    if (sEncode == "2")
                    {
                        if (Request.QueryString[sUCC] != null)
                        {
                            sUserId = FT.TradingBL.CommonMethods.DecodeToBase64(Request.QueryString[sUCC]);
                        }
                        if (Request.QueryString[sSesId] != null)
                        {
                            sSessionId = FT.TradingBL.CommonMethods.DecodeToBase64(Request.QueryString[sSesId]);
                        }
                    }
                    else if (sEncode == "3")
                    {
                        if (Request.QueryString[sUCC] != null)
                        {
                            sUserId = FT.GenericBL.GenericMethods.DecryptQueryString(Request.QueryString[sUCC]);
                        }
                        if (Request.QueryString[sSesId] != null)
                        {
                            sSessionId = FT.GenericBL.GenericMethods.DecryptQueryString(Request.QueryString[sSesId]);
                        }
                    }
                    else if (sEncode == "5")
                    {
                        if (Request.QueryString[sUCC] != null)
                        {
                            sUserId = FT.GenericBL.GenericMethods.DecodeToNextChar(Request.QueryString[sUCC]);
                        }
                        if (Request.QueryString[sSesId] != null)
                        {
                            sSessionId = Request.QueryString[sSesId];
                        }
                    }
                    else if (sEncode == "6")
                    {
                        if (Request.QueryString[sUCC] != null)
                        {
                            sUserId = FT.GenericBL.GenericMethods.AESEncodeDecode(Request.QueryString[sUCC], 'D', sEncKeyAES);
                        }
                        if (Request.QueryString[sSesId] != null)
                        {
                            sSessionId = FT.GenericBL.GenericMethods.AESEncodeDecode(Request.QueryString[sSesId], 'D', sEncKeyAES);
                        }
                    }
                    else
                    {
                        if (Request.QueryString[sUCC] != null)
                        {
                            sUserId = Request.QueryString[sUCC];
                        }
                        if (Request.QueryString[sSesId] != null)
                        {
                            sSessionId = Request.QueryString[sSesId];
                        }
                    }
                    // GroupID is optional and is passed on as an empty string when missing.
                    if (Request.QueryString["GroupID"] != null)
                    {
                        sGroupID = Request.QueryString["GroupID"];
                    }
                    // The validation utility connects to the profile database resolved from the
                    // decoded user id, so decoding must succeed before this point.
                    iNetNetAUTH.ClsNetNetUtility ocls = new iNetNetAUTH.ClsNetNetUtility(FT.iNetNet.CommonMethods.SetUserInfo(sUserId).OCProfileDBConString);
                    string sResponse = ocls.SessionValidate(sUserId.Trim(), sSessionId.Trim(), sGroupID.Trim(), Request.QueryString["Mode"]);

                    FT.LogWriter.WriteLog("ValidateBackOffice.aspx", "Page_Load", "Response" + sResponse);
                    // The reply is encoded with the same scheme as the request, except that
                    // encoding 5 and unknown values get the plain reply.
                    if (sEncode == "2")
                    {
                        Response.Write(FT.TradingBL.CommonMethods.EncodeToBase64(sResponse));
                    }
                    else if (sEncode == "3")
                    {
                        Response.Write(FT.GenericBL.GenericMethods.EncryptQueryString(sResponse));
                    }
                    else if (sEncode == "6")
                    {
                        Response.Write(FT.GenericBL.GenericMethods.AESEncodeDecode(sResponse, 'E', sEncKeyAES));
                    }
                    else
                    {
                        Response.Write(sResponse);
                    }
                }
            }
            else
            {
                // This branch runs when the request has no query string at all, before any SSO
                // configuration has been read.
                if (sEncode == "2")
                {
                    Response.Write(FT.TradingBL.CommonMethods.EncodeToBase64("<Response><Code>10103</Code><Message>INVALID NO OF PARAMETERS</Message></Response>"));
                }
                else if (sEncode == "3")
                {
                    Response.Write(FT.GenericBL.GenericMethods.EncryptQueryString("<Response><Code>10103</Code><Message>INVALID NO OF PARAMETERS</Message></Response>"));
                }
                else
                {
                    Response.Write("<Response><Code>10103</Code><Message>INVALID NO OF PARAMETERS</Message></Response>");
                }
            }
        }
        catch (Exception ex)
        {
            // Logged with the full exception text, and no error reply is written to the caller.
            FT.LogWriter.WriteLog("ValidateBackOffice.aspx", "Page_Load", ex.ToString());
        }
    }
}
