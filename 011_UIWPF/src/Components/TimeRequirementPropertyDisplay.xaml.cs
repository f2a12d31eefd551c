/*
 * Edits a list of TimeRequirement objects through a TimeRequirementsComponentViewModel and writes
 * the edits back into that same list. Setting Property, or loading the control, builds a fresh
 * view model around the list and subscribes OnElementChanged to its ElementChanged event. Each
 * event then makes UpdateProperty clear the list and refill it from GetData, so the caller's list
 * instance is changed in place and not replaced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NextDesignerElements;

namespace UI_WPF.Components
{
    /// <summary>
    /// Interaction logic for TimeRequirementPropertyDisplay.xaml
    /// </summary>
    public partial class TimeRequirementPropertyDisplay : UserControl
    {
        /// <summary>
        /// This default instance is created once at registration and is shared by every control
        /// that has not set its own view model.
        /// </summary>
        public static readonly DependencyProperty ComponentViewModelProperty =
            DependencyProperty.Register
             (
                "ComponentViewModel",
                typeof(TimeRequirementsComponentViewModel),
                typeof(TimeRequirementPropertyDisplay),
                new PropertyMetadata(new TimeRequirementsComponentViewModel())
        );


        /// <summary>
        /// One empty list likewise serves as the shared default.
        /// </summary>
        public static readonly DependencyProperty PropertyProperty =
        DependencyProperty.Register
        (
            "Property",
            typeof(List<TimeRequirement>),
            typeof(TimeRequirementPropertyDisplay),
            new PropertyMetadata(new List<TimeRequirement>(), OnPropertyChangedCallBack)
        );

        public TimeRequirementsComponentViewModel ComponentViewModel
        {
            get { return (TimeRequirementsComponentViewModel)GetValue(ComponentViewModelProperty); }
            set { SetValue(ComponentViewModelProperty, value); }
        }

        public List<TimeRequirement> Property
        {
            get { return (List<TimeRequirement>)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        private static void OnPropertyChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var UserControl = sender as TimeRequirementPropertyDisplay;
            // A null list leaves the current view model in place.
            if (e.NewValue != null)
            {
                // Assigning the same reference raises no further change, so the callback does not
                // recurse.
                UserControl.Property = e.NewValue as List<TimeRequirement>;
                TimeRequirementsComponentViewModel ViewModel = new TimeRequirementsComponentViewModel(UserControl.Property);
                ViewModel.ElementChanged += UserControl.OnElementChanged;
                UserControl.ComponentViewModel = ViewModel;
            }
        }

        public void OnElementChanged(object sender, EventArgs e)
        {
            this.UpdateProperty();
        }

        
        public TimeRequirementPropertyDisplay()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.OnDataContextChanged;
            // Loaded can fire each time the control enters the visual tree, and every run replaces
            // the view model, including one built by the property callback.
            this.Loaded += this.LoadProperty;


        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            return;
        }

        private void LoadProperty (object sender, EventArgs e)
        {
            
            var UserControl = sender as TimeRequirementPropertyDisplay;
            if (UserControl.Property != null)
            {
                TimeRequirementsComponentViewModel ViewModel = new TimeRequirementsComponentViewModel(UserControl.Property, OnElementChanged);
                ViewModel.ElementChanged += this.OnElementChanged;
                UserControl.ComponentViewModel = ViewModel;
            }
            else
            {
                // Edits still raise ElementChanged here, but UpdateProperty does nothing while
                // Property is null.
                TimeRequirementsComponentViewModel ViewModel = new TimeRequirementsComponentViewModel();
                ViewModel.ElementChanged += this.OnElementChanged;
                UserControl.ComponentViewModel = ViewModel;
            }
        }

        private void UpdateProperty()
        {
            
            if (this.ComponentViewModel != null && this.Property != null)
            {
                // Clearing first leaves the list holding exactly what GetData returns, in that
                // order.
                this.Property.Clear();
                foreach (TimeRequirement ElementVm in this.ComponentViewModel.GetData())
                {
                    this.Property.Add(ElementVm);
                } 
            }
        }

    }
}
