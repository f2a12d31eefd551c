/*
 * Specializes the view-model container for any ViewModelBase and adds no members of its own.
 */
using UI_WPF.ViewModel;

namespace UI_WPF.Containers
{
    public class ModalContainer : ViewModelContainer<ViewModelBase>
    {
    }
}
