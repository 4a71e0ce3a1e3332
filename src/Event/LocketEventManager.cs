/*
 * Relays notifications from the LocketNotification singleton to subscribers registered by name.
 * The constructor hooks every notification event, so each manager instance relays all of them.
 * Subscribers sit in a dictionary keyed by upper-cased name, guarded by a reader/writer lock. Each
 * handler copies the subscriber set under the read lock and then calls the matching ILocketEvent
 * method on every copied subscriber outside the lock. Because of that copy, a subscriber may
 * subscribe or unsubscribe from inside a callback without changing the loop in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LOCKet.Model;
 

namespace LOCKet.Event
{
    public class LocketEventManager
    {
        private Dictionary<string, ILocketEvent> mDicSubscriber;
        /// <summary>
        /// Each instance has its own lock, made by the constructor, guarding its own dictionary.
        /// </summary>
        private ReaderWriterLock rwl;

        public LocketEventManager()
        {
            mDicSubscriber = new Dictionary<string, ILocketEvent>();
            rwl = new ReaderWriterLock();
            LocketNotification.Instance.SignOutEvent += new LocketNotification.SignOutDelegate(Instance_SignOutEvent);
            LocketNotification.Instance.KickOutInEvent += new LocketNotification.KickOutDelegate(Instance_KickOutInEvent);
            LocketNotification.Instance.DistanceSignInEvent += new LocketNotification.DistanceSignInDelegate(Instance_DistanceSignInEvent);
            LocketNotification.Instance.SignInEvent += new LocketNotification.SignInDelegate(Instance_SignInEvent);
            LocketNotification.Instance.PassAuthenticationEvent += new LocketNotification.ConfirmAuthoDelegate(Instance_PassAuthenticationEvent);
            LocketNotification.Instance.ShareFileEvent +=new LocketNotification.ShareFileDelegate(Instance_ShareFileEvent);
            LocketNotification.Instance.BindCloudEvent+=new LocketNotification.BindCloudDelegate(Instance_BindCloudEvent);
            LocketNotification.Instance.RemoveCloudEvent += new LocketNotification.RemoveCloudDelegate(Instance_RemoveCloudEvent);
        }

        public void SubscribeEvent(string subscriberName, ILocketEvent subscriber)
        {
            // Waits up to 3600000 ms, one hour, for the lock; if that runs out, ReaderWriterLock
            // throws and the dictionary is left unchanged.
            rwl.AcquireWriterLock(3600000);
            // Upper-casing uses the current culture, so "main" and "Main" name the same
            // subscriber.
            string subName = subscriberName.ToUpper();
            // Subscribing again under an existing name replaces the earlier subscriber instead of
            // failing on the duplicate key.
            if (mDicSubscriber.ContainsKey(subName))
            {
                mDicSubscriber.Remove(subName);
            }
            mDicSubscriber.Add(subName, subscriber);

            rwl.ReleaseWriterLock();
        }

        public void UnSubscribeEvent(string subscriberName)
        {
            rwl.AcquireWriterLock(3600000);
            string subName = subscriberName.ToUpper();
            // Unsubscribing a name that was never registered does nothing.
            if (mDicSubscriber.ContainsKey(subName))
            {
                mDicSubscriber.Remove(subName);
            }
            rwl.ReleaseWriterLock();
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can iterate it while other threads change the real
        /// dictionary.
        /// </summary>
        private Dictionary<string, ILocketEvent> GetSubscribers()
        {
            Dictionary<string, ILocketEvent> dicNew = new Dictionary<string, ILocketEvent>();
            rwl.AcquireReaderLock(3600000);
            foreach (KeyValuePair<string, ILocketEvent> kv in mDicSubscriber)
            {
                dicNew.Add(kv.Key, kv.Value);
            }
            rwl.ReleaseReaderLock();
            return dicNew;
        }

        private void Instance_DistanceSignInEvent(string distance)
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            // If a subscriber throws, the rest of the snapshot is skipped and the exception goes
            // back to whoever raised the notification.
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnDistanceSignedIn(distance);
            }
        }

        private void Instance_KickOutInEvent()
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnKickOut();
            }
        }

        private void Instance_SignOutEvent()
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnSignedOut();
            }
        }

        /// <summary>
        /// Runs two passes, so every subscriber finishes OnSignedIn before any subscriber gets
        /// OnInitializeCompleted.
        /// </summary>
        private void Instance_SignInEvent()
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnSignedIn();
            }
            // The snapshot is taken again, so a subscriber added during an OnSignedIn call also
            // receives OnInitializeCompleted.
            dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnInitializeCompleted();
            }
        }

        private void Instance_PassAuthenticationEvent(string fileid)
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnPassAuthentication(fileid);
            }
        }

        private void Instance_ShareFileEvent(LocketShareEvent shareEvent)
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnReceivedShareFile(shareEvent);
            }
        }

        private void Instance_BindCloudEvent()
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnBindedCloudDisk();
            }
        }

        private void Instance_RemoveCloudEvent()
        {
            Dictionary<string, ILocketEvent> dicNew = GetSubscribers();
            foreach (KeyValuePair<string, ILocketEvent> kv in dicNew)
            {
                kv.Value.OnRemovedCloudDisk();
            }
        }
    }
}
