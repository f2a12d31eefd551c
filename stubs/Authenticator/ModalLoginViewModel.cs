// Stands in for the Authenticator library's login modal view model (the sign-in service itself is not rebuilt).
namespace Authenticator.Components
{
    /// <summary>
    /// The view model of the login modal that NavigationModalService opens over the page.
    /// </summary>
    public class ModalLoginViewModel : UI_WPF.ViewModel.ViewModelBase
    {
        public ModalLoginViewModel()
        {
            Name = "ModalLogin";
        }
    }
}
