/*
 * Reads HTTP headers and decodes response bodies. The charset is taken from the Content-Type
 * header and turned into an encoding, falling back to UTF-8 when none is usable. Header getters
 * return null or 0 when the collection or the header is missing.
 */
using System.Net;


namespace SolveTo.Http
{
    public class EntityUtils
    {
        internal const string TRANSFER_ENCODING = "Transfer-Encoding";
        internal const string CONTENT_LEN = "Content-Length";
        internal const string CONTENT_TYPE = "Content-Type";

        public static string ToString(HttpEntity entity)
        {
            if (entity != null && entity.Content != null)
            {
                // A null entity or null content gives an empty string, never null.
                return EntityUtils.GetEncoding(entity.ContentType).GetString(entity.Content);
            }
            return string.Empty;
        }

        public static string GetContentType(WebHeaderCollection headers)
        {
            if (headers != null && headers[EntityUtils.CONTENT_TYPE] != null)
                return headers[EntityUtils.CONTENT_TYPE];
            return null;
        }

        public static int GetContentLength(WebHeaderCollection headers)
        {
            if (headers != null && headers[EntityUtils.CONTENT_LEN] != null)
            {
                // A non-numeric Content-Length makes int.Parse throw, while an absent header gives
                // 0, the same as an explicit zero.
                return int.Parse(headers[EntityUtils.CONTENT_LEN].ToString());
            }
            return 0;
        }
        public static string GetTransferEncoding(WebHeaderCollection headers)
        {
            if (headers != null && headers[EntityUtils.TRANSFER_ENCODING] != null)
                return headers[EntityUtils.TRANSFER_ENCODING];
            return null;
        }

        public static int ConvertHexToInt(string hexValue)
        {
            if (hexValue == null)
            {
                return 0;
            }
            try
            {
                // HexNumber takes bare hex digits, so "1A" gives 26. A "0x" prefix, other
                // characters, or more than eight digits end in the catch and give 0.
                return int.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return 0;
            }
        }

        public static System.Text.Encoding GetEncoding(string contentType)
        {
            System.Text.Encoding oRet = null;
            string strCharset = EntityUtils.GetCharacterSet(contentType);

            if (strCharset != null && strCharset != string.Empty)
            {
                try
                {
                    // Encoding.GetEncoding throws on a name the runtime does not know, and the
                    // catch maps that case to UTF-8.
                    oRet = System.Text.Encoding.GetEncoding(strCharset);
                }
                catch
                {
                    oRet = System.Text.Encoding.UTF8;
                }
            }
            else
            {
                oRet = System.Text.Encoding.UTF8;
            }
            return oRet;
        }

        private static string GetCharacterSet(string s)
        {
            if (s == null)
                return "";

            // Upper-casing makes the search case-insensitive, and LastIndexOf uses the last
            // "charset" when there are several.
            s = s.ToUpper();
            int length = s.LastIndexOf("CHARSET");
            if (length == -1)
                return "";


            length = s.IndexOf("=", length);
            if (length == -1)
                return "";


            length++;

            // For example, "text/html; charset=iso-8859-1; x" becomes "ISO-8859-1; X" here, and
            // the cuts below stop at the first ';', quote or '/' to give "ISO-8859-1". A value
            // that starts with a quote is cut to empty, so UTF-8 is used.
            s = s.Substring(length).Trim();
            int cutLoc = s.Length;

           
            // charset ends with ";"
            int tempLoc;
            tempLoc = s.IndexOf(";");
            if (tempLoc != -1)
                cutLoc = tempLoc;

            // charset ends with """
            tempLoc = s.IndexOf("\"");
            if (tempLoc != -1 && tempLoc < cutLoc)
                cutLoc = tempLoc;

            // charset ends with "'"
            tempLoc = s.IndexOf("'");
            if (tempLoc != -1 && tempLoc < cutLoc)
                cutLoc = tempLoc;

            // charset ends with "/"
            tempLoc = s.IndexOf("/");
            if (tempLoc != -1 && tempLoc < cutLoc)
                cutLoc = tempLoc;

            return s.Substring(0, cutLoc).Trim();
        }
    }
}
