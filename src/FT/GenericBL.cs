/*
 * Reads user records through WebAdmin stored procedures and provides text helpers for gzip, AES,
 * Base64 and a character shift. SetUserInfo builds a UserInfo with the configured active status.
 * The profile connection string it yields is what ClsNetNetUtility in Session.cs takes to validate
 * sessions.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace FT.GenericBL
{
    public class UserInfo
    {
        public string OCProfileDBConString { get; set; } = "";
        public int TemplateId { get; set; }

        public UserInfo(string sUCC, string sReserved, string sStatus)
        {
            DataSet ds = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true).ExecuteDataSet("stp_GetUserInfo", sUCC, sStatus);
            // When no row matches, OCProfileDBConString stays "" and TemplateId stays 0, and
            // SessionValidate treats that empty string as failure.
            if (ds.Tables[0].Rows.Count > 0)
            {
                OCProfileDBConString = ds.Tables[0].Rows[0]["sOCProfileDBConString"].ToString();
                // Convert.ToInt32 throws InvalidCastException if the column is DBNull.
                TemplateId = Convert.ToInt32(ds.Tables[0].Rows[0]["nTemplateId"]);
            }
        }
    }

    public static class GenericMethods
    {
        public static DataSet GetUserBasicDetails(string sUCC)
        {
            return DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true).ExecuteDataSet("stp_GetUserBasicDetails", sUCC);
        }

        public static string UnCompress(byte[] bData)
        {
            // bData must be a gzip stream of UTF-8 text, or reading throws. Disposing the reader
            // also closes the gzip and memory streams.
            using (StreamReader oReader = new StreamReader(new GZipStream(new MemoryStream(bData), CompressionMode.Decompress), Encoding.UTF8))
            {
                return oReader.ReadToEnd();
            }
        }

        // AES-256-CBC: the key is the SHA-256 of the given key, the IV sixteen zero bytes, the cipher text Base64.
        public static string AESEncodeDecode(string sText, char cMode, string sKey)
        {
            using (Aes oAes = Aes.Create())
            {
                // Hashing turns a key of any length into exactly 32 bytes, which selects AES-256.
                oAes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(sKey));
                oAes.IV = new byte[16];
                // Any mode other than 'E' decrypts.
                if (cMode == 'E')
                {
                    byte[] bPlain = Encoding.UTF8.GetBytes(sText);
                    // With the default PKCS7 padding, 5 bytes of text become one 16-byte block and
                    // 24 Base64 characters, while 16 bytes become 32 and 44 characters.
                    return Convert.ToBase64String(oAes.CreateEncryptor().TransformFinalBlock(bPlain, 0, bPlain.Length));
                }
                byte[] bCipher = Convert.FromBase64String(sText);
                return Encoding.UTF8.GetString(oAes.CreateDecryptor().TransformFinalBlock(bCipher, 0, bCipher.Length));
            }
        }

        public static string EncryptQueryString(string sText)
        {
            // Both methods read the same QueryStringKey setting, so the output of one decrypts
            // with the other.
            return AESEncodeDecode(sText, 'E', ConfigurationManager.AppSettings["QueryStringKey"]);
        }

        public static string DecryptQueryString(string sText)
        {
            return AESEncodeDecode(sText, 'D', ConfigurationManager.AppSettings["QueryStringKey"]);
        }

        public static string DecodeToNextChar(string sText)
        {
            return new string(sText.Select(c => (char)(c + 1)).ToArray());
        }
    }
}

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        public static string EncodeToBase64(string sText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(sText));
        }

        public static string DecodeToBase64(string sText)
        {
            // Reverses EncodeToBase64. Input that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(sText));
        }
    }
}

namespace FT.iNetNet
{
    public static class CommonMethods
    {
        public static FT.GenericBL.UserInfo SetUserInfo(string sUCC)
        {
            // Passes an empty string as the second argument and the configured active status as
            // the status filter.
            return new FT.GenericBL.UserInfo(sUCC, string.Empty, GenericConfigManager.SINGLEINTERFACE_ACTIVE_STATUS);
        }
    }
}
