/*
 * Keeps a single current disposable view model and manages its replacement. Assigning
 * CurrentViewModel raises CurrentViewModelAboutToChange with the outgoing model, then disposes it
 * unless the same instance is assigned again. It then stores the new value under _sync and raises
 * CurrentViewModelChanged. Close assigns default, which clears the current model.
 */
using System;


namespace NextDesignerWPF.Repositories
{
    public class ViewModelRepository<TViewModel> where TViewModel : IDisposable
    {
        /// <summary>
        /// Guards _currentViewModel itself, while the setter runs events and Dispose outside this
        /// lock.
        /// </summary>
        public object _sync = new object();

        private TViewModel _currentViewModel;

        public ViewModelRepository()
        {
        }

        public class CurrentViewModelAboutToChangeArgs : EventArgs
        {
            private TViewModel _data;

            public CurrentViewModelAboutToChangeArgs(TViewModel _myData)
            {
                _data = _myData;
            }

            public TViewModel Data
            {
                get
                {
                    return _data;
                }
            }
        }

        public delegate void CurrentViewModelAboutToChangeHandler(object sender, CurrentViewModelAboutToChangeArgs args);

        public event Action CurrentViewModelChanged;

        public event CurrentViewModelAboutToChangeHandler CurrentViewModelAboutToChange;

        public bool IsOpen
        {
            get { return CurrentViewModel != null; }
        }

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
                // Raised before disposal, so handlers still receive the outgoing model while it is
                // usable.
                CurrentViewModelAboutToChange?.Invoke(this, new CurrentViewModelAboutToChangeArgs(_currentViewModel));

                //dispose previous current view model, unless the same instance is set again
                if (_currentViewModel != null && !ReferenceEquals(_currentViewModel, value))
                    _currentViewModel.Dispose();

                lock (_sync)
                {
                    _currentViewModel = value;
                }

                CurrentViewModelChanged?.Invoke();
            }
        }

        //closes the view
        public void Close()
        {
            lock (_sync)
            {
                // C# locks are reentrant, so the setter's lock on _sync succeeds inside this one.
                CurrentViewModel = default(TViewModel);
            }
        }
    }
}
