/*
 * Specializes the view-model container to PageViewModelBase instances and adds no members of its
 * own.
 */
using UI_WPF.ViewModel;

namespace UI_WPF.Containers
{
    public class PageContainer : ViewModelContainer<PageViewModelBase>
    {
    }
}
