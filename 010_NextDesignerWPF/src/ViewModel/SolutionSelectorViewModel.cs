/*
 * Tracks which generated solution is selected and lets the next and previous commands step through
 * the solutions, wrapping at either end. Writes to SelectedItemIndex go through SetItemIndex,
 * which keeps the index inside the service's GeneratedSolutions range. It then copies the index as
 * text into the observable SelectedSolutionIndex. Both commands show a dialog instead of stepping
 * when the service reports no solutions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Connector.Interfaces;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;
using System;
using System.Windows.Input;

namespace NextDesignerWPF.ViewModel
{
    [ObservableObject]
    public partial class SolutionSelectorViewModel : IDisposable
    {

        private INextDesignerGeneratorService _nextDesinger { get; set; }

        private IDialogService _dialog;

        public ICommand UpdateGrid { get; set; }

        [ObservableProperty]
        BuildingMassesGroup _selectedSolution;

        [ObservableProperty]
        string _selectedSolutionIndex;


        private int _selectedItemIndex { get; set; }

        public int SelectedItemIndex
        {
            get
            {
                return _selectedItemIndex;
            }
            set
            {
                // Setting the property always wraps: with 3 solutions, assigning 3 gives 0 and
                // assigning -1 gives 2.
                SetItemIndex(true, value);
            }
        }

        public SolutionSelectorViewModel(INextDesignerGeneratorService nextDesignerService, IDialogService dialog)
        {
            _nextDesinger = nextDesignerService;
            _dialog = dialog;


        }

        /// <summary>
        /// With cycle true, out-of-range values wrap to the opposite end; with cycle false they
        /// clamp to the nearest end, so with 3 solutions a value of 5 becomes 2.
        /// </summary>
        public void SetItemIndex(bool cycle, int value)
        {

            if (cycle)
            {
                if (value > _nextDesinger.GeneratedSolutions.Count - 1)
                {
                    _selectedItemIndex = 0;
                    SelectedSolutionIndex = _selectedItemIndex.ToString();
                    return;
                }

                if (value < 0)
                {
                    _selectedItemIndex = _nextDesinger.GeneratedSolutions.Count - 1;
                    SelectedSolutionIndex = _selectedItemIndex.ToString();
                    return;
                }

            }
            else
            {

                if (value > _nextDesinger.GeneratedSolutions.Count - 1)
                {
                    _selectedItemIndex = _nextDesinger.GeneratedSolutions.Count - 1;
                    SelectedSolutionIndex = _selectedItemIndex.ToString();
                    return;
                }

                if (value < 0)
                {
                    _selectedItemIndex = 0;
                    SelectedSolutionIndex = _selectedItemIndex.ToString();
                    return;
                }

            }

            // Every path updates SelectedSolutionIndex as well, so bindings on the text see each
            // change.
            _selectedItemIndex = value;
            SelectedSolutionIndex = _selectedItemIndex.ToString();

        }


        [RelayCommand]
        public void NextItem()
        {

            // Stops stepping when the service has no generated solutions.
            if (!_nextDesinger.HasSolutions)
            {
                _dialog.ShowDialog("Generate Solutions First", "No Generations");
                return;
            }

            // Goes through the wrapping setter, so stepping past the last solution returns to the
            // first.
            SelectedItemIndex = SelectedItemIndex + 1;

        }

        [RelayCommand]
        public void PreviousItem()
        {
            if (!_nextDesinger.HasSolutions)
            {
                _dialog.ShowDialog("Generate Solutions First", "No Generations");
                return;
            }

            SelectedItemIndex = SelectedItemIndex - 1;

        }


        /// <summary>
        /// The body is empty.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
