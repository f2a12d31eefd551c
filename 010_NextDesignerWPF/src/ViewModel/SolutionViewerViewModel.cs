/*
 * Holds a bindable, sortable list of SolutionViewModel objects built from SolutionData for a WPF
 * view. The two-argument constructor builds the whole list at once and registers it for
 * cross-thread binding under resultsLock. UpdateSolutions swaps in a new empty list and fills it
 * one item at a time: CreateViewModels builds each view model on a dispatcher, and the nested
 * updater adds it through the dispatcher of the calling thread. The handler from the latest call
 * is stored so that later single additions through UpdateSolution use it too.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerConnector.DataModels;
using NextDesignerGeometry;
using NextDesignerGeometry.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using UI_WPF.Extensions;

namespace NextDesignerWPF.ViewModel
{
    [ObservableObject]
    public partial class SolutionViewerViewModel : IDisposable
    {
        public ICommand UpdateGrid { get; set; }

        private ObservableCollection<ElementScene> _generatedSolutions;

        private ObservableCollectionSortable<SolutionViewModel> _results;

        public ObservableCollection<ElementScene> GeneratedSolutions
        {
            get => _generatedSolutions;
            set => SetProperty(ref _generatedSolutions, value);
        }

        public ObservableCollectionSortable<SolutionViewModel> ResultsViewModels
        {
            get => _results;
            set => SetProperty(ref _results, value);
        }

        /// <summary>
        /// WPF bindings use this lock to reach ResultsViewModels from other threads; only the
        /// collection created by the two-argument constructor is registered with it.
        /// </summary>
        private object resultsLock = new object();
        public SolutionViewerViewModel()
        {
            ResultsViewModels = new ObservableCollectionSortable<SolutionViewModel>();
        }

        EventHandler _handler;

        public SolutionViewerViewModel(IEnumerable<SolutionData> solutions, EventHandler handler)
        {
            // Copies the input into a list, so the sequence is enumerated once before each item is
            // projected to a view model.
            var l = new List<SolutionData>(solutions);
            ResultsViewModels = new ObservableCollectionSortable<SolutionViewModel>(l.Select(x => new SolutionViewModel(x, handler)));
            _handler = handler;

            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(ResultsViewModels, resultsLock);
        }

        public async Task UpdateSolutions(IEnumerable<SolutionData> solutions, EventHandler handler)
        {
            // This only creates a lazy async iterator; no view model is built until the updater
            // below enumerates it.
            var collectionUpdater = CreateViewModels(solutions, handler);
            _handler = handler;
            // A new instance always differs from the old one, so SetProperty raises change
            // notification and bindings move to the empty list before filling begins.
            ResultsViewModels = new ObservableCollectionSortable<SolutionViewModel>();
            var updater = new AsyncObservableCollectionUpdater<SolutionViewModel>(this.ResultsViewModels);
            await updater.StartUpdatingAsync(collectionUpdater);
        }

        public async Task UpdateSolution(SolutionData solution)
        {
            var c = new SolutionViewModel(solution, _handler);
            ResultsViewModels.Add(c);
        }


        /// <summary>
        /// Skips null entries, so the input [a, null, b] yields two view models. The dispatcher is
        /// captured when enumeration starts, and each view model is constructed on it.
        /// </summary>
        public async IAsyncEnumerable<SolutionViewModel> CreateViewModels(IEnumerable<SolutionData> solutions, EventHandler handler)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            foreach (var solution in solutions)
            {
                if (solution == null) continue;
                SolutionViewModel c = null;
                c = await dispatcher.InvokeAsync(() => new SolutionViewModel(solution, handler));
                yield return c;
            }
        }


        public void Dispose()
        {

        }

        /// <summary>
        /// Feeds items from an async sequence into a collection one at a time, adding each on the
        /// dispatcher of the thread that created the updater.
        /// </summary>
        public class AsyncObservableCollectionUpdater<T>
        {
            private ObservableCollection<T> collection;
            private Dispatcher dispatcher;
            private readonly object lockObj = new object();


            public AsyncObservableCollectionUpdater(ObservableCollection<T> collection)
            {
                this.collection = collection;
                this.dispatcher = Dispatcher.CurrentDispatcher;
            }


            public async Task StartUpdatingAsync(IAsyncEnumerable<T> asyncEnumerable)
            {
                await using var asyncEnumerator = asyncEnumerable.GetAsyncEnumerator();
                // Any failure in enumeration or adding is caught here and rethrown after the loop
                // with ExceptionDispatchInfo, which keeps the original stack trace; items added
                // before the failure stay in the collection.
                Exception? exception = null;
                try
                {
                    while (await asyncEnumerator.MoveNextAsync())
                    {
                        var item = asyncEnumerator.Current;
                        await dispatcher.InvokeAsync(() => AddItemToCollection(item));
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (exception is not null)
                    ExceptionDispatchInfo.Capture(exception).Throw();
            }


            private void AddItemToCollection(T item)
            {
                collection.Add(item);
            }
        }
    }
}
