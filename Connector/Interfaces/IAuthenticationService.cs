using System.Threading.Tasks;

namespace Connector.Interfaces
{
    /// <summary>
    /// Signed-in state of the user; Configure runs before the other members are used.
    /// </summary>
    public interface IAuthenticationService
    {
        Task Configure();
        bool GetIsAuthenticated();
        Task<string> GetToken();
        Task Logout(object parameter);
    }
}
