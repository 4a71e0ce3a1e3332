/*
 * Wraps the client's REST traffic with the server: each public method builds a URL from the base
 * address plus BuildPath, sends it through HttpGet, HttpPost, HttpPut or HttpDelete, and turns the
 * JSON reply into dictionaries, contacts, messages, files or a bare status. Each of those four
 * helpers builds its request with GetHttpWebRequest, which adds a client version query parameter,
 * an optional passcode header, an HMAC-SHA1 Authorization header for listed request types, and the
 * session cookie. Each helper then checks the response's own Authorization header against an HMAC
 * of verb, status, response id and path; on a mismatch it blanks the body and reports 500. The
 * helpers record the verb for each request type before signing, because both signatures read it
 * back. The session cookie is kept from the first response that carries it and is dropped on
 * sign-out or kick-out.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using RestSharp;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using LOCKet.Files;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;


namespace LOCKet
{ 
	/// <summary>
	/// Session-holding HTTP client for the server API. One instance keeps the cookie, the sign-in
	/// flag, the temporary passcode and the verb per request type for all calls.
	/// </summary>
	public class LocketHttpAgent : LocketMsgEmitter
	{
		/// <summary>
		/// Base address that GetCompletedUrl puts in front of every API path. It is also the Uri
		/// the session cookie is scoped to in AppendCookies.
		/// </summary>
		String m_httpServerAddr;
		/// <summary>
		/// Session id taken from a response cookie. Empty means no session: StoreCookie fills it
		/// only while it is empty, and AppendCookies sends it only when it is not empty.
		/// </summary>
		String m_sidCookie;
		/// <summary>
		/// Set when sign-in or sign-up returns 200. While it is true, AsynSignin returns OK without
		/// sending anything.
		/// </summary>
		bool m_isSignedIn; 
		/// <summary>
		/// Verb recorded per request type by SetRequestMethod. prepareHeader and GetCheckValue
		/// index it directly, so a type must go through one of the HTTP helpers before it is signed
		/// or checked.
		/// </summary>
		private Dictionary<Request_Type, String> requestMethod; 
		/// <summary>
		/// Passcode sent as the x-zz-passcode header on the request types listed in
		/// AppendPassCodeRequestHeader. Those requests throw while it is empty.
		/// </summary>
		private String tempPasscode;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocketHttpAgent" /> class.
		/// </summary>
		/// <param name="serveraddr">Serveraddr.</param>
		public LocketHttpAgent (string serveraddr)
		{
			m_sidCookie = string.Empty;
			tempPasscode = string.Empty;
			this.m_httpServerAddr = serveraddr;
			this.m_isSignedIn = false; 
			requestMethod = new Dictionary<Request_Type, String>();
			// Registers this instance with the shared event manager under the "HttpServer" name,
			// so the emitter overrides below can be invoked through it.
			LocketDataCenter.Instance.EventMgr.SubscribeEvent("HttpServer", this);
		}


		/// <summary>
		/// Sets the temp passcode.
		/// </summary>
		/// <param name="passcode">Passcode.</param>
		public void SetTempPasscode ( string passcode ) 
		{
			// A null or empty argument is ignored, so the previously set passcode stays in use.
			if ( String.IsNullOrEmpty( passcode ) ) return; 
			tempPasscode = passcode; 
		}


		/// <summary>
		/// Gets the sid cookie.
		/// </summary>
		/// <returns>The sid cookie.</returns>
		public String GetSidCookie ( ) 
		{
			return m_sidCookie; 
		}

		/// <summary>
		/// Sets the sid cookie.
		/// </summary>
		/// <param name="cookie">Cookie.</param>
		public void SetSidCookie ( String cookie ) 
		{
			// Any value is accepted. Once it is non-empty, StoreCookie stops taking cookies from
			// responses.
			m_sidCookie = cookie; 
		}


		/// <summary>
		/// Despose resource
		/// </summary>
		public override void OnSignedOut()
		{
			// Resets the cookie and the sign-in flag, so the next AsynSignin really posts and
			// StoreCookie can capture a fresh session. The temporary passcode is left as it was.
			ClearMember ( ); 
		}

		/// <summary>
		/// Server kick out notification
		/// </summary>
        public override void OnKickOut()
        {
			// Same reset as sign-out, so a kicked-out client starts its next session from scratch.
			ClearMember ( );
        }



		/// <summary>
		/// Gets the authorize history.
		/// </summary>
		/// <returns>The authorize history.</returns>
		/// <param name="fileid">Fileid.</param>
		public List<Dictionary<string, object>>  GetAuthorizeHistory ( string fileid )
		{
			// The file id goes in as the zfid query parameter. The passcode header is attached
			// because this type is in the passcode list.
			string getUrl = GetCompletedUrl ( Request_Type.REQ_AUTHO_HISTORY );  
			getUrl = LocketString.AddQueryParameter ( getUrl,  "zfid", fileid ); 
			string dataRecv ;
			HttpGet ( Request_Type.REQ_AUTHO_HISTORY, getUrl, out dataRecv );
            // Parses the body as a map from field names to lists of records. The authorization
            // list is then taken from the LKT_SERVER_FIELD_AUTHO entry.
            Dictionary<string, List<Dictionary<string, object>>> jsonRet = LocketString.Convert2Dictionary<List<Dictionary<string, object>>>(dataRecv);
			// This empty list is what comes back when parsing yields null. If parsing succeeds but
			// the key is absent, TryGetValue overwrites it with null, so callers can get either an
			// empty list or null.
			List<Dictionary<string, object>> keyAuthos = new List<Dictionary<string, object>>();
			try
			{
				if (null != jsonRet)
					jsonRet.TryGetValue ( LocketConstant.LKT_SERVER_FIELD_AUTHO, out keyAuthos );
			}
			catch
			{
				
			} 
			ClearObject( dataRecv );
			return keyAuthos;
		}
		/// <summary>
		/// Gets the contacts.
		/// </summary>
		/// <returns>The contacts.</returns>
		public List<LocketContact> GetContacts ( ) 
		{
			// Only the reply body is used; the status code from HttpGet is ignored, and an empty
			// body yields an empty list.
			string serverResponse = string.Empty; 
			HttpGet( Request_Type.REQ_GET_CONTACT_LIST, GetCompletedUrl( Request_Type.REQ_GET_CONTACT_LIST ), out serverResponse );
			List<LocketContact> contactList = new List<LocketContact>();
			if ( !string.IsNullOrEmpty( serverResponse ) )
			{
				var jsonRet = LocketString.Convert2Dictionary( serverResponse );
				// The "contacts" field is read as a string and then parsed again as a list of
				// records, so the server's value is handled as nested JSON text.
				List<Dictionary<string, object>> listRet = LocketString.Convert2List<Dictionary<string, object>>( LocketDictionary.GetStringValue( jsonRet, "contacts" ) );

				LocketContact contact;
				foreach (var item in listRet) {
					contact = new LocketContact { 
						FriendId = LocketDictionary.GetStringValue (item, "uid"),
						Name = LocketDictionary.GetStringValue( item, "username" ), 
						Phone = LocketDictionary.GetStringValue( item, "phone" ), 
						PublicKey = LocketDictionary.GetStringValue( item, "pk" ), 
						IsTemp = LocketDictionary.GetBoolValue ( item, "isTemp" )
					};

					// Temporary contacts have no usable user name, so their phone number is shown
					// as the name instead.
					if ( contact.IsTemp )
						contact.Name = contact.Phone;
					contactList.Add( contact );
				} 
			}
			return contactList;
		}

		/// <summary>
		/// Gets the file encrypt key by I.
		/// </summary>
		/// <returns>The file encrypt key by I.</returns>
		/// <param name="filezzid">Filezzid.</param>
		/// <param name="forAutho">If set to <c>true</c> for autho.</param>
		public string GetFileEncryptKeyByID ( string filezzid, bool forAutho )
		{
			string serverurl = GetCompletedUrl ( Request_Type.REQ_FILEKEY_BY_ID );
			// The file id goes in as the zfid query parameter. When forAutho is true,
			// cmd=authorize is added so the server knows the key is requested for granting access.
			serverurl = LocketString.AddQueryParameter ( serverurl, LocketConstant.LKT_SERVER_FIELD_ZFID, filezzid );
			if ( forAutho )
				serverurl = LocketString.AddQueryParameter ( serverurl, "cmd", "authorize" );

			string fileKeyRet = string.Empty;
			string responseStr;
			HttpGet ( Request_Type.REQ_FILEKEY_BY_ID,  serverurl, out responseStr );
			Dictionary<string, object> jsonRet = LocketString.Convert2Dictionary (responseStr);

			// The key is returned only when the isowner flag is true. Otherwise, or when the body
			// cannot be parsed, the result stays an empty string.
			if ( LocketDictionary.GetBoolValue ( jsonRet, LocketConstant.LKT_SERVER_FIELD_ISOWNER ) )
			{ 
				fileKeyRet = LocketDictionary.GetStringValue( jsonRet, LocketConstant.LKT_SERVER_FIELD_KEY );
			}  
			ClearObject ( responseStr ); 
			return fileKeyRet;
		}


		/// <summary>
		/// Gets the unis URL.
		/// </summary>
		/// <returns>The unis URL.</returns>
		public string GetUnsUrl ( )
		{
			string serverurl = GetCompletedUrl ( Request_Type.REQ_GET_UNS );
			string responseStr;
			HttpGet ( Request_Type.REQ_GET_UNS,  serverurl, out responseStr );
			Dictionary<string, object> jsonRet = LocketString.Convert2Dictionary (responseStr);
			ClearObject ( responseStr );
			// Returns the url field of the reply. The raw body has already been passed to
			// ClearObject, but the parsed dictionary is still held in jsonRet.
			return LocketDictionary.GetStringValue ( jsonRet, LocketConstant.LKT_SERVER_FIELD_URL );
		}

		/// <summary>
		/// Gets the file encrypt key by hash.
		/// </summary>
		/// <returns>The file encrypt key by hash.</returns>
		/// <param name="fileHash">File hash.</param>
		/// <param name="fileID">File I.</param>
		public string GetFileEncryptKeyByHash ( string fileHash, out string fileID )
		{
			string serverurl = GetCompletedUrl ( Request_Type.REQ_FILEKEY_BY_HASH );
			// Looks up the file by content hash instead of by id. The request carries the passcode
			// header.
			serverurl = LocketString.AddQueryParameter ( serverurl, LocketConstant.LKT_SERVER_FIELD_HASH, fileHash );
			string fileKeyRet = string.Empty;
			fileID = string.Empty;
			string responseStr;
			HttpGet ( Request_Type.REQ_FILEKEY_BY_HASH,  serverurl, out responseStr );
			Dictionary<string, object> jsonRet = LocketString.Convert2Dictionary (responseStr);
			ClearObject ( responseStr ); 
			// The key and the file id are filled only for an owner reply; otherwise both come back
			// empty. Example: isowner false gives ("", fileID "").
			if ( LocketDictionary.GetBoolValue (  jsonRet, LocketConstant.LKT_SERVER_FIELD_ISOWNER ) )
			{ 
				fileKeyRet = LocketDictionary.GetStringValue(  jsonRet, LocketConstant.LKT_SERVER_FIELD_KEY ); 
				fileID = LocketDictionary.GetStringValue(  jsonRet, LocketConstant.LKT_SERVER_FIELD_ZFID ); 
			}
			return fileKeyRet;
		}

		/// <summary>
		/// Gets the file key with ext by I.
		/// </summary>
		/// <returns>The file key with ext by I.</returns>
		/// <param name="filezzid">Filezzid.</param>
		public LocketFile GetFileKeyWithExtByID ( string filezzid, bool forAutho )
		{
			LocketFile lkfile = new LocketFile();
			string serverurl = GetCompletedUrl ( Request_Type.REQ_FILEKEY_BY_ID );
			// Same endpoint as GetFileEncryptKeyByID, but the zfid and cmd names come from other
			// constants and the whole file record is read.
			serverurl = LocketString.AddQueryParameter ( serverurl, LocketConstant.LKT_WS_FIELD_ZFID, filezzid );
			if ( forAutho )
				serverurl = LocketString.AddQueryParameter ( serverurl, LocketConstant.LKT_SERVER_FIELD_CMD, LocketConstant.LKT_WS_EVENT_AUTHORIZE );
            
			string responseStr;
			HttpGet ( Request_Type.REQ_FILEKEY_BY_ID,  serverurl, out responseStr );
			Dictionary<string, object> jsonRet = LocketString.Convert2Dictionary( responseStr );
			// If the body does not parse, the caller gets a LocketFile with default values and no
			// FileId, which is not set until the code below runs.
			if ( null != jsonRet )
			{
				lkfile.OwnerId =  LocketDictionary.GetStringValue( jsonRet, LocketConstant.LKT_SERVER_FIELD_OWNERID );
				lkfile.OwnerName = LocketDictionary.GetStringValue( jsonRet, LocketConstant.LKT_SERVER_FIELD_USERNAME );
				// Ownership compares the owner id with the signed-in account's UserID, ignoring
				// case.
				lkfile.IsMine = lkfile.OwnerId.Equals( LocketDataCenter.Instance.AccountInfo.UserID, StringComparison.CurrentCultureIgnoreCase );
				lkfile.OrgExt = LocketDictionary.GetStringValue( jsonRet, LocketConstant.LKT_SERVER_FIELD_EXT );
				lkfile.FileSize = LocketDictionary.GetInt64Value( jsonRet, LocketConstant.LKT_SERVER_FIELD_FSIZE);
				lkfile.EncryptKey = LocketDictionary.GetStringValue( jsonRet, LocketConstant.LKT_SERVER_FIELD_KEY );
				// The integer authotype field is cast straight to AuthoTypeEnum, so unknown
				// numbers pass through as unnamed enum values.
				lkfile.AuthoType = (AuthoTypeEnum) ( LocketDictionary.GetInt32Value( jsonRet, LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE) );
                lkfile.FileHash = LocketDictionary.GetStringValue(jsonRet, LocketConstant.LKT_SERVER_FIELD_HASH);
				lkfile.FileId = filezzid;
				// IsAuthorizedToMe is set only for files owned by someone else. It is true when
				// the server returned a non-empty key, and it keeps its default for the user's own
				// files.
				if ( !lkfile.IsMine  )
					lkfile.IsAuthorizedToMe = ! string.IsNullOrEmpty ( lkfile.EncryptKey );
			} 
			ClearObject ( responseStr );
			return lkfile;
		}

		/// <summary>
		/// Gets the user info.
		/// </summary>
		/// <returns>The user info.</returns>
		public Dictionary<string, object> GetUserInfo ()
		{
			string userInfoUrl = GetCompletedUrl ( Request_Type.REQ_USER_INFO );
			string responseBody; 
			HttpGet ( Request_Type.REQ_USER_INFO, userInfoUrl, out responseBody );
			// Returns the parsed user-info dictionary as it is. The caller reads the fields
			// itself.
			var infoJsonRet = LocketString.Convert2Dictionary ( responseBody );
			ClearObject ( responseBody );
			return infoJsonRet;
		}

		/// <summary>
		/// Gets the user existance.
		/// </summary>
		/// <returns>The user existance.</returns>
		/// <param name="phone">Phone.</param>
		/// <param name="responseBody">Response body.</param>
		/// <param name="needCreateTemp">If set to <c>true</c> need create temp.</param>
		public System.Net.HttpStatusCode GetUserExistance ( string phone, bool needCreateTemp, out string responseBody )
		{
			string loginUrl = GetCompletedUrl( Request_Type.REQ_CHK_USER_EXISTANCE );
			// The phone number goes in the query parameter. toInvite=1 asks the server to create a
			// temporary user when needCreateTemp is true.
			loginUrl = LocketString.AddQueryParameter ( loginUrl, "query", phone );
			if ( needCreateTemp )
				loginUrl = LocketString.AddQueryParameter ( loginUrl, "toInvite", "1" );

			// Returns the status code; the raw body goes back through the out parameter, or is
			// empty on errors and failed response checks.
			return HttpGet ( Request_Type.REQ_CHK_USER_EXISTANCE, loginUrl, out responseBody );
		}

		/// <summary>
		/// Gets the locket version.
		/// </summary>
		/// <returns>The locket version.</returns>
		public string GetLocketVersion ( )
		{ 
			// Uses RestSharp directly instead of HttpGet. This request gets no version parameter,
			// signature, cookie or passcode, and its reply is not signature-checked. Its path is
			// "/apps", outside the /api/1 prefix.
			RestClient restClient = new RestClient ( GetCompletedUrl ( Request_Type.REQ_VERSION ) );
			IRestRequest request = new RestRequest (Method.GET);  
			RestResponse response = restClient.Execute (request) as RestResponse;
			string strRecv = response.Content;

			var jsonRet = LocketString.Convert2Dictionary ( strRecv );
			// The Windows entry of the reply is itself JSON text, so it is parsed a second time
			// before the version field is read from it.
			var osDict = LocketString.Convert2Dictionary ( LocketDictionary.GetStringValue ( jsonRet, LocketConstant.LKT_WS_EVENT_OS_WINDOWS ) );
			string lkVersion = LocketDictionary.GetStringValue ( osDict, LocketConstant.LKT_SERVER_FIELD_VERSION );
			return lkVersion;
		}

		/// <summary>
		/// Verifies the passcode.
		/// </summary>
		/// <returns>The passcode.</returns>
		/// <param name="sha1code">Sha1code.</param>
		/// <param name="responseStr">Response string.</param>
		public System.Net.HttpStatusCode VerifyPasscode ( string sha1code, out string responseStr )
		{
			responseStr = string.Empty;
			string chkUrl = GetCompletedUrl ( Request_Type.REQ_VERIFY_PASSCODE );
			// The passcode hash is lowercased before it becomes the zcode query value. This type
			// is signed but does not carry the x-zz-passcode header.
			chkUrl = LocketString.AddQueryParameter ( chkUrl, "zcode", sha1code.ToLower() );
			sha1code = string.Empty;
			return HttpGet ( Request_Type.REQ_VERIFY_PASSCODE, chkUrl, out responseStr );
		}


		/// <summary>
		/// Gets the event history.
		/// </summary>
		/// <returns>The event history.</returns>
		/// <param name="index">Index.</param>
		/// <param name="count">Count.</param>
		/// <param name="type">Type.</param>
		/// <param name="contactId">Contact identifier.</param>
		/// <param name="totalcount">Totalcount.</param>
		public List<LocketMessage> GetEventHistory (int index, int count, int type, string contactId, out int totalcount )
		{ 
			totalcount = 0;
			string eventHistoryUrl = GetCompletedUrl ( Request_Type.REQ_EVENTS ); 
			// The query string is built by hand here, with no AddQueryParameter. Example: index 0,
			// count 20, type 0, contactId "c1" gives "?start=0&count=20&contactId=c1"; type is
			// left out because only values above zero are added.
			eventHistoryUrl += "?";
			if (index >= 0 )
				eventHistoryUrl += "start=" + index.ToString();
			if (count > 0 )
				eventHistoryUrl += "&count=" + count.ToString();
			if (type > 0 )
				eventHistoryUrl += "&type=" + type.ToString();
			// contactId is always appended, even when it is null or empty.
			eventHistoryUrl += "&contactId=" + contactId;

			string hisRet;
			HttpGet( Request_Type.REQ_EVENTS, eventHistoryUrl, out hisRet );
			// An empty body, which covers errors and failed response checks, returns null rather
			// than an empty list, and totalcount stays 0.
			if ( string.IsNullOrEmpty ( hisRet ) ) return null;
			var jsonRet = LocketString.Convert2Dictionary( hisRet );
			// The events field is expected to be an array of records, and the count field is cast
			// straight to int.
			var jsonEvents = jsonRet[  LocketConstant.LKT_WS_EVENTS ] as Object[];
			totalcount = (int)jsonRet[LocketConstant.LKT_WS_EVENTS_COUNT];
			var eventLists = new List<LocketMessage>();
			foreach ( var item in jsonEvents )
			{
				// Each event record is turned into a LocketMessage by
				// LocketMessage.ParseFileMessage.
				eventLists.Add ( LocketMessage.ParseFileMessage ( (Dictionary<string, object>) item ));
			} 
			ClearObject ( hisRet );
			return eventLists;
		}


		/// <summary>
		/// Gets the friends with latest message.
		/// </summary>
		/// <returns>The friends with latest message.</returns>
		public List<LocketContact> GetFriendsWithLatestMsg ()
		{
			string queryEventUrl = GetCompletedUrl ( Request_Type.REQ_EVENTS_LATEST );  
			string hisRet;
			HttpGet( Request_Type.REQ_EVENTS_LATEST, queryEventUrl, out hisRet );
			// As in GetEventHistory, an empty body returns null rather than an empty list.
			if ( string.IsNullOrEmpty ( hisRet ) ) return null;
			Dictionary<string,object> jsonRet = LocketString.Convert2Dictionary( hisRet );
			var jsonEvents = jsonRet[ LocketConstant.LKT_WS_EVENTS ] as Object[];
			var eventLists = new List<LocketContact>();  
			Dictionary<string,object> contactObj;
			LocketContact contact;
			foreach ( var item in jsonEvents )
			{
				contactObj = (Dictionary<string,object>) item;
				// Builds one contact per event: the user fields become the contact, and the file
				// name becomes the latest message text.
				contact  = new LocketContact  {
					Name = LocketDictionary.GetStringValue( contactObj, LocketConstant.LKT_SERVER_FIELD_USERNAME ),
					FriendId = LocketDictionary.GetStringValue( contactObj, LocketConstant.LKT_SERVER_FIELD_ID ),
					Phone = LocketDictionary.GetStringValue( contactObj, LocketConstant.LKT_SERVER_FIELD_PHONE ),
					LatestMsg = LocketDictionary.GetStringValue( contactObj, LocketConstant.LKT_WS_FIELD_FILENAME ),
                    HasUnreadMsg = !LocketDictionary.GetBoolValue( contactObj, LocketConstant.LKT_WS_FIELD_HASREAD )
				}; 
				eventLists.Add ( contact );
			}
			ClearObject ( hisRet );
			return eventLists;
		 
		}


		/// <summary>
		/// Checks the phone code.
		/// </summary>
		/// <returns>The phone code.</returns>
		/// <param name="phone">Phone.</param>
		/// <param name="code">Code.</param>
		public System.Net.HttpStatusCode CheckPhoneCode ( string phone, string code )
		{
			string url = GetCompletedUrl ( Request_Type.REQ_VERIFY_PHONE_CODE );
			// Phone and code travel as query parameters of a signed GET. Only the status code is
			// returned, and the body is dropped.
			url = LocketString.AddQueryParameter ( url, "phone", phone );
			url = LocketString.AddQueryParameter ( url, "code", code ); 
			string responseMsg;
			return HttpGet ( Request_Type.REQ_VERIFY_PHONE_CODE, url, out responseMsg );
		} 

		/// <summary>
		/// Requires the V disk authorization.
		/// </summary>
		public void RequireVDiskAuthorization ( )
		{ 
			// Uses BuildPath instead of GetCompletedUrl, because for this type BuildPath returns
			// an absolute address. The type is in neither header list, so the request is sent
			// unsigned and only gets the version parameter and cookie.
			string vDiskAuthUrl = BuildPath ( Request_Type.REQ_VDISK_AUTHORIZE );
			string response;
			HttpGet( Request_Type.REQ_VDISK_AUTHORIZE, vDiskAuthUrl, out response );
		}


		/// <summary>
		/// Gets the latest share.
		/// </summary>
		/// <returns>The latest share.</returns>
		public string GetLatestShare ( )
		{
			string url = GetCompletedUrl ( Request_Type.REQ_GET_LATEST_SHARE ); 
			string response;
			HttpGet( Request_Type.REQ_GET_LATEST_SHARE, url, out response );
			// Returns the raw JSON body, which is empty on any error or failed response check, and
			// leaves parsing to the caller.
			return response;
		}


		/// <summary>
		/// Gets the sent share history.
		/// </summary>
		/// <returns>The sent share history.</returns>
		/// <param name="index">Index.</param>
		/// <param name="count">Count.</param>
		/// <param name="timeCursor">Time cursor.</param>
		public string GetSentShareHistory (int index, int count, string timeCursor )
		{
			string url = GetCompletedUrl ( Request_Type.REQ_GET_SENT_SHARE );  
			// start is added for index 0 and above, count only when it is positive, and cursor
			// only when it is non-empty. Example: (-1, 10, null) adds just count=10.
			if (index >= 0 )
				url = LocketString.AddQueryParameter ( url, "start", index.ToString() );
			if (count > 0 )
				url = LocketString.AddQueryParameter ( url, "count", count.ToString() );
			if ( ! string.IsNullOrEmpty ( timeCursor ) )
				url = LocketString.AddQueryParameter ( url, "cursor", timeCursor );
             
			string response;
			HttpGet( Request_Type.REQ_GET_SENT_SHARE, url, out response );
			return response;
		}

		/// <summary>
		/// Gets the share history from contact.
		/// </summary>
		/// <returns>The share history from contact.</returns>
		/// <param name="contactID">Contact I.</param>
		/// <param name="index">Index.</param>
		/// <param name="count">Count.</param>
		/// <param name="timeCursor">Time cursor.</param>
		public string GetShareHistoryFromContact (string contactID, int index, int count, string timeCursor )
		{
			string url = GetCompletedUrl ( Request_Type.REQ_GET_SHARE_FROM_CONTACT );  
		    if (index >= 0 )
			   url = LocketString.AddQueryParameter ( url, "start", index.ToString() );
			if (count > 0 )
			   url = LocketString.AddQueryParameter ( url, "count", count.ToString() );
			if ( ! string.IsNullOrEmpty ( timeCursor ) )
			   url = LocketString.AddQueryParameter ( url, "cursor", timeCursor );
		    // Same paging rules as GetSentShareHistory, but contactId is always added last.
		    url = LocketString.AddQueryParameter ( url, "contactId", contactID );

			string response;
			HttpGet( Request_Type.REQ_GET_SHARE_FROM_CONTACT, url, out response );
			return response;
		}

		/// <summary>
		/// Gets the cloud connection info.
		/// </summary>
		/// <returns>The cloud connection info.</returns>
		public string GetCloudConnectionInfo ( )
		{
			string url = GetCompletedUrl ( Request_Type.REQ_GET_CLOUD_CONNECTION );  
			string response = string.Empty;
			// Returns the raw body of the cloud-connection record. GET, PUT and DELETE on this
			// path are told apart by request type and verb.
			HttpGet( Request_Type.REQ_GET_CLOUD_CONNECTION, url, out response );
			return response;
		}

		/// <summary>
		/// Gets the file share history by I.
		/// </summary>
		/// <returns>The file share history by I.</returns>
		/// <param name="fileID">File I.</param>
		public string GetFileShareHistoryByID ( string fileID)
		{
			string responseBody = string.Empty;
			string url = GetCompletedUrl ( Request_Type.REQ_GET_FILE_SHARE_HISTORY_BYID ); 
			// The zfid query is built by hand, so fileID goes into the URL exactly as given.
			// PackageClientParam then adds "&a=..." because the URL now contains a "?".
			url += "?zfid";
			url += "=";
			url += fileID;
			HttpGet( Request_Type.REQ_GET_FILE_SHARE_HISTORY_BYID, url, out responseBody );
			return responseBody;
		}


		/// <summary>
		/// Asyns the sign up.
		/// </summary>
		/// <returns>The sign up.</returns>
		/// <param name="postData">Post data.</param>
		/// <param name="response">Response.</param>
		public System.Net.HttpStatusCode AsynSignUp ( Dictionary<string, string> postData, out string response )
		{
			response = string.Empty;
			// Null or empty sign-up data returns BadRequest without any network call.
			if ( postData == null || postData.Count == 0 )
				return HttpStatusCode.BadRequest;

			System.Net.HttpStatusCode hsd = HttpPost (  Request_Type.REQ_SIGN_UP, LocketDictionary.MakeJsonString<string> ( postData ), out response );
			// The signed-in flag follows only the 200 result, so a 201 or another success status
			// leaves the client counted as signed out.
			m_isSignedIn = ( HttpStatusCode.OK == hsd );
			return hsd;  
		}

		/// <summary>
		/// Gets the verify code.
		/// </summary>
		/// <param name="phoneNumber">Phone number.</param>
		public void GetVerifyCode( string phoneNumber )
		{
			var postData = new Dictionary<string, string>();
			postData.Add( "phone", phoneNumber );
			string response;
			// The status and body of the verification-code request are ignored. Errors surface
			// only through ProcWebException's desktop messages.
			HttpPost (  Request_Type.REQ_QUERY_PHONE_CODE, LocketDictionary.MakeJsonString<string> ( postData ), out response );
		}

		/// <summary>
		/// Gets the sign up code.
		/// </summary>
		/// <returns>The sign up code.</returns>
		/// <param name="phoneNumber">Phone number.</param>
		public System.Net.HttpStatusCode GetSignUpCode ( string phoneNumber )
		{
			var postData = new Dictionary<string, string>();
			postData.Add( "phone", phoneNumber );
			string response;
			// Like GetVerifyCode but for sign-up codes, and it returns the status code. Both are
			// signed with the phone-number key used for login requests.
			return HttpPost( Request_Type.REQ_QUERY_SIGNUP_CODE, LocketDictionary.MakeJsonString<string> ( postData ), out response );
		}

		/// <summary>
		/// Asyns the sign in.
		/// </summary>
		/// <returns>The sign in.</returns>
		/// <param name="postData">Post data.</param>
		/// <param name="response">Response.</param>
		public System.Net.HttpStatusCode AsynSignin (  Dictionary<string, string> postData , out string response )
		{
			response = string.Empty;
			// A client already marked as signed in gets OK and an empty response without a
			// request. ClearMember must run before a new sign-in can reach the server.
			if ( m_isSignedIn ) return HttpStatusCode.OK;
			if ( postData == null || postData.Count == 0 )
				return HttpStatusCode.BadRequest;

			System.Net.HttpStatusCode hsd = HttpPost( Request_Type.REQ_SIGN_IN, LocketDictionary.MakeJsonString<string> ( postData ), out response );
			// Empties the caller's dictionary after the JSON has been built, so credentials do not
			// stay in it. The same dictionary cannot be reused for a retry.
			postData.Clear ();
			m_isSignedIn = ( HttpStatusCode.OK == hsd );
			return hsd;
		}

		/// <summary>
		/// Resets the password.
		/// </summary>
		/// <returns>The password.</returns>
		/// <param name="oldPassword">Old password.</param>
		/// <param name="newPassword">New password.</param>
		/// <param name="newEnPv">New en pv.</param>
		public System.Net.HttpStatusCode ResetPassword ( string oldPassword, string newPassword, string newEnPv )
		{
			var resetData = new Dictionary<string, string>();
			resetData.Add( LocketConstant.LKT_RESET_OLD_PWD, oldPassword );
			resetData.Add( LocketConstant.LKT_RESET_NEW_PAWD, newPassword );
			resetData.Add( LocketConstant.LKT_TASK_PV, newEnPv );

			// The password reset is a PUT whose reply body is discarded. Its type is in the
			// passcode list, so it throws unless SetTempPasscode was called first.
			System.Net.HttpStatusCode resetHs = HttpPut ( Request_Type.REQ_RESET_PASSWORD, LocketDictionary.MakeJsonString<string> ( resetData ) );
			oldPassword = newPassword = string.Empty; 
			return resetHs;
		}

		/// <summary>
		/// Creates the passcode.
		/// </summary>
		/// <returns>The passcode.</returns>
		/// <param name="sha1code">Sha1code.</param>
		/// <param name="response">Response.</param>
		public System.Net.HttpStatusCode CreatePasscode ( string sha1code, out string response )
		{ 
			response = string.Empty;
			var passcodeData = new Dictionary<string, string>();
			passcodeData.Add( LocketConstant.LKT_SERVER_FIELD_PASSCODE, sha1code );
			// Posts the new passcode hash to /zcode. UpdatePasscode uses the same path with PUT,
			// under its own request type.
			return HttpPost( Request_Type.REQ_NEW_PASSCODE, LocketDictionary.MakeJsonString<string> ( passcodeData ), out response );
		}

		/// <summary>
		/// Backs up key pair.
		/// </summary>
		/// <returns>The key pair.</returns>
		/// <param name="keys">Keys.</param>
		/// <param name="response">Response.</param>
		public System.Net.HttpStatusCode BackUpKeyPair ( Dictionary<string, string> keys, out string response )
		{
			response = string.Empty; 
			// Sent as a PUT, so no body is read: the response out parameter is always the empty
			// string set above.
			return HttpPut (  Request_Type.REQ_BK_KEYS, LocketDictionary.MakeJsonString<string> ( keys ) );
		}

		/// <summary>
		/// Backs up encrypt key.
		/// </summary>
		/// <returns><c>true</c> if this instance back up encrypt key; otherwise, <c>false</c>.</returns>
		/// <param name="fileName">File name.</param>
		/// <param name="fileID">File I.</param>
		/// <param name="encryptedKey">Encrypted key.</param>
		public bool BackEncryptKey ( string fileName, string fileID, string encryptedKey, string fileHash, long size, double time )
		{ 
			var restData = new Dictionary<string, object>();
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, fileID );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_FNAME, fileName );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_KEY, encryptedKey ); 
			restData.Add( LocketConstant.LKT_SERVER_FIELD_HASH, fileHash );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_FSIZE, size.ToString() );
			// Size and time are sent as strings, while the LFPA field carries the integer 2 as a
			// JSON number.
			restData.Add( LocketConstant.LKT_SERVER_FIELD_FTIME, time.ToString() );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_LFPA, 2 );
			string response;
			// Only 204 NoContent counts as success. A 200, or any error, returns false.
			bool hsd = ( HttpStatusCode.NoContent == HttpPost (  Request_Type.REQ_BK_ENCRYPT_KEY, LocketDictionary.MakeJsonString<object> ( restData ), out response ) );
			encryptedKey = fileHash = string.Empty;
			return hsd;
		}


		/// <summary>
		/// Authorizes the friend.
		/// </summary>
		/// <returns><c>true</c> if this instance authorize friend the specified fileid friendid encryptkey authotype; otherwise, <c>false</c>.</returns>
		/// <param name="fileid">Fileid.</param>
		/// <param name="friendid">Friendid.</param>
		/// <param name="encryptkey">Encryptkey.</param>
		/// <param name="permission">Permission.</param>
		public bool AuthorizeFriend (string fileid, string friendid, string encryptkey, AuthoTypeEnum permission )
		{ 
			var restData = new Dictionary<string, object>(); 
			restData.Add ( LocketConstant.LKT_SERVER_FIELD_REVID , friendid );						  
			restData.Add ( LocketConstant.LKT_SERVER_FIELD_KEY , encryptkey );
			restData.Add ( LocketConstant.LKT_SERVER_FIELD_ZFID, fileid );
			// The permission enum is sent as its integer value. The type needs the temporary
			// passcode, and only 204 counts as success.
			restData.Add ( LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE, (int)permission );  
			string response;
			bool hsd = ( HttpStatusCode.NoContent ==  HttpPost (  Request_Type.REQ_AUTHORIZE, LocketDictionary.MakeJsonString ( restData ), out response ) );
			encryptkey = string.Empty;
			return hsd;
		}

		/// <summary>
		/// UnAuthorizes the friend.
		/// </summary>
		/// <returns><c>true</c> if this instance un authorize friend the specified fileid frndId; otherwise, <c>false</c>.</returns>
		/// <param name="fileid">Fileid.</param>
		/// <param name="frndId">Friend I.</param>
		public bool UnAuthorizeFriend ( string fileid, string frndId, bool cancelSnapRead)
		{
			var restData = new Dictionary<string, object>(); 
			restData.Add(LocketConstant.LKT_SERVER_FIELD_ZFID, fileid);
			restData.Add(LocketConstant.LKT_SERVER_FIELD_FRNDID, frndId);

            // The snapread flag is added only when cancelSnapRead is true; otherwise the key is
            // absent rather than false.
            if (cancelSnapRead)
                restData.Add(LocketConstant.LKT_SERVER_FIELD_SNAPREAD, true);
            
			// Sent as a PUT with the passcode header. Success means exactly 204.
			return  HttpStatusCode.NoContent == HttpPut (  Request_Type.REQ_DEAUTHORIZE, LocketDictionary.MakeJsonString ( restData ) ); 
		}

		/// <summary>
		/// Applies the new device.
		/// </summary>
		/// <param name="zfid">Zfid.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="authType">Auth type.</param>
		public void ApplyNewDevice( string zfid, string fileName, LocketAuthenticationType authType )
		{
			var restData = new Dictionary<string, object>(); 
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, zfid );						  
			restData.Add( LocketConstant.LKT_SERVER_FIELD_FNAME, fileName );
			// The authentication type is sent as an integer. The POST result is ignored.
			restData.Add( LocketConstant.LKT_SERVER_FIELD_TYPE, (int)authType );  
			string response;
			HttpPost (  Request_Type.REQ_CONFIRM_DEVICE, LocketDictionary.MakeJsonString ( restData ), out response );
		}

		/// <summary>
		/// Applies the file permission.
		/// </summary>
		/// <param name="fileid">Fileid.</param>
		public void ApplyFilePermission ( string fileid )
		{
			var restData = new Dictionary<string, string>(); 
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, fileid ); 
			string response;
			// Posts to the same /authorizations path that GetAuthorizeHistory reads with GET. The
			// passcode header is required.
			HttpPost( Request_Type.REQ_APPLY_AUTHO, LocketDictionary.MakeJsonString<string> ( restData ), out response );
		}

		/// <summary>
		/// Shares the file.
		/// </summary>
		/// <returns><c>true</c> if this instance share file the specified fileid contactid encryptkey authotype comment accesscode copyref shareid; otherwise, <c>false</c>.</returns>
		/// <param name="fileid">Fileid.</param>
		/// <param name="contactid">Contactid.</param>
		/// <param name="encryptkey">Encryptkey.</param>
		/// <param name="authotype">Authotype.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="accesscode">Accesscode.</param>
		/// <param name="copyref">Copyref.</param>
		/// <param name="shareid">Shareid.</param>
		public bool ShareFile ( string fileid, string contactid, string encryptkey, AuthoTypeEnum authotype, string comment,  string accesscode, string copyref, string shareid )
		{
			var restData = new Dictionary<string, object>(); 
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, fileid );						  
			restData.Add( LocketConstant.LKT_SERVER_FIELD_REVID, contactid );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_KEY, encryptkey );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE, (int)authotype );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_COMMENT, comment );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ACCESSCODE, accesscode );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_COPYREF, copyref );
			restData.Add( LocketConstant.LKT_SERVER_FIELD_PAIRID, shareid ); 
			// Every share is sent with isprivate set to true. The request carries the passcode
			// header, and only 204 counts as success.
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ISPRIVATE, true ); 
			string response;
			return ( HttpPost( Request_Type.REQ_SHARE_FILE, LocketDictionary.MakeJsonString( restData ), out response ) == HttpStatusCode.NoContent );
		}

		/// <summary>
		/// Updates the passcode.
		/// </summary>
		/// <returns>The passcode.</returns>
		/// <param name="oldcode">Oldcode.</param>
		/// <param name="newcode">Newcode.</param>
		public System.Net.HttpStatusCode UpdatePasscode ( string oldcode, string newcode )
		{
			var resetData = new Dictionary<string, string>();
			resetData.Add( LocketConstant.LKT_RESET_OLD_PSD, oldcode );
			resetData.Add( LocketConstant.LKT_RESET_NEW_PSD, newcode ); 
			// Goes to /zcode like CreatePasscode but with PUT; the two request types keep their
			// own verbs in requestMethod.
			System.Net.HttpStatusCode resetHs = HttpPut ( Request_Type.REQ_MODIFY_PASSCODE, LocketDictionary.MakeJsonString<string>( resetData ) );
			oldcode = newcode = string.Empty;
			return resetHs;
		}

		/// <summary>
		/// Backups the cloud connection.
		/// </summary>
		/// <returns>The cloud connection.</returns>
		/// <param name="encryptedinfo">Encryptedinfo.</param>
		public System.Net.HttpStatusCode BackUpCloudConnection ( string encryptedinfo, CloudDiskTypeEnum diskType )
		{
			var restData = new Dictionary<string, object>();
			restData.Add( "credentials", encryptedinfo );
			restData.Add( "vendor", (int)diskType); 
			// The credentials string and the integer vendor are stored with PUT on
			// /3rd_connections, the path also used by GetCloudConnectionInfo and UnbindCloudDisk.
			return HttpPut ( Request_Type.REQ_BACKUP_CLOUD_CONNECTION, LocketDictionary.MakeJsonString( restData ) );
		}

		/// <summary>
		/// Marks the message as read.
		/// </summary>
		/// <param name="contactID">Contact I.</param>
		public void MarkMessageAsRead ( string contactID )
		{
			var restData = new Dictionary<string, string>();
			restData.Add( LocketConstant.LKT_SERVER_FIELD_CONTACT_ID, contactID );
			// The status code is ignored. Failures show only through ProcWebException's messages.
			HttpPut (  Request_Type.REQ_SET_READ, LocketDictionary.MakeJsonString<string>( restData ) );
		}

		/// <summary>
		/// Marks the sent share message.
		/// </summary>
		public void MarkSentShareMessage ( )
		{ 
			// A null body makes HttpPut skip writing the request stream. This type is in neither
			// header list, so it is sent unsigned.
			HttpPut (  Request_Type.REQ_MARK_SENT_SHARE_MESSAGE, null );
		}


		/// <summary>
		/// Marks the contact share message.
		/// </summary>
		/// <param name="contactid">Contactid.</param>
		public void MarkContactShareMessage ( string contactid )
		{ 
			var restData = new Dictionary<string, string>();
			restData.Add( LocketConstant.LKT_SERVER_FIELD_CONTACT_ID, contactid ); 
			// A signed PUT whose result is ignored, unlike MarkSentShareMessage, which goes
			// unsigned.
			HttpPut( Request_Type.REQ_MARK_CONTACT_SHARE_MESSAGE, LocketDictionary.MakeJsonString<string>( restData ) );
		}

		/// <summary>
		/// Notifies the snap read.
		/// </summary>
		/// <returns>The snap read.</returns>
		/// <param name="zfid">Zfid.</param>
		public System.Net.HttpStatusCode NotifySnapRead ( string zfid)
		{
			var restData = new Dictionary<string, string>();  
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, zfid );
			string response;
			// Sent as DELETE with a JSON body on /authorizations. The passcode header is required,
			// and the raw status is returned.
			return HttpDelete ( Request_Type.REQ_NOTIFY_SNAPREAD, LocketDictionary.MakeJsonString<string>( restData ), out response );
		}

		/// <summary>
		/// Cancels the file share.
		/// </summary>
		/// <returns>The file share.</returns>
		/// <param name="fileID">File I.</param>
		/// <param name="pairID">Pair I.</param>
		public System.Net.HttpStatusCode CancelFileShare ( string fileID, string pairID )
		{ 
			var restData = new Dictionary<string, string>();
			restData.Add( LocketConstant.LKT_SERVER_FIELD_ZFID, fileID );  
			restData.Add( LocketConstant.LKT_SERVER_FIELD_PAIRID, pairID );
			string response;
			// DELETE with a JSON body on /secret_shares, the same path ShareFile posts to. The
			// passcode header is required.
			return HttpDelete ( Request_Type.REQ_CANCEL_SHARE, LocketDictionary.MakeJsonString<string>( restData ), out response );
		}

		/// <summary>
		/// Unbinds the cloud disk.
		/// </summary>
		/// <returns><c>true</c> if this instance unbind cloud disk the specified clouddisk; otherwise, <c>false</c>.</returns>
		/// <param name="diskType">Disk type.</param>
		public bool UnbindCloudDisk ( CloudDiskTypeEnum diskType )
		{
			var restData = new Dictionary<string, object>();
			restData.Add( "vendor", (int)diskType );  
			string response;
			// The vendor number says which cloud binding to drop. Only 204 counts as success.
			return ( HttpStatusCode.NoContent == HttpDelete ( Request_Type.REQ_UNBIND_CLOUD_DISK, LocketDictionary.MakeJsonString( restData ), out response ) );
		}

		#region Locket Http request method collection
		/// <summary>
		/// Adds the passcode header for the listed request types. It runs before
		/// AppendRequestHeaders so prepareHeader sees x-zz-passcode and includes it in the
		/// signature.
		/// </summary>
		void AppendPassCodeRequestHeader ( Request_Type reqType, HttpWebRequest request )
		{
			if ( null == request ) return;
			switch ( reqType ) 
			{ 
				case Request_Type.REQ_AUTHO_HISTORY:
				case Request_Type.REQ_FILEKEY_BY_ID:
				case Request_Type.REQ_APPLY_AUTHO:
				case Request_Type.REQ_DEAUTHORIZE:
				case Request_Type.REQ_DELETE_FILE:
				case Request_Type.REQ_AUTHORIZE:
				case Request_Type.REQ_FILEKEY_BY_HASH:
                case Request_Type.REQ_RESET_PASSWORD:
				case Request_Type.REQ_CREDENTIAL: 
				case Request_Type.REQ_NOTIFY_SNAPREAD: 
				case Request_Type.REQ_SHARE_FILE: 
				case Request_Type.REQ_CANCEL_SHARE:
					// A missing passcode throws a plain Exception, not a WebException.
					// GetHttpWebRequest is called outside the helpers' try blocks, so the
					// exception reaches the public caller.
					if ( string.IsNullOrEmpty ( tempPasscode ) )
						throw new Exception ( "Passcode is not available for sending request" );

					request.Headers[ "x-zz-passcode" ] = tempPasscode;
					break;
			} 
		}  
		/// <summary>
		/// Only the request types listed here get a Date header and an Authorization signature.
		/// Every other type, such as REQ_VERSION, REQ_VDISK_AUTHORIZE or
		/// REQ_MARK_SENT_SHARE_MESSAGE, goes out unsigned.
		/// </summary>
		void AppendRequestHeaders ( Request_Type reqType, HttpWebRequest request )
		{
			if ( null == request ) return;
			switch ( reqType ) 
			{ 
				case Request_Type.REQ_SIGN_UP: 
				case Request_Type.REQ_SIGN_IN: 
				case Request_Type.REQ_AUTHORIZE: 
				case Request_Type.REQ_DEAUTHORIZE: 
				case Request_Type.REQ_BK_KEYS: 
				case Request_Type.REQ_BK_ENCRYPT_KEY: 
				case Request_Type.REQ_AUTHO_HISTORY: 
				case Request_Type.REQ_USER_INFO: 
				case Request_Type.REQ_CHK_USER_EXISTANCE: 
				case Request_Type.REQ_FILEKEY_BY_ID: 
				case Request_Type.REQ_FILEKEY_BY_HASH: 
				case Request_Type.REQ_CREDENTIAL: 
				case Request_Type.REQ_NEW_PASSCODE: 
				case Request_Type.REQ_RESET_PASSWORD:
				case Request_Type.REQ_VERIFY_PASSCODE:
				case Request_Type.REQ_MODIFY_PASSCODE:
				case Request_Type.REQ_DELETE_PASSCODE:
				case Request_Type.REQ_RESET_PASSCODE:
				case Request_Type.REQ_KEY_STATUS:
				case Request_Type.REQ_DELETE_FILE: 
				case Request_Type.REQ_EVENTS: 
				case Request_Type.REQ_APPLY_AUTHO: 
				case Request_Type.REQ_CONFIRM_DEVICE: 
				case Request_Type.REQ_QUERY_PHONE_CODE:
				case Request_Type.REQ_VERIFY_PHONE_CODE:
				case Request_Type.REQ_QUERY_SIGNUP_CODE:
				case Request_Type.REQ_EVENTS_LATEST:
				case Request_Type.REQ_SET_READ:
				case Request_Type.REQ_NOTIFY_SNAPREAD:
				case Request_Type.REQ_MARK_CONTACT_SHARE_MESSAGE:
				case Request_Type.REQ_GET_UNS:
				case Request_Type.REQ_GET_LATEST_SHARE:
				case Request_Type.REQ_GET_SENT_SHARE:
				case Request_Type.REQ_GET_SHARE_FROM_CONTACT:
				case Request_Type.REQ_GET_CLOUD_CONNECTION:
				case Request_Type.REQ_BACKUP_CLOUD_CONNECTION:
				case Request_Type.REQ_SHARE_FILE:
				case Request_Type.REQ_GET_CONTACT_LIST:
				case Request_Type.REQ_CANCEL_SHARE:
				case Request_Type.REQ_UNBIND_CLOUD_DISK: 
				case Request_Type.REQ_GET_FILE_SHARE_HISTORY_BYID: 
					prepareHeader (  reqType, request ); 
					break;
			} 
		}  
		/// <summary>
		/// Signs a request with HMAC-SHA1. Login-phase requests are keyed by the account phone
		/// number and leave the x-zz headers out; all others are keyed by the SHA-1 string of the
		/// MAC address and include them.
		/// </summary>
		void prepareHeader ( Request_Type reqType, HttpWebRequest request ) 
		{
			bool IsLoginRequest = false;
			switch ( reqType ) 
			{ 
				case Request_Type.REQ_SIGN_UP:
				case Request_Type.REQ_SIGN_IN:
				case Request_Type.REQ_QUERY_PHONE_CODE:
				case Request_Type.REQ_VERIFY_PHONE_CODE:
				case Request_Type.REQ_QUERY_SIGNUP_CODE:
					IsLoginRequest = true;
					break;
			}
			// Throws KeyNotFoundException unless SetRequestMethod ran for this type first. Each
			// HTTP helper calls it before GetHttpWebRequest for that reason.
			string strMethod = requestMethod[ reqType];
			// Date is a restricted header for HttpWebRequest, so the Headers indexer rejects it.
			// The non-public AddWithoutValidate method is called through reflection instead.
			MethodInfo method = request.Headers.GetType().GetMethod(@"AddWithoutValidate", BindingFlags.NonPublic | BindingFlags.Instance );
			method.Invoke ( request.Headers, new object[]{ "Date", DateTime.UtcNow.ToString ( "R" ) } );
			// The Date value is read back from the collection, so the signed text matches the
			// header that is actually sent.
			string strDate = request.Headers.Get ( "Date" );
			var headers = request.Headers;
			string strXZZHeaders = string.Empty; 
			if ( ! IsLoginRequest )
			{
				SortedDictionary<string, string> sdSortedMap = new SortedDictionary<string, string>();
				for ( int i = 0; i < headers.Count; ++i ) 
				{ 
					string key = headers.GetKey ( i );
					// The prefix test is case-sensitive. Keys are lowercased before they enter the
					// SortedDictionary, which keeps them in ordinal-free default string order for
					// a stable signature.
					if ( key.StartsWith ( "x-zz-" ) )
						sdSortedMap.Add ( key.ToLower (), headers.Get ( i ) );
				}

				foreach ( var item in sdSortedMap )
				{
					// Each header becomes "key:value\n" with both parts trimmed and lowercased.
					// Example: x-zz-passcode " AbC " gives "x-zz-passcode:abc\n".
					strXZZHeaders += item.Key.Trim().ToLower ();
					strXZZHeaders += ":";
					strXZZHeaders += item.Value.Trim().ToLower ();
					strXZZHeaders += "\n";
				} 
			} 
			// Only the lowercased path from BuildPath is signed. The host, query parameters and
			// the appended version parameter are left out.
			string queryUrl = BuildPath ( reqType );

			string strAuthorization = string.Empty;
			if ( ! IsLoginRequest )
			{
				// String to sign: verb, newline, date, newline, the sorted x-zz lines, then the
				// path. Example: "GET\n<date>\nx-zz-passcode:abc\n/api/1/fkeys".
				strAuthorization = strMethod + 
            	        "\n" +
	                    strDate + 
	                    "\n" +
	                    strXZZHeaders +
	                    queryUrl;
			} 
			else
				strAuthorization = strMethod + 
	                    "\n" +
	                    strDate + 
	                    "\n" + 
	                    queryUrl;
			
			// Picks the HMAC key by request phase. A login-phase signature changes with the
			// account phone number, while other signatures change with the machine's MAC address.
			using ( HMACSHA1 myHmacsha1 = IsLoginRequest ?
				new System.Security.Cryptography.HMACSHA1( 
					UTF8Encoding.UTF8.GetBytes( LocketDataCenter.Instance.AccountInfo.PhoneNumber ) ) :
				new System.Security.Cryptography.HMACSHA1( 
                	UTF8Encoding.UTF8.GetBytes( LocketCryptor.GetStrSHA1( LocketMac.GetMacAddress() ) ) ) )
			{
				string strSignature = null; 
				
				byte[] hashBytes = myHmacsha1.ComputeHash ( UTF8Encoding.UTF8.GetBytes ( strAuthorization ) );
				// The HMAC bytes go through LocketCryptor.ByteToString and are lowercased. The
				// header value is then "LOCKet " followed by that string.
				strSignature = LocketCryptor.ByteToString( hashBytes ).ToLower();
				request.Headers[ "Authorization" ] = "LOCKet " + strSignature; 
			}
		} 
		void StoreCookie (  HttpWebResponse response  )
		{
			// The first stored session wins. Later responses cannot replace the cookie until
			// ClearMember or SetSidCookie empties it.
			if ( ! string.IsNullOrEmpty ( m_sidCookie ) )  return;

			// HttpWebResponse.Cookies is filled only when the request had a CookieContainer.
			// AppendCookies always sets one, so this collection is populated.
			CookieCollection cookieCollection  =  response.Cookies;
			if ( null != cookieCollection && ( m_sidCookie == string.Empty ) )
			{ 
				foreach ( System.Net.Cookie cookie in cookieCollection )
				{ 
					// The cookie name is matched against the server field constant, ignoring case,
					// and the first match is kept.
					if ( cookie.Name.Equals ( LocketConstant.LKT_SERVER_FIELD_COOKIE,
						 System.StringComparison.CurrentCultureIgnoreCase ) )
					{ 
						m_sidCookie = cookie.Value;
						break; 
					} 
				}
			}
		} 
		void AppendCookies ( HttpWebRequest request )
		{
			if ( null == request ) return;
			// A new container is built for each request. It stays empty, but is still attached,
			// when there is no session yet, so response cookies can be collected.
			CookieContainer cookieContainer = new CookieContainer();
			if ( m_sidCookie != string.Empty )
			{
				// The stored session value is sent under the name "zsid", scoped to the base
				// server address.
				cookieContainer.Add ( new Uri ( m_httpServerAddr ), 
				      new Cookie ( "zsid",  m_sidCookie ) ); 
			}
			request.CookieContainer = cookieContainer;
		}
		HttpWebRequest GetHttpWebRequest ( Request_Type reqType, string url ) 
		{ 
			// The version parameter is appended to the URL that is sent. Signing uses BuildPath
			// separately, so the parameter is not part of the signature.
			HttpWebRequest httpRequest = HttpWebRequest.Create ( PackageClientParam ( url )) as HttpWebRequest; 
			httpRequest.ProtocolVersion = System.Net.HttpVersion.Version11; 
			httpRequest.ContentType = "application/json";
			// Order matters: the passcode header must exist before AppendRequestHeaders signs the
			// x-zz headers. Cookies are added last, and the verb is set later by the caller.
			AppendPassCodeRequestHeader ( reqType, httpRequest );
			AppendRequestHeaders ( reqType, httpRequest );
			AppendCookies ( httpRequest ); 

			return httpRequest; 
		} 
		
	    void SetRequestMethod (  Request_Type reqType, string method )
		{
			// A type keeps the first verb recorded for it. In this class each request type is sent
			// with only one verb.
			if ( requestMethod.ContainsKey ( reqType ) )
				return;
			requestMethod.Add ( reqType, method );
		}
		string PackageClientParam ( string url ) 
		{
			StringBuilder sb = new StringBuilder( url ); 
			// Uses "&" when the URL already has a query and "?" otherwise. Example:
			// ".../fkeys?zfid=1" becomes ".../fkeys?zfid=1&a=<version>".
			if ( url.Contains  ( "?" ) )
			{
				sb.Append ( string.Format ( "&a={0}", LocketString.LoadLktString ( "IDR_LOCKET_VERSION" ) ) );
			}
			else
			{
				sb.Append ( string.Format ( "?a={0}", LocketString.LoadLktString ( "IDR_LOCKET_VERSION" ) ) );
			}

			return sb.ToString ();
		}

        /// <summary>
        /// Verifies the server's response signature. Any exception inside, for example a missing
        /// Authorization header making Replace fail on null, counts as a failed check.
        /// </summary>
        bool CheckResponseSafe(Request_Type reqType, HttpWebResponse reqResponse)
        {
            bool bret = false;
            try
            {
                string strResp = string.Empty;
                string strSignature = GetCheckValue(reqType, reqResponse);
                strResp = reqResponse.Headers[ "Authorization"];
                // Drops the "LOCKet" prefix, then trims and lowercases, so the header compares
                // directly with GetCheckValue's lowercased string.
                strResp = strResp.Replace("LOCKet", "").Trim().ToLower();
                // An empty expected signature, which is what GetCheckValue returns after any
                // internal failure, never matches.
                bret = !string.IsNullOrEmpty(strSignature) && (strResp == strSignature) ;
            }
            catch
            {
            }
            if (!bret)
            {
                // Every failed check raises a desktop network message. The calling helper then
                // blanks the body and reports 500.
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_NETWORK, LocketString.LoadLktString("IDR_STR_PROMOT_NETWORK_UNSAFE"));
            }
            return bret;
        }
        string GetCheckValue(Request_Type reqType, HttpWebResponse reqResponse)
        {
            string strSignature = string.Empty;
            try
            {
                string strMethod = requestMethod[reqType];
                // The numeric status is signed. Example: NoContent becomes "204" and OK becomes
                // "200".
                string strStatus = ((int)reqResponse.StatusCode).ToString();
                // A missing X-Response-ID header makes ToString fail on null. The catch then
                // leaves the signature empty, so the check fails.
                string strRespID = reqResponse.Headers["X-Response-ID"].ToString();
                string strUrl = BuildPath(reqType);


                // String to sign: verb, status, response id and lowercased path, joined by
                // newlines. The request's date and headers are not part of it.
                string strToSign = strMethod + "\n" + strStatus + "\n" + strRespID + "\n" + strUrl;
                // The HMAC key is the lowercased SHA-1 string of the response id written twice.
                // Example: id "r1" is keyed by SHA-1 of "r1r1".
                HMACSHA1 myHmacsha1 = new System.Security.Cryptography.HMACSHA1(UTF8Encoding.UTF8.GetBytes(LocketCryptor.GetStrSHA1(strRespID + strRespID).ToLower()));
                byte[] hashBytes = myHmacsha1.ComputeHash(UTF8Encoding.UTF8.GetBytes(strToSign));
                strSignature = LocketCryptor.ByteToString(hashBytes).ToLower();
            }
            catch
            {
            }
            return strSignature;
        }

		HttpStatusCode HttpGet ( Request_Type reqType, string url, out string strRecv )
		{
			SetRequestMethod ( reqType, "GET" );
			// ExpectationFailed is what comes back when a WebException has no response and
			// ProcWebException leaves the code unchanged, such as a connection failure.
			HttpStatusCode dRetCode = HttpStatusCode.ExpectationFailed;
			strRecv = string.Empty;
			
			HttpWebRequest request = GetHttpWebRequest( reqType, url );
			request.Method = "GET";
			Stream streamResult = null; 
			HttpWebResponse response = null;
			try
			{
				// HttpWebRequest throws WebException for non-success statuses, so 4xx and 5xx
				// replies reach ProcWebException instead of this path.
				response = request.GetResponse () as HttpWebResponse;
				dRetCode = response.StatusCode; 
				streamResult = response.GetResponseStream(); 
				// The cookie is stored before the body is read and checked, so a session cookie is
				// kept even when the signature check fails.
				StoreCookie ( response ); 
				using ( StreamReader sr = new StreamReader ( streamResult, Encoding.UTF8 ) ) 
				{
					strRecv = sr.ReadToEnd ();
					// The check runs after the whole body is read. On failure both the body and
					// the real status are replaced.
					if (CheckResponseSafe(reqType, response) == false)
                    {
                        strRecv = string.Empty;
                        dRetCode = HttpStatusCode.InternalServerError;
                    }
				}
			}
			catch ( WebException exWeb) 
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
			}   
			return dRetCode;
		}
		HttpStatusCode HttpPost ( Request_Type reqType, string content,  out string strRecv )
		{
			// The verb is recorded before GetHttpWebRequest, because signing reads it. The POST
			// URL is built here from the request type and cannot be passed in.
			SetRequestMethod ( reqType, "POST" );
			HttpStatusCode dRetCode = HttpStatusCode.ExpectationFailed;
			strRecv = string.Empty;

			string postUrl = GetCompletedUrl ( reqType ); 
			HttpWebRequest request = GetHttpWebRequest( reqType, postUrl );
			if ( reqType == Request_Type.REQ_SIGN_IN || reqType == Request_Type.REQ_SIGN_UP )
			{
				// Sign-in and sign-up send a User-Agent of the OS version string followed by the
				// machine name, which appears twice.
				request.UserAgent = string.Format ( "{0},{1},{2}", LocketMac.GetOsVersionString (), Environment.MachineName, Environment.MachineName );
			}
			request.Method = "POST";

			StreamWriter reqStream = null;
			try{
				// A WebException from opening the request stream, such as a failed connection,
				// returns the mapped code before any body is sent.
				reqStream = new StreamWriter ( request.GetRequestStream () );
			}
			catch ( WebException exWeb)
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
				return dRetCode;
			}
			reqStream.Write ( content );
			reqStream.Flush ();
			reqStream.Close (); 
			Stream streamResult = null;
			 
			try
			{
				HttpWebResponse response = request.GetResponse () as HttpWebResponse;
				dRetCode = response.StatusCode; 
				streamResult = response.GetResponseStream(); 
                using (StreamReader sr = new StreamReader(streamResult, Encoding.UTF8))
                {
                    strRecv = sr.ReadToEnd ();
                    if (CheckResponseSafe(reqType, response) == false)
                    {
                        strRecv = string.Empty;
                        dRetCode = HttpStatusCode.InternalServerError;
                    }
                }

                streamResult.Close();
                // Unlike HttpGet, the cookie is stored only after the body is read and checked. It
                // is still stored when the check fails.
                StoreCookie(response);
			}
			catch ( WebException exWeb) 
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
			}
			content = string.Empty;
			return dRetCode;
		}
		HttpStatusCode HttpPut (  Request_Type reqType, string content  )
		{
			SetRequestMethod ( reqType, "PUT" );
			HttpStatusCode dRetCode = HttpStatusCode.ExpectationFailed;
			string strRecv = string.Empty;

			string putUrl = GetCompletedUrl ( reqType ); 
			HttpWebRequest request = GetHttpWebRequest( reqType, putUrl );
			request.Method = "PUT";
			// An empty or null body means no request stream is opened, so the PUT goes out with no
			// content.
			if ( ! string.IsNullOrEmpty ( content ) )
			{
				StreamWriter reqStream = null;

				try{
					reqStream = new StreamWriter ( request.GetRequestStream () );
				}
				catch ( WebException exWeb)
				{
					dRetCode = ProcWebException(dRetCode, exWeb, reqType);
					return dRetCode;
				}
				reqStream.Write ( content );
				reqStream.Flush ();
				reqStream.Close (); 
			}
			try{
				HttpWebResponse response = request.GetResponse () as HttpWebResponse;
				dRetCode = response.StatusCode;   
				StoreCookie ( response ); 
				Stream streamResult = response.GetResponseStream(); 
				// The PUT reply is decoded as ASCII and used only for the signature check. The
				// body is never returned to callers.
				using ( StreamReader sr = new StreamReader ( streamResult, 
				       Encoding.GetEncoding ( "ASCII" ) ) )
				{
					strRecv = sr.ReadToEnd ();
					if (CheckResponseSafe(reqType, response) == false)
                    {
						strRecv = string.Empty;
                        dRetCode = HttpStatusCode.InternalServerError;
                    }
				} 
				streamResult.Close();
			}
			catch ( WebException exWeb) 
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
			}
			content = string.Empty;
			return dRetCode;
		}
		HttpStatusCode HttpDelete ( Request_Type reqType, string content,  out string strRecv )
		{
			SetRequestMethod ( reqType, "DELETE" );
			HttpStatusCode dRetCode = HttpStatusCode.ExpectationFailed;
			strRecv = string.Empty;

			string deleteUrl = GetCompletedUrl ( reqType ); 
			HttpWebRequest request = GetHttpWebRequest( reqType, deleteUrl );
			request.Method = "DELETE";
			StreamWriter reqStream = null; 
			// DELETE always writes content. Each DELETE call in this class passes a JSON body.
			try{
				reqStream = new StreamWriter( request.GetRequestStream () );
			}
			catch ( WebException exWeb)
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
				return dRetCode;
			}
			reqStream.Write ( content );
			reqStream.Flush ();
			reqStream.Close ();  
			Stream streamResult = null;
			try
			{
				HttpWebResponse response = request.GetResponse () as HttpWebResponse;
				dRetCode = response.StatusCode;   
				StoreCookie ( response ); 
				streamResult = response.GetResponseStream(); 
				using ( StreamReader sr = new StreamReader ( streamResult, Encoding.UTF8 ) )
				{
					strRecv = sr.ReadToEnd ();
					if (CheckResponseSafe(reqType, response) == false)
                    {
						strRecv = string.Empty;
                        dRetCode = HttpStatusCode.InternalServerError;
                    }
				} 
				streamResult.Close();
				
			}
			catch ( WebException exWeb) 
			{
                dRetCode = ProcWebException(dRetCode, exWeb, reqType);
			}
			content = string.Empty;
			return dRetCode;
		}

        System.Net.HttpStatusCode ProcWebException(System.Net.HttpStatusCode defCode, WebException exWeb, Request_Type reqType)
        {
            var exStatus = exWeb.Status;
            // A response inside the exception means the server answered with an error status. No
            // response means a transport-level failure.
            if (null != exWeb.Response)
            {
                defCode = (exWeb.Response as System.Net.HttpWebResponse).StatusCode;
                switch (defCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized:
                        {
                            // A 401 on any request other than sign-in means the session is
                            // invalid, so the user is told and signed out. A 401 on sign-in is
                            // left to the caller as a bad-credentials status.
                            if (reqType != Request_Type.REQ_SIGN_IN)
                            {
                                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_NETWORK, LocketString.LoadLktString("IDR_STR_ERROR_SESSION"));
                                LocketMsgEmitter.SignOut();
                            }
                            break;
                        }
                    case System.Net.HttpStatusCode.ServiceUnavailable:
                        {
                            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_NETWORK, LocketString.LoadLktString("IDR_STR_ERROR_NETWORK"));
                            break;
                        }
                    default:
                        {
                            // Status 429 has no named member in this HttpStatusCode enum, so it is
                            // matched by number. It triggers a wait message built from
                            // Retry-After.
                            if (429 == (int)defCode)
                            {
                                string retryAfter = string.Empty;
                                try
                                {
                                    retryAfter = (exWeb.Response as System.Net.HttpWebResponse).Headers["Retry-After"].ToString();
                                }
                                catch
                                {
                                }
                                if (!string.IsNullOrEmpty(retryAfter))
                                {
                                    // Retry-After is read as seconds and split into hours, minutes
                                    // and seconds. Example: 3725 gives 1 hour, 2 minutes, 5
                                    // seconds, and zero parts are left out.
                                    TimeSpan waitSpan = TimeSpan.FromSeconds(Convert.ToDouble(retryAfter));
                                    StringBuilder sbWait = new StringBuilder();
                                    if (waitSpan.Hours > 0)
                                    {
                                        sbWait.Append(waitSpan.Hours);
                                        sbWait.Append(LocketString.LoadLktString("IDR_STR_PROMOT_HOUR_FORMAT"));
                                    }
                                    if (waitSpan.Minutes > 0)
                                    {
                                        sbWait.Append(waitSpan.Minutes);
                                        sbWait.Append(LocketString.LoadLktString("IDR_STR_PROMOT_MINUTE_FORMAT"));
                                    }
                                    if (waitSpan.Seconds > 0)
                                    {
                                        sbWait.Append(waitSpan.Seconds);
                                        sbWait.Append(LocketString.LoadLktString("IDR_STR_PROMOT_SECOND_FORMAT"));
                                    }
                                    LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_AGREESIVE_SIGNIN"), sbWait.ToString()));
                                }
                            }
                            break;
                        }
                }
                // Closes the error response so its connection is released. The status code has
                // already been copied out.
                exWeb.Response.Close();
            }
            else
            {
                switch (exStatus)
                {
                    // Only connection failures and timeouts raise the network-unavailable message.
                    // Other transport errors stay silent and return the caller's default code.
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.Timeout:
                        {
                            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_NETWORK_NOT_AVAILABLE, LocketString.LoadLktString("IDR_STR_ERROR_NETWORK"));
                            break;
                        }
                }
            }
            return defCode;
        }
		#endregion
		#region Clear All Resource
		/// <summary>
		/// Forgets the session so StoreCookie can take the next cookie and AsynSignin sends a real
		/// request again.
		/// </summary>
		void ClearMember ( )
		{
			m_sidCookie = string.Empty;
			m_isSignedIn = false;
		}
		void ClearObject ( string obj )
		{
			obj = string.Empty;
		}
		#endregion
		#region Request paths
		string BuildPath ( Request_Type reqType )
		{
			// Most paths are "/api/1" plus a segment. Several types share one path and are told
			// apart by verb, such as /authorizations for GET history, POST apply and DELETE
			// snap-read.
			StringBuilder sb = new StringBuilder( "/api/1" );
			switch (reqType)
			{
				case Request_Type.REQ_SIGN_UP:
					sb.Append ( "/users/sign_up" );
					break;
				case Request_Type.REQ_SIGN_IN:
					sb.Append ( "/users/sign_in" );
					break;
				case Request_Type.REQ_AUTHORIZE:
					sb.Append ( "/authorize" );
					break;
				case Request_Type.REQ_BK_KEYS:
					sb.Append ( "/users/pv1" );
					break;
				case Request_Type.REQ_BK_ENCRYPT_KEY:
					sb.Append ( "/fkeys/backup" );
					break;
				case Request_Type.REQ_AUTHO_HISTORY:
					sb.Append ( "/authorizations" );
					break;
				case Request_Type.REQ_CHK_USER_EXISTANCE:
					sb.Append ( "/users/basic_info" );
					break;
				case Request_Type.REQ_DEAUTHORIZE:
					sb.Append ( "/deauthorize" );
					break;
				case Request_Type.REQ_FILEKEY_BY_ID:
					sb.Append ( "/fkeys" );
					break;
				case Request_Type.REQ_FILEKEY_BY_HASH:
					sb.Append ( "/fkeys/by_hash" );
					break;
				case Request_Type.REQ_CREDENTIAL:
					sb.Append ( "/credentials" );
					break;

				case Request_Type.REQ_NEW_PASSCODE:
				case Request_Type.REQ_MODIFY_PASSCODE:
					sb.Append ( "/zcode" );
					break;
				case Request_Type.REQ_VERIFY_PASSCODE:
					sb.Append ( "/zcode/check" );
					break;
				case Request_Type.REQ_DELETE_PASSCODE:
					sb.Append ( "/zcode/disable" );
					break;
				case Request_Type.REQ_RESET_PASSCODE:
					sb.Append ( "/users/password" );
					break;
				case Request_Type.REQ_PUBLICKEY:
					sb.Append ( "/user_keys/pks" );
					break;
				case Request_Type.REQ_KEY_STATUS:
					sb.Append ( "/zkeys/state" );
					break;
				case Request_Type.REQ_VERSION:
					// Replaces the builder, so the version path has no /api/1 prefix.
					sb = new StringBuilder( "/apps" );
					break;
				case Request_Type.REQ_ACTIVATE_ZKEY:
					sb.Append ( "/zkeys/active" );
					break;
				case Request_Type.REQ_USER_INFO:
					sb.Append ( "/users/info" );
					break;
				case Request_Type.REQ_DELETE_FILE:
					sb.Append ( "/fkeys" );
					break;
				case Request_Type.REQ_EVENTS:
					sb.Append ( "/encryption_events" );
					break;
				case Request_Type.REQ_EVENTS_LATEST:
					sb.Append ( "/encryption_events/latest" );
					break;
				case Request_Type.REQ_CONFIRM_DEVICE:
					sb.Append ( "/authentications" );
					break;
				case Request_Type.REQ_APPLY_AUTHO:
					sb.Append ( "/authorizations" );
					break;
				case Request_Type.REQ_QUERY_PHONE_CODE:
					sb.Append ( "/verify_codes" );
					break;
				case Request_Type.REQ_RESET_PASSWORD:
					sb.Append ( "/users/password_pv" );
					break;
				case Request_Type.REQ_VERIFY_PHONE_CODE:
					sb.Append ( "/verify_codes" );
					break;
				case Request_Type.REQ_QUERY_SIGNUP_CODE:
					sb.Append ( "/verify_codes/sign_up" );
					break;
				case Request_Type.REQ_SET_READ:
					sb.Append ( "/encryption_events/set_read" );
					break;
				case Request_Type.REQ_GET_UNS:
					sb.Append ( "/uns" );
					break;
				case Request_Type.REQ_NOTIFY_SNAPREAD:
					sb.Append ( "/authorizations" );
					break;
				// Replaces the builder with an absolute external address rather than a path.
				// RequireVDiskAuthorization therefore passes BuildPath's result straight to
				// HttpGet.
				case Request_Type.REQ_VDISK_AUTHORIZE:
                    sb = new System.Text.StringBuilder("https://auth.sina.com.cn/oauth2/authorize?client_id=YOUR_CLIENT_ID&redirect_uri=https://api.vendor.example/oauth_callback&display=popup");
					break;
				case Request_Type.REQ_GET_LATEST_SHARE:
					sb.Append ( "/secret_shares/desktop/latest" );
					break;
				case Request_Type.REQ_GET_SENT_SHARE:
					sb.Append ( "/secret_shares/desktop/outbox" );
					break;
				case Request_Type.REQ_GET_SHARE_FROM_CONTACT:
					sb.Append ( "/secret_shares/desktop/inbox" );
					break;
				case Request_Type.REQ_MARK_SENT_SHARE_MESSAGE:
					sb.Append ( "/secret_shares/desktop/set_outbox_read" );
					break;
				case Request_Type.REQ_MARK_CONTACT_SHARE_MESSAGE:
					sb.Append ( "/secret_shares/desktop/set_inbox_read" );
					break;
				case Request_Type.REQ_SHARE_FILE:
					sb.Append ( "/secret_shares" );
					break;
				case Request_Type.REQ_GET_CLOUD_CONNECTION:
				case Request_Type.REQ_BACKUP_CLOUD_CONNECTION:
				case Request_Type.REQ_UNBIND_CLOUD_DISK:
					sb.Append ( "/3rd_connections" );
					break;
				case Request_Type.REQ_GET_CONTACT_LIST:
					sb.Append ( "/contacts" );
					break;
				case Request_Type.REQ_CANCEL_SHARE:
					sb.Append ( "/secret_shares" );
					break;
				case Request_Type.REQ_GET_FILE_SHARE_HISTORY_BYID:
					sb.Append ( "/secret_shares/history" );
					break;
				case Request_Type.REQ_GET_BBS:
				    sb.Append ( "/sso" );
				   break;
				// Types with no case, such as REQ_PUBLICKEY-like lookups not listed here, get just
				// "/api/1".
				default:
				break;
			}

			// The whole result is lowercased. The URL that is sent and the path that is signed or
			// checked therefore always use the same lowercase form.
			return sb.ToString ().ToLower ();
		}
		string GetCompletedUrl ( Request_Type e )
		{
			// Plain concatenation with no separator added. Example: base address plus
			// REQ_FILEKEY_BY_ID appends "/api/1/fkeys" directly to the base.
			return (m_httpServerAddr + BuildPath ( e ));
		} 
		#endregion
	} 
}
