/*
 * Builds, signs and checks HTTP traffic between the desktop client and the LOCKet server API. Each
 * request type maps to a path under "/api/1" through BuildPath and to an HTTP method recorded in
 * m_requestMethods. SignRequest puts an HMAC-SHA1 "Authorization" header on outgoing
 * HttpWebRequests, and VerifyResponse recomputes the server's signature from the status code,
 * response id and path. The session id taken from a response cookie is sent back as the "zsid"
 * cookie until sign-out or kick-out resets it. A method must be registered with SetRequestMethod
 * before a request of that type is signed or verified, because both look it up by key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web.Script.Serialization;
using RestSharp;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace LOCKet
{
    public class LocketHttpClient : LocketMsgEmitter
    {
        /// <summary>
        /// Base address placed directly in front of the path in BuildUrl with no separator, so a
        /// trailing slash here would produce "//api/1/...".
        /// </summary>
        private string m_strServerAddress;
        /// <summary>
        /// Session id from the response cookie; while it is non-empty HandleResponseCookie will not
        /// replace it.
        /// </summary>
        private string m_sessionId;
        private bool m_bInSession;
        /// <summary>
        /// HTTP method per request type, read when building both request and response signatures; a
        /// type with no entry makes those lookups throw KeyNotFoundException.
        /// </summary>
        private Dictionary<Request_Type, string> m_requestMethods;
        /// <summary>
        /// Passcode sent as "x-zz-passcode" for the request types listed in PrepareCommonHeader;
        /// those requests throw while it is empty.
        /// </summary>
        private string m_tempCode;

        public LocketHttpClient(string serveraddr)
            : base()
        {   
            m_sessionId = string.Empty;
            m_tempCode = string.Empty;
            m_strServerAddress = serveraddr;
            m_bInSession = false;
            m_requestMethods = new Dictionary<Request_Type, string>();
        }

        public void SetTempPasscode(string passcode)
        {
            // Null or empty input is ignored, so this method cannot clear a passcode already set.
            if (string.IsNullOrEmpty(passcode)) return;
            m_tempCode = passcode;
        }

        public string GetSidCookie()
        {
            return m_sessionId;
        }

        /// <summary>
        /// A non-empty value set here blocks HandleResponseCookie from taking a new id from
        /// responses until ResetSession runs.
        /// </summary>
        public void SetSidCookie(string cookie)
        {
            m_sessionId = cookie;
        }

        /// <summary>
        /// Clearing the session lets the next response's cookie be captured as a fresh session id.
        /// </summary>
        public override void OnSignedOut()
        {
            ResetSession();
        }

        public override void OnKickOut()
        {
            ResetSession();
        }

        public HttpWebRequest OnBeforeSendRequest(HttpWebRequest request)
        {
            AddHeaderForRequest(Request_Type.REQ_SIGN_IN, request);
            return null;
        }
        
        /// <summary>
        /// Posts the login, password hash, device hash and code hash as form parameters to the
        /// sign-in path; the response body is only written to the console, and the callback
        /// receives false and null whatever the outcome.
        /// </summary>
        public void AsynSignin(string phoneNumber, string pwdHash, string deviceHash, string codeHash,
            Action<bool, Dictionary<string, object>> callback)
        {
            // Registered before any signing or verification of REQ_SIGN_IN, since both read the
            // method from m_requestMethods; a second call keeps the first value.
            SetRequestMethod(Request_Type.REQ_SIGN_IN, "POST");
            var client = new RestClient(BuildUrl(Request_Type.REQ_SIGN_IN));
            // User agent has the form "<os version>,<machine name>,<machine name>".
            client.UserAgent = string.Format("{0},{1},{2}", LocketMac.GetOsVersionString(),
                Environment.MachineName, Environment.MachineName);
            var request = new RestRequest(Method.POST);
            request.AddParameter(LocketConstant.LKT_SERVER_FIELD_LOGIN, phoneNumber);
            request.AddParameter(LocketConstant.LKT_SERVER_FIELD_PWD, pwdHash);
            request.AddParameter(LocketConstant.LKT_SERVER_FIELD_DEVICEID, deviceHash);
            request.AddParameter(LocketConstant.LKT_SERVER_FIELD_DEV_CODE, codeHash);
            // For REQ_SIGN_IN no passcode header is added, but the "zsid" cookie is still
            // attached, empty if no session exists yet.
            AddCommonHeader(Request_Type.REQ_SIGN_IN, request);
            client.ExecuteAsync(request, response => {
                Console.WriteLine(response.Content);
                if (null != callback)
                {
                    callback(false, null);
                }
            });
        }

        // Common header
        private void PrepareCommonHeader(Request_Type e, RestRequest o)
        {
            if (null == o) return;

            // These ten types need the temporary passcode; the remaining branches add no header.
            if (e == Request_Type.REQ_AUTHORIZE || e == Request_Type.REQ_DEAUTHORIZE 
                || e == Request_Type.REQ_AUTHO_HISTORY || e == Request_Type.REQ_FILEKEY_BY_ID
                || e == Request_Type.REQ_FILEKEY_BY_HASH || e == Request_Type.REQ_CREDENTIAL
                || e == Request_Type.REQ_RESET_PASSWORD || e == Request_Type.REQ_DELETE_FILE
                || e == Request_Type.REQ_APPLY_AUTHO || e == Request_Type.REQ_NOTIFY_SNAPREAD)
            {
                if (string.IsNullOrEmpty(m_tempCode))
                    throw new Exception("Passcode is not available for sending request");
                o.AddHeader("x-zz-passcode", m_tempCode);
            }
            else if (e == Request_Type.REQ_BK_KEYS)
            {
            }
            else if (e == Request_Type.REQ_BK_ENCRYPT_KEY)
            {
            }
            else if (e == Request_Type.REQ_USER_INFO)
            {
            }
            else if (e == Request_Type.REQ_CHK_USER_EXISTANCE)
            {
            }
            else if (e == Request_Type.REQ_PUBLICKEY)
            {
            }
            else if (e == Request_Type.REQ_NEW_PASSCODE)
            {
            }
            else if (e == Request_Type.REQ_EVENTS)
            {
            }
        }
        /// <summary>
        /// Request types not in this list, such as REQ_PUBLICKEY, REQ_VERSION or REQ_ACTIVATE_ZKEY,
        /// pass through with no Authorization header.
        /// </summary>
        private void AddHeaderForRequest(Request_Type e, HttpWebRequest o)
        {
            if (null == o) return;

            if (e == Request_Type.REQ_SIGN_UP || e == Request_Type.REQ_SIGN_IN
                || e == Request_Type.REQ_AUTHORIZE || e == Request_Type.REQ_DEAUTHORIZE
                || e == Request_Type.REQ_BK_KEYS || e == Request_Type.REQ_BK_ENCRYPT_KEY
                || e == Request_Type.REQ_AUTHO_HISTORY
                || e == Request_Type.REQ_USER_INFO || e == Request_Type.REQ_CHK_USER_EXISTANCE
                || e == Request_Type.REQ_FILEKEY_BY_ID
                || e == Request_Type.REQ_FILEKEY_BY_HASH
                || e == Request_Type.REQ_CREDENTIAL
                || e == Request_Type.REQ_NEW_PASSCODE
                || e == Request_Type.REQ_RESET_PASSWORD
                || e == Request_Type.REQ_VERIFY_PASSCODE
                || e == Request_Type.REQ_MODIFY_PASSCODE
                || e == Request_Type.REQ_DELETE_PASSCODE
                || e == Request_Type.REQ_RESET_PASSCODE
                || e == Request_Type.REQ_KEY_STATUS
                || e == Request_Type.REQ_DELETE_FILE
                || e == Request_Type.REQ_EVENTS
                || e == Request_Type.REQ_APPLY_AUTHO
                || e == Request_Type.REQ_CONFIRM_DEVICE
                || e == Request_Type.REQ_QUERY_PHONE_CODE
                || e == Request_Type.REQ_VERIFY_PHONE_CODE
                || e == Request_Type.REQ_QUERY_SIGNUP_CODE
                || e == Request_Type.REQ_EVENTS_LATEST
                || e == Request_Type.REQ_SET_READ
                || e == Request_Type.REQ_NOTIFY_SNAPREAD
                || e == Request_Type.REQ_GET_UNS)
            {
                SignRequest(e, o);
            }
        }
        /// <summary>
        /// Short form signs "METHOD\nDATE\nPATH" with the account phone number as key; long form
        /// also signs the "x-zz-" headers and uses the SHA-1 string of the MAC address as key, e.g.
        /// "POST\n&lt;date&gt;\nx-zz-passcode:1234\n/api/1/authorize".
        /// </summary>
        private void SignRequest(Request_Type e, HttpWebRequest o)
        {
            bool bShortHeader = false;
            // Sign-up, sign-in and phone or sign-up code requests use the short form, since they
            // are sent before a passcode header applies.
            if (e == Request_Type.REQ_SIGN_UP || e == Request_Type.REQ_SIGN_IN
                || e == Request_Type.REQ_QUERY_PHONE_CODE
                || e == Request_Type.REQ_VERIFY_PHONE_CODE
                || e == Request_Type.REQ_QUERY_SIGNUP_CODE)
            {
                bShortHeader = true;
            }

            string strMethod = m_requestMethods[e];

            // Set RequestHeader Date field
            System.Reflection.MethodInfo miAddWithoutValidate
                = o.Headers.GetType().GetMethod("AddWithoutValidate",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            // Date is a restricted header on HttpWebRequest and setting it through the indexer
            // throws, so the non-public AddWithoutValidate is invoked by reflection; "R" gives the
            // RFC 1123 GMT format.
            miAddWithoutValidate.Invoke(o.Headers, new String[] {
                "Date",
                DateTime.UtcNow.ToString("R") });
            // Read back from the collection so the signed text matches exactly the Date value that
            // goes out.
            var strDateUTC = o.Headers.Get("Date");

            SortedDictionary<string, string> sortedHeader = new SortedDictionary<string, string>();
            string strDataExtra = string.Empty;

            if (!bShortHeader)
            {
                WebHeaderCollection requestHeader = o.Headers;
                for (int i = 0; i < requestHeader.Count; ++i)
                {

                    string strKey = requestHeader.GetKey(i);
                    // Prefix match is case-sensitive, so only names already written in lower case
                    // with this prefix are signed.
                    if (strKey.StartsWith("x-zz-"))
                    {
                        // SortedDictionary orders the headers by lower-cased name, so both sides
                        // build the same text whatever order the headers were added in.
                        sortedHeader.Add(strKey.ToLower(), requestHeader.Get(i));
                    }
                }

                foreach (var key in sortedHeader)
                {
                    // Each header becomes a "name:value\n" line, trimmed and lower-cased, ahead of
                    // the path.
                    strDataExtra += key.Key.Trim().ToLower();
                    strDataExtra += ":";
                    strDataExtra += key.Value.Trim().ToLower();
                    strDataExtra += "\n";
                }
            }


            // Only the path is signed; the server address from m_strServerAddress is left out.
            string strUrl = BuildPath(e);
            string strSignString = string.Empty;
            if (!bShortHeader)
            {
                strSignString = strMethod + "\n" + strDateUTC + "\n"
                                + strDataExtra + strUrl;
            }
            else
            {
                strSignString = strMethod + "\n" + strDateUTC + "\n"
                                + strUrl;
            }

            HMACSHA1 myhmacsha1 = null;
            if (!bShortHeader)
                myhmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(LocketCryptor.GetStrSHA1(LocketMac.GetMacAddress())));
            else
                myhmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(LocketDataCenter.Instance.AccountInfo.PhoneNumber));

            byte[] arrbytHmacSHA1 = myhmacsha1.ComputeHash(Encoding.UTF8.GetBytes(strSignString));
            // The 20-byte HMAC is turned into text and lower-cased, then sent as "LOCKet
            // <signature>".
            string strSignature = LocketCryptor.ByteToString(arrbytHmacSHA1).ToLower();
            o.Headers["Authorization"] =
                "LOCKet " + strSignature;

        }

        // Handling cookie
        private void HandleResponseCookie(HttpWebResponse e)
        {
            // The first matching cookie wins; later responses cannot change the id until
            // ResetSession or SetSidCookie clears it.
            if (!string.IsNullOrEmpty(m_sessionId)) return;
            CookieCollection cookieCollection = e.Cookies;
            if (cookieCollection != null && m_sessionId == string.Empty)
            {
                foreach (Cookie cookie in cookieCollection)
                {
                    // Cookie name is matched ignoring case under the current culture.
                    if (cookie.Name.Equals(LocketConstant.LKT_SERVER_FIELD_COOKIE, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        m_sessionId = cookie.Value;
                        break;
                    }
                }
            }

        }

        private void AddSessionCookie(RestRequest e)
        {
            if (null == e) return;
            e.AddCookie("zsid", m_sessionId);
        }

        private void AddCommonHeader(Request_Type e, RestRequest o)
        {
            PrepareCommonHeader(e, o);
            AddSessionCookie(o);
        }

        private void SetRequestMethod(Request_Type req, string str)
        {
            if (m_requestMethods.ContainsKey(req))
                return;
            m_requestMethods.Add(req, str);
        }

        /// <summary>
        /// Adds the version as query parameter "a", using "&amp;" if the path already has a query:
        /// "/x?y=1" becomes "/x?y=1&amp;a=&lt;version&gt;", and "/x" becomes
        /// "/x?a=&lt;version&gt;".
        /// </summary>
        private string versionInfo(string filepath)
        {

            StringBuilder sb = new StringBuilder(filepath);
            if (filepath.Contains("?"))
            {
                sb.Append("&a=");
                sb.Append(LocketString.LoadLktString("IDR_LOCKET_VERSION"));
            }
            else
            {
                sb.Append("?a=");
                sb.Append(LocketString.LoadLktString("IDR_LOCKET_VERSION"));
            }
          
            return sb.ToString();
        }

        /// <summary>
        /// Any exception, such as a missing Authorization header making Replace run on null, leaves
        /// the result false, and every failure posts an unsafe-network message to the desktop.
        /// </summary>
        private bool VerifyResponse(Request_Type e, HttpWebResponse o)
        {

            bool bRet = false;
            try
            {
                string sRet = string.Empty;
                var sAuth = ComputeResponseSignature(e, o);
                sRet = o.Headers["Authorization"];
                // Strips the "LOCKet" scheme word so only the lower-cased signature is compared.
                sRet = sRet.Replace("LOCKet", "").Trim().ToLower();
                // An empty computed signature never counts as a match, even against an empty
                // header.
                bRet = !string.IsNullOrEmpty(sAuth) && (sRet == sAuth);
                
            }
            catch (Exception)
            {
            }

            if (!bRet)
                SendDesktopMsg(LocketMsgType.LKT_NETWORK, LocketString.LoadLktString("IDR_STR_PROMOT_NETWORK_UNSAFE"));

            return bRet;
        }

        /// <summary>
        /// Signs "METHOD\nSTATUS\nRESPONSEID\nPATH", e.g. "POST\n200\nabc\n/api/1/users/sign_in",
        /// keyed with the lower-cased SHA-1 string of the response id written twice ("abcabc"); any
        /// failure returns an empty string.
        /// </summary>
        private string ComputeResponseSignature(Request_Type e, HttpWebResponse o)
        {

            string sRet = string.Empty;
            try
            {

                var strMethod = m_requestMethods[e];
                // The numeric status code is used, e.g. 200 rather than "OK".
                var stateCode = ((int)(o.StatusCode)).ToString();

                // A missing X-Response-ID header throws here and the method returns an empty
                // string.
                var sid = o.Headers["X-Response-ID"].ToString();
                var strUrl = BuildPath(e);
                var strToSign = strMethod + "\n" + stateCode + "\n" + sid + "\n" + strUrl;

                var myhmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(LocketCryptor.GetStrSHA1(sid + sid).ToLower()));

                var arrbytHmacSHA1 = myhmacsha1.ComputeHash(Encoding.UTF8.GetBytes(strToSign));
                sRet = LocketCryptor.ByteToString(arrbytHmacSHA1).ToLower();

            }
            catch (Exception)
            {
            }
            return sRet;
        }

        /// <summary>
        /// Only the session is cleared; the temporary passcode and the registered methods stay.
        /// </summary>
        private void ResetSession()
        {
            m_sessionId = string.Empty;
            m_bInSession = false;
        }

        private void ClearPasscode(string passcode)
        {
            passcode = string.Empty;
        }

        private string BuildUrl(Request_Type req)
        {
            return m_strServerAddress + BuildPath(req);
        }

        private string BuildPath(Request_Type req)
        {
            // Paths sit under "/api/1", apart from REQ_VERSION and REQ_VDISK_AUTHORIZE, which
            // replace the builder; an unlisted type yields just "/api/1".
            StringBuilder sb = new StringBuilder("/api/1");

            switch (req)
            {
                case Request_Type.REQ_SIGN_UP:
                    sb.Append("/users/sign_up");
                    break;
                case Request_Type.REQ_SIGN_IN:
                    sb.Append("/users/sign_in");
                    break;
                case Request_Type.REQ_AUTHORIZE:
                    sb.Append("/authorize");
                    break;
                case Request_Type.REQ_BK_KEYS:
                    sb.Append("/users/pv1");
                    break;
                case Request_Type.REQ_BK_ENCRYPT_KEY:
                    sb.Append("/fkeys/backup");
                    break;
                case Request_Type.REQ_AUTHO_HISTORY:
                    sb.Append("/authorizations");
                    break;
                case Request_Type.REQ_CHK_USER_EXISTANCE:
                    sb.Append("/users/basic_info");
                    break;
                case Request_Type.REQ_DEAUTHORIZE:
                    sb.Append("/deauthorize");
                    break;
                case Request_Type.REQ_FILEKEY_BY_ID:
                    sb.Append("/fkeys");
                    break;
                case Request_Type.REQ_FILEKEY_BY_HASH:
                    sb.Append("/fkeys/by_hash");
                    break;
                case Request_Type.REQ_CREDENTIAL:
                    sb.Append("/credentials");
                    break;
                // Several types share a path: these two share "/zcode", REQ_FILEKEY_BY_ID and
                // REQ_DELETE_FILE share "/fkeys", and three types share "/authorizations".
                case Request_Type.REQ_NEW_PASSCODE:
                case Request_Type.REQ_MODIFY_PASSCODE:
                    sb.Append("/zcode");
                    break;
                case Request_Type.REQ_VERIFY_PASSCODE:
                    sb.Append("/zcode/check");
                    break;
                case Request_Type.REQ_DELETE_PASSCODE:
                    sb.Append("/zcode/disable");
                    break;
                case Request_Type.REQ_RESET_PASSCODE:
                    sb.Append("/users/password");
                    break;
                case Request_Type.REQ_PUBLICKEY:
                    sb.Append("/user_keys/pks");
                    break;
                case Request_Type.REQ_KEY_STATUS:
                    sb.Append("/zkeys/state");
                    break;
                case Request_Type.REQ_VERSION:
                    // A new builder drops the "/api/1" prefix, giving "/apps".
                    sb = new StringBuilder("/apps");
                    break;
                case Request_Type.REQ_ACTIVATE_ZKEY:
                    sb.Append("/zkeys/active");
                    break;
                case Request_Type.REQ_USER_INFO:
                    sb.Append("/users/info");
                    break;
                case Request_Type.REQ_DELETE_FILE:
                    sb.Append("/fkeys");
                    break;
                case Request_Type.REQ_EVENTS:
                    sb.Append("/encryption_events");
                    break;
                case Request_Type.REQ_EVENTS_LATEST:
                    sb.Append("/encryption_events/latest");
                    break;
                case Request_Type.REQ_CONFIRM_DEVICE:
                    sb.Append("/authentications");
                    break;
                case Request_Type.REQ_APPLY_AUTHO:
                    sb.Append("/authorizations");
                    break;
                case Request_Type.REQ_QUERY_PHONE_CODE:
                    sb.Append("/verify_codes");
                    break;
                case Request_Type.REQ_RESET_PASSWORD:
                    sb.Append("/users/password_pv");
                    break;
                case Request_Type.REQ_VERIFY_PHONE_CODE:
                    sb.Append("/verify_codes");
                    break;
                case Request_Type.REQ_QUERY_SIGNUP_CODE:
                    sb.Append("/verify_codes/sign_up");
                    break;
                case Request_Type.REQ_SET_READ:
                    sb.Append("/encryption_events/set_read");
                    break;
                case Request_Type.REQ_GET_UNS:
                    sb.Append("/uns");
                    break;
                case Request_Type.REQ_NOTIFY_SNAPREAD:
                    sb.Append("/authorizations");
                    break;
                case Request_Type.REQ_VDISK_AUTHORIZE:
                    // The builder is replaced by an absolute external authorization URL instead of
                    // a server path.
                    sb = new StringBuilder("https://auth.sina.com.cn/oauth2/authorize?client_id=YOUR_CLIENT_ID&redirect_uri=https://api.service.example/oauth_callback&display=popup");
                    break;
                default:
                    break;
            }
            // The whole result is lower-cased, and that lower-cased form is what both signatures
            // cover.
            return sb.ToString().ToLower();

        }
    }
}
