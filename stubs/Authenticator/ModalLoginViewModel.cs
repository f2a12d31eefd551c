// Stands in for the Authenticator library's login modal view model (the sign-in service itself is not rebuilt).
using CommunityToolkit.Mvvm.Input;
using UI_WPF.Services;

namespace Authenticator.Components
{
    /// <summary>
    /// The view model of the login modal that NavigationModalService opens over the page. It signs
    /// nobody in: continuing only closes the modal, and generating still needs a licence.
    /// </summary>
    public class ModalLoginViewModel : UI_WPF.ViewModel.ViewModelBase
    {
        public ModalLoginViewModel(NavigationModalService navigationModalService)
        {
            Name = "ModalLogin";
            ContinueWithoutSigningInCommand = new RelayCommand(navigationModalService.CloseModal);
        }

        public IRelayCommand ContinueWithoutSigningInCommand { get; }
    }
}
