/*
 * Grants or revokes file access for a list of contacts on a background thread. CreateAuthoTask
 * stores the file id, contacts, callback and keys in fields, then starts WorkThread on a copy of
 * the task, so a second call before the first finishes leaves the first worker's values alone. For
 * each contact, the callback reports whether access was being added and whether the server call
 * succeeded.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace LOCKet.Task
{
    public class LocketAuthorizationTask
    {
        private string _filekey;
        private string _fileId;
        private List<LocketContact> _friendList;
        public delegate void TaskStatusDelegate(LocketContact friend, bool isAutho, bool result, LKT_ERROR error);
        private TaskStatusDelegate _callback;
        private string _privatekey;

        public LocketAuthorizationTask()
        {
            _friendList = null;
            _callback = null;
        }

        public void CreateAuthoTask(string fileid, List<LocketContact> friend, TaskStatusDelegate callback, string pv, string filekey)
        {
            _privatekey = pv;
            _friendList = friend;
            _callback = callback;
            _fileId = fileid;
            _filekey = filekey;
            Thread task = new Thread(((LocketAuthorizationTask)MemberwiseClone()).WorkThread) { IsBackground = true };
            task.Start();
        }

        private void WorkThread()
        {
            bool result = false;
            LKT_ERROR error = LKT_ERROR.E_OK;
            byte[] b1 = System.Text.Encoding.UTF8.GetBytes(_filekey);
            byte[] b2 = System.Text.Encoding.UTF8.GetBytes(_privatekey);

            // The file key is decrypted once with the private key, then re-encrypted per contact
            // with that contact's public key, so each contact receives its own copy.
            string plainFileKey = LocketCryptor.RSADecryptFileKeyWithPrivateKey(_filekey, _privatekey);
            foreach (LocketContact friend in _friendList)
            {
                friend.IsUpdating = true;
                string filekey = LocketCryptor.RSAEncryptFilekeyWithPublicKey(plainFileKey, friend.PublicKey);
                bool isadd = true;
                AuthoTypeEnum authemode = (AuthoTypeEnum)friend.Permission;
                switch (authemode)
                {
                    case AuthoTypeEnum.ReadOnly:
                    case AuthoTypeEnum.ReadOnce:
                    case AuthoTypeEnum.Full:
                        result = LocketDataCenter.Instance.Server.AuthorizeFriend(_fileId, friend.FriendId, filekey, (AuthoTypeEnum)friend.Permission);
                        break;
                    // None revokes access, and isadd becomes false so the callback can tell a
                    // revoke from a grant.
                    case AuthoTypeEnum.None:
                        isadd = false;
                        result = LocketDataCenter.Instance.Server.UnAuthorizeFriend(_fileId, friend.FriendId, friend.IsCancelSnap);
                        break;
                }

                if (null != _callback)
                    _callback(friend, isadd, result, error);
            }
            // This clears the caller's own list, because the field holds the same reference that
            // was passed in.
            _friendList.Clear();
            return;
        }
    }
}
