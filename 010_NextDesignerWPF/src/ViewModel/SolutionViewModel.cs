/*
 * Wraps one SolutionData as a card with a starred flag, a visibility flag and a width. Its open
 * command hands the click back to the handler given by whoever built it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NextDesignerConnector.DataModels;
using System;

namespace NextDesignerWPF.ViewModel
{
    [ObservableObject]
    public partial class SolutionViewModel
    {
        [ObservableProperty]
        private SolutionData _solutionData;

        [ObservableProperty]
        public bool _visable;

        [ObservableProperty]
        public bool _starred;

        private EventHandler _mouseClickHandler;

        [ObservableProperty]
        private double _cardWidth;

        public SolutionViewModel(SolutionData solution, EventHandler handler)
        {
            _mouseClickHandler = handler;

            SolutionData = solution;
            // Starred starts as a copy of IsStar, and UpdateStar flips both together so they stay
            // equal.
            Starred = solution.IsStar;
            Visable = true;
            CardWidth = 250;
        }

        [RelayCommand]
        public void OpenSolution()
        {
            // The view model itself is passed as sender, so a shared handler can tell which card
            // was clicked.
            _mouseClickHandler(this, new EventArgs());
        }

        [RelayCommand]
        public void UpdateStar()
        {
            Starred = !Starred;
            SolutionData.IsStar = !SolutionData.IsStar;
        }
    }
}
