// Stands in for the Authenticator library's login modal view.
using System.Windows.Controls;

namespace Authenticator.Components
{
    /// <summary>
    /// The view of ModalLoginViewModel: the login modal's title and text and a button that closes it; there is no sign-in.
    /// </summary>
    public partial class ModalLogin : UserControl
    {
        public ModalLogin()
        {
            InitializeComponent();
        }
    }
}
