/*
 * Base of the view models: raises PropertyChanging and PropertyChanged for a named property and
 * carries a display name.
 */
using System;
using System.ComponentModel;

namespace LOCKet
{
    [Serializable]
    public abstract class ViewModelBase : INotifyPropertyChanged, INotifyPropertyChanging
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Name shown for this object in the user interface.
        /// </summary>
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// Raises PropertyChanged for the property after its value has changed.
        /// </summary>
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanging for the property before its value changes.
        /// </summary>
        protected void RaisePropertyChangingEvent(string propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }
    }
}
