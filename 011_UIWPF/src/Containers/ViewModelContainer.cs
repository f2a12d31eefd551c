/*
 * Holds one current view model for a view to display and switches it under a shared lock.
 * Assigning CurrentViewModel first raises CurrentViewModelAboutToChange with the outgoing
 * instance. It then disposes that instance unless the same one is assigned again, stores the new
 * value under _sync and finally raises CurrentViewModelChanged. Close assigns the default value,
 * after which IsOpen reports false.
 */
using System;
using UI_WPF.ViewModel;

namespace UI_WPF.Containers
{
    public class ViewModelContainer : ViewModelContainer<ViewModelBase>
    {
    }

    /// <summary>
    /// The IDisposable constraint lets the setter dispose a view model once it is replaced.
    /// </summary>
    public class ViewModelContainer<TViewModel> where TViewModel : IDisposable
    {
        public class CurrentViewModelAboutToChangeArgs : EventArgs
        {
            private TViewModel _data;

            public CurrentViewModelAboutToChangeArgs(TViewModel _myData)
            {
                _data = _myData;
            }

            public TViewModel Data
            {
                get { return _data; }
            }
        }

        public delegate void CurrentViewModelAboutToChangeHandler(object sender, CurrentViewModelAboutToChangeArgs args);

        public event Action CurrentViewModelChanged;
        public event CurrentViewModelAboutToChangeHandler CurrentViewModelAboutToChange;

        private TViewModel _currentViewModel;
        public object _sync = new object();

        public bool IsOpen => CurrentViewModel != null;

        public TViewModel CurrentViewModel
        {
            get
            {
                lock (_sync)
                {
                    return _currentViewModel;
                }
            }

            set
            {
                
                // Handlers get the outgoing view model, which is null on the first assignment and
                // not yet disposed.
                if (CurrentViewModelAboutToChange != null)
                    CurrentViewModelAboutToChange(this, new CurrentViewModelAboutToChangeArgs(_currentViewModel));

                // Dispose runs outside the lock; setting the same instance again does not dispose it.
                if (_currentViewModel != null && !ReferenceEquals(_currentViewModel, value))
                    _currentViewModel.Dispose();

                lock (_sync)
                {
                    _currentViewModel = value;
                }

                if (CurrentViewModelChanged != null)
                    CurrentViewModelChanged();
            }
        }

        public void Close()
        {
            // Close holds _sync across the whole setter, including handlers and Dispose; the
            // setter's own lock re-enters because Monitor locks are reentrant on one thread.
            lock (_sync)
            {
                CurrentViewModel = default(TViewModel);
            }
        }
    }
}
