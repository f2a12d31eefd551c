// Stands in for the Authenticator library's sign-in service: there is no sign-in here, so the user is never authenticated.
using System.Threading.Tasks;
using Connector.Interfaces;

namespace Authenticator
{
    /// <summary>
    /// Signed out for good: Configure and Logout complete, GetIsAuthenticated is false and
    /// GetToken gives no token.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        public Task Configure() => Task.CompletedTask;

        public bool GetIsAuthenticated() => false;

        public Task<string> GetToken() => Task.FromResult<string>(null);

        public Task Logout(object parameter) => Task.CompletedTask;
    }
}
