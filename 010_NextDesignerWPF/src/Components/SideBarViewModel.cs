/*
 * Backs the sidebar with a properties panel built from string key/value content, plus a visibility
 * flag, both raising change notifications through generated properties. The argument constructor
 * shows the given content. The parameterless one fills the panel with five fixed news headlines
 * keyed "1" to "5".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerWPF.Components;
using System.Collections.Generic;

namespace NextDesignerWPF.Components
{
    public partial class SideBarViewModel : ComponentViewModel
    {
        [ObservableProperty]
        public ProprtiesPanelViewModel _sideBarPropertiesPanelViewModel;
        [ObservableProperty]
        public bool _isVisable;
        public SideBarViewModel(Dictionary<string, string> sideBarContent)
        {
            SideBarPropertiesPanelViewModel = new ProprtiesPanelViewModel(sideBarContent);
        }
        public SideBarViewModel()
        {
            // The panel starts empty and SetFakeNewsFeed then replaces it, so the property is set
            // twice during construction.
            SideBarPropertiesPanelViewModel = new ProprtiesPanelViewModel(new Dictionary<string, string>());
            SetFakeNewsFeed();
        }

        /// <summary>
        /// Each call builds a new dictionary and assigns a new panel view model, replacing the
        /// previous content rather than appending to it.
        /// </summary>
        public void SetFakeNewsFeed()
        {
            Dictionary<string, string> sideBarContent = new Dictionary<string, string>();

            sideBarContent.Add("1", "NextDesigner's User Base Surpasses One Million Architects Worldwide");

            sideBarContent.Add("2", "NextDesigner Partners with Top Engineering Firms to Enhance Structural Analysis Capabilities");

            sideBarContent.Add("3", "NextDesigner Introduces \"Design Showcase\" Feature to Inspire Creativity");

            sideBarContent.Add("4", "NextDesigner Collaborates with Environmental Experts to Integrate Sustainable Design Solutions");

            sideBarContent.Add("5", "NextDesigner Announces International Design Competition with Lucrative Prizes");

            SideBarPropertiesPanelViewModel = new ProprtiesPanelViewModel(sideBarContent);
        }
    }
}
