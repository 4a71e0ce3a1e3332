using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LOCKet
{    
    /// <summary>
    /// http request wrap class.
    /// use this class to send https request. it has connected with UI Dispatcher, it support async call back to UI Dispatcher.
    /// 
    /// </summary>
    public class LocketHttpAsynAgent
    {
        #region asynchronous callback
        public delegate void ResponseParseDelegate( Request_Type request, HttpStatusCode httpCode, Dictionary<string, object> content, object callbackObj );
        private ResponseParseDelegate myResponseCallback;
        #endregion

        #region internal data field
        private Request_Type myRequestType;
        private object myArguments;
        private object myCallbackArg;
        #endregion
   
        // constructor
        public LocketHttpAsynAgent()
        {
            myRequestType = Request_Type.REQ_NONE;
            myArguments = null;
            myResponseCallback = null;
        }

        /// Usage: create http request asynchronous
        /// request_type: request type. Please refer to enum Request_Type
        /// arg: The specific HTTP request argments . It depends on various requests.
        /// callback: when http request has finished by webserver and response to locket client,callback function will be call with HttpStatusCode and 
        /// response body which has been convert to Dictionary<string, object> in it.
        /// callbackArg: the maybe needed argments which will be returned to descendant caller. when caller receive callback function call, these arguments is useful, 
        /// it can uniquley identifier HTTP request task.
        public void CreateRequest(Request_Type request_type, object arg, ResponseParseDelegate callback, object callbackArg)
        {
            myRequestType = request_type;
            myArguments = arg;
            myCallbackArg = callbackArg;

            myResponseCallback = callback;

            internalCreateRequest();
        }

        private void internalCreateRequest()
        {
            System.Threading.Thread retThread = new System.Threading.Thread(new ThreadStart(internalAsynHttpRequest));
            retThread.IsBackground = true;
            retThread.Start();
        }

        // asynchronous http
        private void internalAsynHttpRequest()
        {
            string respContent = string.Empty;
            Dictionary<string, string> arguments;
            Dictionary<string, object> objArguments;           

            HttpStatusCode result = HttpStatusCode.OK;
            Dictionary<string, object> responsemap = new Dictionary<string, object>();

            switch ( myRequestType )
            {
                case Request_Type.REQ_SIGN_IN:
                    result = LocketDataCenter.Instance.Server.AsynSignin(myArguments as Dictionary<string, string>, out respContent);
                    break;
                case Request_Type.REQ_SIGN_UP:
                    result = LocketDataCenter.Instance.Server.AsynSignUp(myArguments as Dictionary<string, string>, out respContent);
                    break;
                case Request_Type.REQ_VERIFY_PASSCODE:
                    result = LocketDataCenter.Instance.Server.VerifyPasscode(myArguments as string, out respContent);
                    break;
                case Request_Type.REQ_MODIFY_PASSCODE:
                    arguments = myArguments as Dictionary<string, string>;
                    result = LocketDataCenter.Instance.Server.UpdatePasscode(arguments[LocketConstant.LKT_RESET_OLD_PWD], arguments[LocketConstant.LKT_RESET_NEW_PWD]);
                    break;
                case Request_Type.REQ_NEW_PASSCODE:
                    result = LocketDataCenter.Instance.Server.CreatePasscode(myArguments as string, out respContent);
                    break;
                case Request_Type.REQ_BK_KEYS:
                    result = LocketDataCenter.Instance.Server.BackUpKeyPair(myArguments as Dictionary<string, string>, out respContent);
                    break;
                case Request_Type.REQ_VERIFY_PHONE_CODE:
                    arguments = myArguments as Dictionary<string, string>;
                    result = LocketDataCenter.Instance.Server.CheckPhoneCode(arguments[LocketConstant.LKT_SERVER_FIELD_PHONE], 
                                                   arguments[LocketConstant.LKT_SERVER_FIELD_DEV_CODE]);
                    break;
                case Request_Type.REQ_CHK_USER_EXISTANCE:
                    objArguments = myArguments as Dictionary<string, object>;
                    result = LocketDataCenter.Instance.Server.GetUserExistance((string)objArguments[LocketConstant.LKT_SERVER_FIELD_PHONE],
                                (bool)objArguments[LocketConstant.LKT_SERVER_FIELD_INVITE], out respContent);
                    break;
                default: break;
            }

            responsemap = LocketString.Convert2Dictionary(respContent);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)
                delegate()
                {
                    if (null != myResponseCallback) myResponseCallback(myRequestType, result, responsemap, myCallbackArg);
                });
        }
    }
}
