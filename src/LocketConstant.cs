/*
 * Names and sizes shared by the program: the settings file's keys, the pipe and task dictionary
 * keys, the server's JSON field names, the capacities of the buffers that LOCKetCore fills, and
 * the cloud disk's addresses, which lie under the configured server.
 */

namespace LOCKet
{
  public static class LocketConstant
  {
    // settings file
    public static readonly string LKT_INI_SETTINGS = "LKTSETTINGS";
    /// <summary>
    /// Keys read from the LKTSETTINGS section of the settings file; VDiskUrl reads the server key
    /// from this section.
    /// </summary>
    public static readonly string LKT_INI_ACCOUNT = "account";
    public static readonly string LKT_INI_AUTOSIGN = "autosign";
    public static readonly string LKT_INI_TUTORIAL = "tutorial";
    /// <summary>
    /// The value under this key is the base of every VDISK_URL_* address.
    /// </summary>
    public static readonly string LKT_INI_SERVER = "server";
    public static readonly string LKT_INI_PROMPT = "prompt";

    // single instance and the pipe between instances, the shell extension and the program
    public static readonly string LKT_OPEN_MUTEX = "LOCKet.Open.Mutex";
    /// <summary>
    /// A pipe name; a pipe server and its clients must use this exact string to connect.
    /// </summary>
    public static readonly string LKT_OPEN_PIPE = "LOCKetOpenPipe";
    public static readonly string LKT_PIPE = "pipe";
    /// <summary>
    /// The pipe keys "action" and "hash" are the same strings as LKT_TASK_ACTION and LKT_TASK_HASH,
    /// and LKT_PIPE equals LKT_TASK_PIPE. LKT_TASK_PV also equals LKT_SERVER_FIELD_PV.
    /// </summary>
    public static readonly string LKT_PIPE_ACTION = "action";
    public static readonly string LKT_PIPE_FILEHASH = "hash";
    public static readonly string LKT_PIPE_FILES = "files";

    // task dictionary
    public static readonly string LKT_TASK_ACTION = "action";
    public static readonly string LKT_TASK_ID = "taskid";
    public static readonly string LKT_TASK_PIPE = "pipe";
    public static readonly string LKT_TASK_HASH = "hash";
    public static readonly string LKT_TASK_FILEID = "fileid";
    public static readonly string LKT_TASK_EFILE = "efile";
    public static readonly string LKT_TASK_DFILE = "dfile";
    public static readonly string LKT_TASK_SHARES = "shares";
    public static readonly string LKT_TASK_AUTHOTYPE = "authotype";
    public static readonly string LKT_TASK_PV = "pv";

    // buffers filled by LOCKetCore
    public const uint LKT_HEADER_UUID_LENGTH = 64;
    /// <summary>
    /// Unlike the readonly strings, these are const, so each compiled caller holds its own copy of
    /// the value and must be rebuilt when one changes.
    /// </summary>
    public const uint LKT_ENCRYPT_KEY_LENGTH = 2048;
    public const uint LKT_FILE_HASH_LENGTH = 64;
    public const uint LKT_FILE_HEADER_2_LENGTH = 256;
    public const uint LKT_FILE_BUFFER_UNIT = 4096;
    /// <summary>
    /// The two key sizes are int, while the sizes above are uint, so these combine with int lengths
    /// and counts without casts.
    /// </summary>
    public const int LKT_ZKEY_ID_LENGTH = 16;
    public const int LKT_ZKEY_PV_LENGTH = 3000;

    // salts and initialisation vectors
    public static readonly string LKT_IV_PHONE_CODE = "LOCKetPhoneCode";
    /// <summary>
    /// Each of the two share IVs is 16 characters long.
    /// </summary>
    public static readonly string LKT_SHARE_CONNECTIONS_IV = "FEDCBA9876543210";
    public static readonly string LKT_SHARE_FIELD_IV = "0123456789ABCDEF";

    // server fields
    public static readonly string LKT_SERVER_FIELD_COOKIE = "zsid";
    public static readonly string LKT_SERVER_FIELD_LOGIN = "login";
    public static readonly string LKT_SERVER_FIELD_PWD = "pwd";
    public static readonly string LKT_SERVER_FIELD_DEVICEID = "deviceid";
    /// <summary>
    /// "code" is also the value of VDISK_FIELD_AUTHOCODE.
    /// </summary>
    public static readonly string LKT_SERVER_FIELD_DEV_CODE = "code";
    public static readonly string LKT_SERVER_FIELD_PHONE = "phone";
    public static readonly string LKT_SERVER_FIELD_USERNAME = "username";
    public static readonly string LKT_SERVER_FIELD_ID = "id";
    public static readonly string LKT_SERVER_FIELD_UID = "uid";
    public static readonly string LKT_SERVER_FIELD_PK = "pk";
    public static readonly string LKT_SERVER_FIELD_PV = "pv";
    public static readonly string LKT_SERVER_FIELD_PV1_STATUS = "pv1_status";
    public static readonly string LKT_SERVER_FIELD_ZCODE = "zcode";
    /// <summary>
    /// LKT_SERVER_FIELD_PASSCODE and LKT_SERVER_FIELD_ZCODE are both "zcode", so code using either
    /// name sends the same field; changing one alone would split them.
    /// </summary>
    public static readonly string LKT_SERVER_FIELD_PASSCODE = "zcode";
    public static readonly string LKT_SERVER_FIELD_STATUS = "status";
    public static readonly string LKT_SERVER_SERVICE_TYPE = "service_type";
    public static readonly string LKT_SERVER_SERVICE_DUE = "service_due";
    public static readonly string LKT_SERVER_FIELD_USEKEY = "usekey";
    public static readonly string LKT_SERVER_FIELD_URL = "url";
    public static readonly string LKT_SERVER_FIELD_VERSION = "version";
    public static readonly string LKT_SERVER_FIELD_DEV_MODEL = "model";
    public static readonly string LKT_SERVER_FIELD_DEV_OS = "os";
    public static readonly string LKT_SERVER_FIELD_TIME = "time";
    public static readonly string LKT_SERVER_FIELD_TYPE = "type";
    /// <summary>
    /// "zfid" is also the websocket field LKT_WS_FIELD_ZFID, and "fname" below matches
    /// LKT_WS_FIELD_FILENAME.
    /// </summary>
    public static readonly string LKT_SERVER_FIELD_ZFID = "zfid";
    public static readonly string LKT_SERVER_FIELD_CMD = "cmd";
    public static readonly string LKT_SERVER_FIELD_KEY = "key";
    /// <summary>
    /// JSON key names are case-sensitive, so mixed-case names such as "isOwner", "authoType" and
    /// "contactId" must match the server's spelling exactly.
    /// </summary>
    public static readonly string LKT_SERVER_FIELD_ISOWNER = "isOwner";
    public static readonly string LKT_SERVER_FIELD_OWNERID = "ownerId";
    public static readonly string LKT_SERVER_FIELD_EXT = "ext";
    public static readonly string LKT_SERVER_FIELD_FSIZE = "fsize";
    public static readonly string LKT_SERVER_FIELD_FTIME = "ftime";
    public static readonly string LKT_SERVER_FIELD_FNAME = "fname";
    public static readonly string LKT_SERVER_FIELD_HASH = "hash";
    public static readonly string LKT_SERVER_FIELD_LFPA = "lfpa";
    public static readonly string LKT_SERVER_FIELD_AUTHOTYPE = "authoType";
    public static readonly string LKT_SERVER_FIELD_REVID = "revid";
    public static readonly string LKT_SERVER_FIELD_FRNDID = "frndid";
    public static readonly string LKT_SERVER_FIELD_SNAPREAD = "snapread";
    public static readonly string LKT_SERVER_FIELD_AUTHO = "authorizations";
    public static readonly string LKT_SERVER_STATUS_AUTHO = "authorized";
    public static readonly string LKT_SERVER_FIELD_CONTACT = "contact";
    public static readonly string LKT_SERVER_FIELD_CONTACT_ID = "contactId";
    public static readonly string LKT_SERVER_FIELD_ZFROM = "zfrom";
    public static readonly string LKT_SERVER_FIELD_ZTO = "zto";
    public static readonly string LKT_SERVER_FIELD_COMMENT = "comment";
    public static readonly string LKT_SERVER_FIELD_ACCESSCODE = "accessCode";
    public static readonly string LKT_SERVER_FIELD_COPYREF = "copyRef";
    public static readonly string LKT_SERVER_FIELD_PAIRID = "pairId";
    public static readonly string LKT_SERVER_FIELD_ISPRIVATE = "isPrivate";
    public static readonly string LKT_SERVER_FIELD_ISTEMP = "isTemp";
    public static readonly string LKT_SERVER_FIELD_INVITE = "invite";
    public static readonly string LKT_SERVER_FIELD_EVENT = "event";
    public static readonly string LKT_SERVER_FIELD_EVENTS = "events";
    public static readonly string LKT_SERVER_FIELD_IN = "in";
    public static readonly string LKT_SERVER_FIELD_OUT = "out";
    public static readonly string LKT_SERVER_FIELD_UNREAD = "unread";
    public static readonly string LKT_SERVER_FIELD_HASREAD = "hasRead";
    public static readonly string LKT_SERVER_FIELD_STATE = "state";
    /// <summary>
    /// An == comparison with this value is case-sensitive, so "ok" would not equal it.
    /// </summary>
    public static readonly string LKT_SERVER_STATUS_OK = "OK";
    public static readonly string LKT_SERVER_FIELD_COUNT = "count";
    public static readonly string LKT_SERVER_FIELD_HISTORY = "history";
    public static readonly string LKT_SHARE_CONNECTIONS = "connections";
    public static readonly string LKT_SHARE_CREDENTIALS = "credentials";
    public static readonly string LKT_RESET_OLD_PWD = "old_password";
    /// <summary>
    /// LKT_RESET_NEW_PWD and LKT_RESET_NEW_PAWD are both "new_password"; the PSD pair names the
    /// "zcode" reset fields instead.
    /// </summary>
    public static readonly string LKT_RESET_NEW_PWD = "new_password";
    public static readonly string LKT_RESET_NEW_PAWD = "new_password";
    public static readonly string LKT_RESET_OLD_PSD = "old_zcode";
    public static readonly string LKT_RESET_NEW_PSD = "new_zcode";

    // websocket events
    public static readonly string LKT_WS_TYPE = "type";
    /// <summary>
    /// LKT_WS_EVENTS equals LKT_SERVER_FIELD_EVENTS, and LKT_WS_EVENTS_COUNT equals
    /// LKT_SERVER_FIELD_COUNT.
    /// </summary>
    public static readonly string LKT_WS_EVENTS = "events";
    public static readonly string LKT_WS_EVENTS_COUNT = "count";
    public static readonly string LKT_WS_EVENT_AUTHORIZE = "authorize";
    /// <summary>
    /// Device OS values, all lowercase.
    /// </summary>
    public static readonly string LKT_WS_EVENT_OS_WINDOWS = "windows";
    public static readonly string LKT_WS_EVENT_OS_ANDROID = "android";
    public static readonly string LKT_WS_EVENT_OS_IPHONE = "iphone";
    public static readonly string LKT_WS_FIELD_ZFID = "zfid";
    public static readonly string LKT_WS_FIELD_FILENAME = "fname";
    public static readonly string LKT_WS_FIELD_TIME = "time";
    public static readonly string LKT_WS_FIELD_HASREAD = "hasRead";
    public static readonly string LKT_WS_FIELD_CONTACT = "contact";
    public static readonly string LKT_WS_FIELD_CONTACTID = "contactId";

    // cloud disk
    public static readonly string LKT_VDISK_APPKEY = "locket-client";
    public static readonly string LKT_VDISK_APPSEC = "locket-secret";
    /// <summary>
    /// These are the OAuth 2.0 parameter names used in token and authorization requests.
    /// </summary>
    public static readonly string VDISK_FIELD_ACCESSTOKEN = "access_token";
    public static readonly string VDISK_FIELD_REFACCTOKEN = "refresh_token";
    /// <summary>
    /// VDISK_FIELD_REFACCTOKEN and VDISK_FIELD_REFRESH are both "refresh_token", which in OAuth 2.0
    /// is both a response field and a grant_type value.
    /// </summary>
    public static readonly string VDISK_FIELD_REFRESH = "refresh_token";
    public static readonly string VDISK_FIELD_GRANTTYPE = "grant_type";
    /// <summary>
    /// Despite the FIELD prefix, "authorization_code" is a grant_type value in OAuth 2.0 rather
    /// than a parameter name.
    /// </summary>
    public static readonly string VDISK_FIELD_GRANTCODE = "authorization_code";
    public static readonly string VDISK_FIELD_CLIENTID = "client_id";
    public static readonly string VDISK_FIELD_CLIENTSEC = "client_secret";
    public static readonly string VDISK_FIELD_CALLBACKURL = "redirect_uri";
    public static readonly string VDISK_FIELD_AUTHOCODE = "code";
    public static readonly string VDISK_FIELD_COPYREF = "copy_ref";
    public static readonly string VDISK_FIELD_FROMCOPYREF = "from_copy_ref";
    public static readonly string VDISK_FIELD_ACCESSCODE = "access_code";
    public static readonly string VDISK_FIELD_APPKEY = "app_key";
    public static readonly string VDISK_FIELD_COOPKEY = "coop_key";
    /// <summary>
    /// The addresses are properties, not fields, so each read builds the string again from the
    /// current server setting; a changed server applies to the next read without a restart.
    /// </summary>
    public static string LKT_VDISK_APPURL { get { return VDiskUrl("/vdisk/callback"); } }
    public static string VDISK_URL_AUTHORIZE { get { return VDiskUrl("/vdisk/oauth2/authorize"); } }
    public static string VDISK_URL_ACCTOKEN { get { return VDiskUrl("/vdisk/oauth2/access_token"); } }
    public static string VDISK_URL_USER_INFO { get { return VDiskUrl("/vdisk/account/info"); } }
    /// <summary>
    /// These paths end in '/', so text appended to them becomes the final segment; for example,
    /// "a.txt" appended to the metadata address gives ".../vdisk/metadata/a.txt".
    /// </summary>
    public static string VDISK_URL_GET_FILE_INFO { get { return VDiskUrl("/vdisk/metadata/"); } }
    public static string VDISK_URL_COPYREF { get { return VDiskUrl("/vdisk/copy_ref/"); } }
    public static string VDISK_URL_SHARE { get { return VDiskUrl("/vdisk/shares"); } }
    public static string VDISK_URL_PRIVATE_ACCCODE { get { return VDiskUrl("/vdisk/access_code"); } }
    public static string VDISK_URL_PRIVATE_URL { get { return VDiskUrl("/vdisk/media"); } }
    public static string VDISK_URL_UPLOAD { get { return VDiskUrl("/vdisk/files_put/"); } }

    /// <summary>
    /// Trailing slashes are trimmed from the server value first, so "S/" and "S" both give
    /// "S/vdisk/callback" for the callback path, and a value with several trailing slashes loses
    /// all of them.
    /// </summary>
    private static string VDiskUrl(string path)
    {
      return LocketDataCenter.Instance.IniReader.GetFieldValue(LKT_INI_SETTINGS, LKT_INI_SERVER).TrimEnd('/') + path;
    }

    /// <summary>
    /// The path of the encrypted file made from a plain file: the plain path with ".lkt" appended.
    /// </summary>
    public static string Convert2LktFile(string path)
    {
      // There is no check for an existing suffix: "report.docx" gives "report.docx.lkt", "a.lkt"
      // gives "a.lkt.lkt", and a null path gives ".lkt" because concatenation treats null as
      // empty.
      return path + ".lkt";
    }
  }
}
