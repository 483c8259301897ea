/*
 * Checks sessions in two ways. CheckSession asks WebAdmin's stp_CheckSession and reports whether
 * it returned any row. ClsNetNetUtility holds a user's profile connection string, which UserInfo
 * supplies, and SessionValidate returns an XML response: failure, plain success, or for mode "1"
 * success with the user's details read back through GetUserBasicDetails.
 */
using System.Data;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace WEBBL
{
    public static class DataFetcher
    {
        public static NetNetSL.WebGenericResponse CheckSession(string sSessionId, int nTemplateId, bool bReserved, FT.Constant.Constants.RequestProduct eProduct)
        {
            DataSet ds = DatabaseFactory.CreateDatabase(FT.GenericConfigManager.WEBADMIN_CONN_STRING, true).ExecuteDataSet("stp_CheckSession", sSessionId, nTemplateId, eProduct.ToString());
            // eProduct.ToString() sends the member name, such as "BackOffice". Any row at all in
            // the first table counts as a valid session.
            return new NetNetSL.WebGenericResponse { ResponseStatus = ds.Tables[0].Rows.Count > 0 };
        }
    }
}

namespace iNetNetAUTH
{
    public class ClsNetNetUtility
    {
        private string sConString;

        public ClsNetNetUtility(string sOCProfileDBConString)
        {
            sConString = sOCProfileDBConString;
        }

        // The same answers as ValidateBackOffice.aspx's CheckSession: 10000, with the user's details for Mode 1, or 10104.
        public string SessionValidate(string sUCC, string sSessionId, string sGroupID, string sMode)
        {
            // The || short-circuits, so an empty or null connection string fails without touching
            // a database.
            if (string.IsNullOrEmpty(sConString) || DatabaseFactory.CreateDatabase(sConString, true).ExecuteDataSet("stp_SessionValidate", sUCC, sSessionId, sGroupID).Tables[0].Rows.Count == 0)
            {
                return "<Response><Code>10104</Code><Message>AUTHENTICATION FAILED</Message></Response>";
            }
            // Any mode other than "1", including null, gets the plain success answer.
            if (sMode != "1")
            {
                return "<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message></Response>";
            }
            // This takes the first details row without checking for one, so an empty result throws
            // IndexOutOfRangeException.
            DataRow dr = GenericMethods.GetUserBasicDetails(sUCC).Tables[0].Rows[0];
            // These columns hold gzip-compressed text. DBNull or any non-byte value yields "".
            string sEmail = dr["sEmail"] is byte[] bEmail ? GenericMethods.UnCompress(bEmail) : "";
            string sMobNo = dr["sMobileNo"] is byte[] bMobNo ? GenericMethods.UnCompress(bMobNo) : "";
            // DBNull in sPAN or sFullName concatenates as "". The UCC is upper-cased, so "ab12"
            // becomes "AB12".
            return "<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message><PAN>" + dr["sPAN"] + "</PAN><EMAILID>" + sEmail + "</EMAILID><MOBILENO>" + sMobNo + "</MOBILENO><FULLNAME>" + dr["sFullName"] + "</FULLNAME><UCC>" + sUCC.ToUpper() + "</UCC></Response>";
        }
    }
}
