using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// An ObservableCollection whose change notifications can be held off: while suspended nothing
    /// is raised, and resuming raises one Reset.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suspendCollectionChangeNotification;

        public void AddRange(IEnumerable<T> items)
        {
            SuspendCollectionChangeNotification();
            foreach (var item in items)
                Add(item);
            ResumeCollectionChangeNotification();
        }

        public void SuspendCollectionChangeNotification()
        {
            _suspendCollectionChangeNotification = true;
        }

        public void ResumeCollectionChangeNotification()
        {
            _suspendCollectionChangeNotification = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspendCollectionChangeNotification)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_suspendCollectionChangeNotification)
                base.OnPropertyChanged(e);
        }
    }
}
