/*
 * Base class for bindable WPF models. Derived setters call SetProperty, which stores a new value
 * and raises PropertyChanged only when the value differs by the default equality comparer. Helpers
 * run work on the application dispatcher thread and look up application resources.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace PlatinumTools.Models
{
    public abstract class ObservableModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Steps run in this order: store the value, run onChanged, then notify, so handlers see
        /// the new value. Returns false and raises nothing when the value is equal. propertyName
        /// defaults to the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(
            ref T backingStore,
            T value,
            [CallerMemberName] string propertyName = "",
            Action? onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }
            
            backingStore = value;
            onChanged?.Invoke();
            NotifyPropertyChanged(propertyName);

            return true;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// invoke func in UI thread.
        protected void DoOnUiThread(Func<Task> func)
        {
            var dispatcher = Application.Current.Dispatcher;
            // Invoke blocks until func returns. The Task it returns is discarded in both branches,
            // so only the work before its first await is waited for.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(func);
            }
            else
            {
                func();
            }
        }

        /// invoke func in UI thread.
        protected void DoOnUiThread(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            // BeginInvoke queues the action and returns at once, so from a background thread it
            // may run after this method returns. On the UI thread it runs inline.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        protected static T? GetResource<T>(string name) where T : class
        {
            // FindResource throws when no resource has this key. A resource of another type yields
            // null.
            return Application.Current.FindResource(name) as T;
        }
    }
}
