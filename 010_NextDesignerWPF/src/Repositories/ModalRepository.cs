/*
 * Keeps at most one current modal view model of type ViewModelBase.
 */
using NextDesignerWPF.ViewModel;


namespace NextDesignerWPF.Repositories
{
    public class ModalRepository : ViewModelRepository<ViewModelBase>
    {
        public ModalRepository() : base()
        {
        }
    }
}
