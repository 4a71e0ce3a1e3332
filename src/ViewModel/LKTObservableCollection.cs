/*
 * Raises collection change events on the dispatcher thread of the first handler whose target is a
 * WPF DispatcherObject. This lets a collection that is changed from a worker thread update bound
 * controls.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace LOCKet.ViewModel
{
    public class LKTObservableCollection<T> :ObservableCollection<T>
    {
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                Dispatcher dispatcher = (from NotifyCollectionChangedEventHandler nh 
                                             in CollectionChanged.GetInvocationList()
                                         let dpo = nh.Target as DispatcherObject
                                         where null != dpo 
                                         select dpo.Dispatcher).FirstOrDefault();

                // Invoke blocks the worker until the UI thread has run the re-entered call, which
                // then passes CheckAccess and calls every handler directly. If no handler has a
                // dispatcher object, the handlers run on the calling thread.
                if (dispatcher != null && dispatcher.CheckAccess() == false)
                {
                    dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => OnCollectionChanged(e)));
                }
                else
                {
                    foreach (NotifyCollectionChangedEventHandler nh in CollectionChanged.GetInvocationList())
                        nh.Invoke(this, e);
                }
            }
        }
    }
}
