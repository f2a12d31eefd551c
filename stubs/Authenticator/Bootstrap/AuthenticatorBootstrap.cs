// Stands in for the Authenticator library's host set-up (AuthenticatorConnector.Bootstrap).
using Authenticator.Components;
using Connector.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AuthenticatorConnector.Bootstrap
{
    public static class AuthenticatorBootstrap
    {
        /// <summary>
        /// Registers the sign-in service and the login modal's view model. The flag (App passes
        /// false) changes nothing in this stand-in.
        /// </summary>
        public static IHostBuilder ConfigureAuthenticatorBuilder(IHostBuilder builder, bool option)
        {
            return builder.ConfigureServices(services =>
            {
                services.AddSingleton<IAuthenticationService, Authenticator.AuthenticationService>();
                services.AddTransient<ModalLoginViewModel>();
            });
        }
    }
}
