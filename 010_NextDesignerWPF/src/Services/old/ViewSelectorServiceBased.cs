/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
using UI_WPF.ViewModel;
using UI_WPF.Containers;

namespace NextDesignerWPF.Services.old
{
    public class ViewSelectorServiceBased
    {
        public ViewSelectorServiceBased()
        {
            
        }

        
        
    }
    
}
