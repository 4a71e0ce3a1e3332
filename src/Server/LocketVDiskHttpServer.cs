/*
 * Holds one user's binding to the VDisk cloud disk: an encrypted credential string, the disk user
 * name and a bind flag. A binding is loaded either from the LOCKet backend's stored cloud
 * connection or through interactive authorization, where the returned code is exchanged for
 * tokens. BasicAuthor then reads the user name, encrypts the tokens and backs them up to the
 * backend. Disk operations such as copy references, share links and private access codes first
 * call QueryCloudUserInfo. That method checks the access token, refreshes it when expired and may
 * prompt the user to bind. Sign-in, sign-out and disk bind or removal events from the event
 * manager reload or clear the state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace LOCKet.Server
{
    public class LocketVDiskHttpServer : LocketMsgEmitter
    {
        /// <summary>
        /// Holds the AES-encrypted token JSON followed by the hex form of its random seed. Tokens
        /// are read back only through the LocketCryptor decrypt helpers, and the value is empty
        /// when unbound.
        /// </summary>
        private string localCloudCookie;
        private string vDiskUserName;
        /// <summary>
        /// Gates the token getters: while false they return empty strings without touching
        /// localCloudCookie.
        /// </summary>
        private bool bindStatus;

        public LocketVDiskHttpServer()
            : base()
        {
            // Subscribing under this name is what makes the On* overrides below receive events.
            // The existing binding is then loaded from the backend during construction.
            LocketDataCenter.Instance.EventMgr.SubscribeEvent("LocketVDiskHttpServer", this);

            GetLocketWebDiskFromCenter();
        }

        public override void OnBindedCloudDisk()
        {
            // UnBindVDisk comes first because GetLocketWebDiskFromCenter does nothing while
            // bindStatus is true; clearing forces the newly bound disk to be read.
            this.UnBindVDisk();
            this.GetLocketWebDiskFromCenter();
        }

        public override void OnRemovedCloudDisk()
        {
            this.UnBindVDisk();
        }

        // The binding is cleared at sign-out and read again at sign-in.
        public override void OnSignedIn()
        {
            this.GetLocketWebDiskFromCenter();
        }

        public override void OnSignedOut()
        {
            // Same effect as UnBindVDisk: only in-memory state is cleared.
            this.localCloudCookie = string.Empty;
            this.vDiskUserName = string.Empty;
            this.bindStatus = false;
        }

        public static string GetAuthorizationPageUrl()
        {
            // The redirect URI added here is the same LKT_VDISK_APPURL sent again when the code is
            // exchanged in GetAccessTokenWithAuthoCode.
            string targetUrl = LocketConstant.VDISK_URL_AUTHORIZE;
            targetUrl = LocketString.AddQueryParameter(targetUrl, "client_id", LocketConstant.LKT_VDISK_APPKEY);
            targetUrl = LocketString.AddQueryParameter(targetUrl, "redirect_uri", LocketConstant.LKT_VDISK_APPURL);
            targetUrl = LocketString.AddQueryParameter(targetUrl, "display", "popup");

            return targetUrl;
        }

        private bool BasicAuthor(string token)
        {
            // token is the raw JSON from the token endpoint; the access token inside it is sent to
            // the user-info endpoint to get the user name.
            Dictionary<string, object> dicRetToken = LocketString.Convert2Dictionary(token);
            string targetUrl = LocketConstant.VDISK_URL_USER_INFO;
            targetUrl = LocketString.AddQueryParameter(targetUrl, LocketConstant.VDISK_FIELD_ACCESSTOKEN, LocketDictionary.GetStringValue(dicRetToken, "access_token"));

            RestClient client = new RestClient(targetUrl);
            RestRequest request = new RestRequest(Method.GET);

            RestResponse response = (RestResponse)client.Execute(request);
            string retUserInfo = response.Content.ToString();

            Dictionary<string, object> dicUserInfo = LocketString.Convert2Dictionary(retUserInfo);

            // Dictionary.Add throws if the token JSON already contains a "username" key.
            dicRetToken.Add("username", LocketDictionary.GetStringValue(dicUserInfo, "user_name"));
            string clearText = LocketDictionary.MakeJsonString(dicRetToken);
            // A fresh random seed is made for each binding and passed with a fixed IV. Its hex
            // form is appended after the ciphertext, so the one stored string carries both.
            string seed = LocketCryptor.GetRandom32Hex();
            string sEncrypted = LocketCryptor.AESEncrypt(clearText, seed, LocketConstant.LKT_SHARE_CONNECTIONS_IV);

            localCloudCookie = sEncrypted + LocketCryptor.ConvertStr2Hex(seed);

            // The binding counts only when the backend backup answers 204 NoContent. On any other
            // status, localCloudCookie keeps the new value but bindStatus is false, so the token
            // getters return empty.
            this.bindStatus = (HttpStatusCode.NoContent == LocketDataCenter.Instance.Server.BackUpCloudConnection(localCloudCookie, CloudDiskTypeEnum.DISK_V));
            if (this.bindStatus)
                this.vDiskUserName = LocketDictionary.GetStringValue(dicUserInfo, "user_name");

            return this.bindStatus;
        }

        public string GetBackedAccessToken()
        {
            // Returns empty rather than null when unbound, so callers test with IsNullOrEmpty.
            string sAccessToken = string.Empty;
            if (this.bindStatus)
                sAccessToken = LocketCryptor.AESDecryptVDiskToken(this.localCloudCookie);

            return sAccessToken;
        }

        public string GetBackedRefreshToken()
        {
            string sRefreshToken = string.Empty;
            if (this.bindStatus)
                sRefreshToken = LocketCryptor.AESDecryptVDiskRefToken(this.localCloudCookie);

            return sRefreshToken;
        }

        private void GetLocketWebDiskFromCenter()
        {
            // Runs only when unbound. Only the first entry of the connections array is used, and
            // its credentials field becomes localCloudCookie.
            if (!this.bindStatus)
            {
                string retcode = LocketDataCenter.Instance.Server.GetCloudConnectionInfo();
                Dictionary<string, List<object>> rets = LocketString.Convert2Dictionary<List<object>>(retcode);
                if (rets.ContainsKey(LocketConstant.LKT_SHARE_CONNECTIONS))
                {
                    if (rets[LocketConstant.LKT_SHARE_CONNECTIONS].Count > 0)
                    {
                        Dictionary<string, object> retObj = LocketString.Convert2Dictionary(rets[LocketConstant.LKT_SHARE_CONNECTIONS][0].ToString());
                        this.localCloudCookie = LocketDictionary.GetStringValue(retObj, LocketConstant.LKT_SHARE_CREDENTIALS);
                        this.bindStatus = !string.IsNullOrEmpty(this.localCloudCookie);
                        if (this.bindStatus)
                        {
                            // Passing false checks the token without opening any dialog. If the
                            // token has expired and the refresh fails,
                            // GetAccessTokenWithRefreshToken clears the binding. Any other error
                            // code leaves bindStatus true.
                            QueryCloudUserInfo(false);
                        }
                    }
                }
            }
        }

        public bool CheckVDiskBindStatus()
        {
            return this.bindStatus;
        }

        public bool VDiskAutho()
        {
            // Dispatcher.Invoke runs the dialogs synchronously on the UI thread, so a background
            // caller blocks until they close.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                          new Action(
                                delegate
                                {

                                    // The authorization window opens only if the user confirms
                                    // this prompt, and the code is exchanged only when that window
                                    // reports success.
                                    LocketAlert lkt_alt = new LocketAlert(LocketString.LoadLktString("IDR_STR_LABEL_BIND_CLOUD_DISK"), LocketString.LoadLktString("IDR_STR_LABEL_BIND_CLOUD_DISK_SPEC"), LocketString.LoadLktString("IDR_STR_LABEL_CLOUD_DISK_BIND"));
                                    lkt_alt.ShowDialog();

                                    if (lkt_alt.HasConfirmed)
                                    {
                                        LocketVDiskAuthoWindow lktWindow = new LocketVDiskAuthoWindow();
                                        lktWindow.ShowDialog();
                                        if (lktWindow.BindSucceeded)
                                            this.GetAccessTokenWithAuthoCode(lktWindow.AuthoCode);
                                    }

                                }
                              )
                        );
            // Read after Invoke returns, so the result is true if the dialog flow bound the disk
            // or it was already bound.
            return this.bindStatus;
        }

        public void UnBindVDisk()
        {
            // Clears only local state; the backend's stored connection is not touched.
            this.localCloudCookie = string.Empty;
            this.vDiskUserName = string.Empty;
            this.bindStatus = false;
        }

        //check file exist
        public bool CheckFileExistence(string vFilename)
        {
            bool isExist = false;

            // Unbound means no request is made and the file is treated as absent.
            if (!this.bindStatus)
                return false;

            string targetUrl = LocketConstant.VDISK_URL_GET_FILE_INFO + vFilename;
            targetUrl = LocketString.AddQueryParameter(targetUrl, LocketConstant.VDISK_FIELD_ACCESSTOKEN, GetBackedAccessToken());

            RestClient client = new RestClient(targetUrl);
            RestRequest request = new RestRequest(Method.GET);

            RestResponse response = (RestResponse)client.Execute(request);
            string retContent = response.Content.ToString();

            Dictionary<string, object> ret = LocketString.Convert2Dictionary(retContent);
            // Any error_detail_code in the reply counts as absent, but only the not-exist code
            // sends the desktop message naming vFilename.
            if (ret.ContainsKey("error_detail_code"))
            {
                VDiskErrorEnum vDiskRet = (VDiskErrorEnum)LocketDictionary.GetInt32Value(ret, "error_detail_code");
                if (vDiskRet == VDiskErrorEnum.ERROR_VDISK_NOT_EXIST)
                {
                    LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, LocketString.LoadLktStringWithParameters("IDR_STR_ERROR_FILE_404_VDISK", vFilename));
                }
            }
            else
                isExist = true;

            return isExist;
        }

        public void GetAccessTokenWithAuthoCode(string authoCode)
        {
            // Authorization-code grant: the app key, secret, callback URL and code are posted to
            // the token endpoint.
            RestClient restClient = new RestClient(LocketConstant.VDISK_URL_ACCTOKEN);
            RestRequest request = new RestRequest(Method.POST);
            request.AddParameter(LocketConstant.VDISK_FIELD_CLIENTID, LocketConstant.LKT_VDISK_APPKEY);
            request.AddParameter(LocketConstant.VDISK_FIELD_CLIENTSEC, LocketConstant.LKT_VDISK_APPSEC);
            request.AddParameter(LocketConstant.VDISK_FIELD_CALLBACKURL, LocketConstant.LKT_VDISK_APPURL);
            request.AddParameter(LocketConstant.VDISK_FIELD_AUTHOCODE, authoCode);
            request.AddParameter(LocketConstant.VDISK_FIELD_GRANTTYPE, LocketConstant.VDISK_FIELD_GRANTCODE);

            RestResponse response = (RestResponse)restClient.Execute(request);
            string retContent = response.Content.ToString();
            Dictionary<string, object> retObj = LocketString.Convert2Dictionary(retContent);
            // Only a reply containing access_token reaches BasicAuthor, which stores and backs up
            // the binding.
            if (retObj.ContainsKey("access_token"))
            {
                this.BasicAuthor(retContent);
            }

            // The message reflects bindStatus after the call, not the exchange result alone.
            if (this.bindStatus)
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, LocketString.LoadLktString("IDR_STR_PROMOT_BIND_VDISK_SUCCEEDED"));
            else
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, LocketString.LoadLktString("IDR_STR_PROMOT_BIND_VDISK_FAILED"));
        }

        public bool GetAccessTokenWithRefreshToken(string refreshToken, bool needAutho)
        {
            bool bRet = false;
            string retContent = string.Empty;
            // Exceptions from the request are swallowed and leave retContent empty.
            try
            {
                RestClient restClient = new RestClient(LocketConstant.VDISK_URL_ACCTOKEN);
                RestRequest request = new RestRequest(Method.POST);
                request.AddParameter(LocketConstant.VDISK_FIELD_CLIENTID, LocketConstant.LKT_VDISK_APPKEY);
                request.AddParameter(LocketConstant.VDISK_FIELD_CLIENTSEC, LocketConstant.LKT_VDISK_APPSEC);
                request.AddParameter(LocketConstant.VDISK_FIELD_CALLBACKURL, LocketConstant.LKT_VDISK_APPURL);
                request.AddParameter(LocketConstant.VDISK_FIELD_REFRESH, refreshToken);
                // Refresh grant: the same field constant is used for both the refresh-token
                // parameter and the grant type value.
                request.AddParameter(LocketConstant.VDISK_FIELD_GRANTTYPE, LocketConstant.VDISK_FIELD_REFRESH);

                RestResponse response = (RestResponse)restClient.Execute(request);
                retContent = response.Content.ToString();
            }
            catch (Exception)
            { }

            Dictionary<string, object> retObj = LocketString.Convert2Dictionary(retContent);
            if (retObj.ContainsKey("access_token"))
            {
                bRet = this.BasicAuthor(retContent);
            }

            // On failure the binding is cleared. If needAutho is set, the interactive VDiskAutho
            // flow runs and its result becomes the return value.
            if (!bRet)
            {
                this.bindStatus = false;
                this.localCloudCookie = string.Empty;
                if (needAutho)
                    bRet = this.VDiskAutho();
            }

            return bRet;
        }

        public string GetFileCopyRef(string filePath)
        {
            string sCopyRef = string.Empty;
            // Validation may show the bind dialogs. If it fails, no request is sent and an empty
            // string is returned.
            if (this.QueryCloudUserInfo(true))
            {
                RestClient restClient = new RestClient(LocketConstant.VDISK_URL_COPYREF + Path.GetFileName(filePath));
                RestRequest request = new RestRequest(Method.POST);
                request.AddParameter(LocketConstant.VDISK_FIELD_ACCESSTOKEN, GetBackedAccessToken());

                RestResponse response = (RestResponse)restClient.Execute(request);
                string retContent = response.Content.ToString();
                sCopyRef = LocketDictionary.GetStringValue(LocketString.Convert2Dictionary(retContent), LocketConstant.VDISK_FIELD_COPYREF);
            }
            return sCopyRef;
        }

        public string GetFileShareAddress(string fileCopyRef, string vFilename)
        {
            string sAdd = string.Empty;
            // sAdd is reused: first it is the request URL carrying the access token, then it is
            // the url field of the reply. It stays empty when validation fails.
            if (this.QueryCloudUserInfo(true))
            {
                sAdd = LocketConstant.VDISK_URL_SHARE;
                sAdd = LocketString.AddQueryParameter(sAdd, LocketConstant.VDISK_FIELD_ACCESSTOKEN, GetBackedAccessToken());

                RestClient restClient = new RestClient(sAdd);
                RestRequest request = new RestRequest(Method.GET);
                request.AddParameter(LocketConstant.VDISK_FIELD_FROMCOPYREF, fileCopyRef);

                RestResponse response = (RestResponse)restClient.Execute(request);
                string retContent = response.Content.ToString();

                sAdd = LocketDictionary.GetStringValue(LocketString.Convert2Dictionary(retContent), LocketConstant.LKT_SERVER_FIELD_URL);
            }

            return sAdd;
        }

        private bool QueryCloudUserInfo(bool needAutho)
        {
            bool validToken = false;
            // With needAutho set, an unbound user is prompted before the token is read. If they
            // decline, the token is empty and the method returns false.
            if (!this.CheckVDiskBindStatus() && needAutho)
                this.VDiskAutho();

            string cloudToken = GetBackedAccessToken();
            if (!string.IsNullOrEmpty(cloudToken))
            {
                VDiskErrorEnum vDiskRet = VDiskErrorEnum.ERROR_OK;
                string retContentBase = string.Empty;

                string targetUrl = LocketConstant.VDISK_URL_USER_INFO;
                targetUrl = LocketString.AddQueryParameter(targetUrl, LocketConstant.VDISK_FIELD_ACCESSTOKEN, cloudToken);

                try
                {
                    RestClient client = new RestClient(targetUrl);
                    RestRequest request = new RestRequest(Method.GET);
                    RestResponse response = (RestResponse)client.Execute(request);
                    retContentBase = response.Content.ToString();

                    Dictionary<string, object> ret = LocketString.Convert2Dictionary(retContentBase);
                    vDiskRet = (VDiskErrorEnum)LocketDictionary.GetInt32Value(ret, "error_detail_code");
                }
                catch
                {
                }

                // An OK code refreshes the cached user name. An expired-token code tries the
                // stored refresh token with the same needAutho. Any other code returns false and
                // leaves the binding as it is.
                if (vDiskRet == VDiskErrorEnum.ERROR_OK)
                {
                    this.vDiskUserName = LocketDictionary.GetStringValue(LocketString.Convert2Dictionary(retContentBase), "user_name");
                    validToken = true;
                }
                else if (vDiskRet == VDiskErrorEnum.ERROR_VDISK_EXPIRED_TOKEN)
                {
                    string refreshToken = GetBackedRefreshToken();
                    if (!string.IsNullOrEmpty(refreshToken))
                        validToken = GetAccessTokenWithRefreshToken(refreshToken, needAutho);
                }

            }


            return validToken;
        }

        public string GetVDiskUserName()
        {
            // Reloads from the backend only while unbound, so the name can still be empty
            // afterwards.
            if (!this.bindStatus)
                this.GetLocketWebDiskFromCenter();

            return this.vDiskUserName;
        }

        public void GetPShareAccessCode(string filePath, out string access_code, out string copy_ref)
        {
            // Both outputs start empty and stay empty when token validation fails.
            copy_ref = access_code = string.Empty;
            if (this.QueryCloudUserInfo(true))
            {
                RestClient restClient = new RestClient(LocketConstant.VDISK_URL_PRIVATE_ACCCODE);
                RestRequest request = new RestRequest(Method.POST);

                // The path is sent relative to the "basic" root, with the access token as a form
                // parameter.
                request.AddParameter("path", filePath);
                request.AddParameter("root", "basic");
                request.AddParameter(LocketConstant.VDISK_FIELD_ACCESSTOKEN, GetBackedAccessToken());

                RestResponse response = (RestResponse)restClient.Execute(request);
                Dictionary<string, object> retContent = LocketString.Convert2Dictionary(response.Content.ToString());

                access_code = LocketDictionary.GetStringValue(retContent, LocketConstant.VDISK_FIELD_ACCESSCODE);
                copy_ref = LocketDictionary.GetStringValue(retContent, LocketConstant.VDISK_FIELD_COPYREF);
            }
        }

        /// <summary>
        /// Sends no access token and does no validation. It relies only on the copy ref and access
        /// code from GetPShareAccessCode plus the app key, and returns the reply's url field.
        /// </summary>
        public string GetPShareDownloadLink(string access_code, string copy_ref)
        {
            string sDownloadLink = string.Empty;
            RestClient restClient = new RestClient(LocketConstant.VDISK_URL_PRIVATE_URL);
            RestRequest request = new RestRequest(Method.GET);

            request.AddParameter(LocketConstant.VDISK_FIELD_FROMCOPYREF, copy_ref);
            request.AddParameter(LocketConstant.VDISK_FIELD_ACCESSCODE, access_code);
            request.AddParameter(LocketConstant.VDISK_FIELD_APPKEY, LocketConstant.LKT_VDISK_APPKEY);
            request.AddParameter(LocketConstant.VDISK_FIELD_COOPKEY, "YOUR_COOP_KEY");

            RestResponse response = (RestResponse)restClient.Execute(request);
            Dictionary<string, object> retContent = LocketString.Convert2Dictionary(response.Content.ToString());

            sDownloadLink = LocketDictionary.GetStringValue(retContent, LocketConstant.LKT_SERVER_FIELD_URL);

            return sDownloadLink;
        }
    }
}
