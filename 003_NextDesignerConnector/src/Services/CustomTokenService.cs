/*
 * Exchanges an ID token for a custom token by posting it as JSON to the configured API's
 * generateCustomToken endpoint and reading the customToken field from the reply. Every failure,
 * including a non-success status, goes to the exception handler and comes back as an empty string.
 * Callers must therefore test for an empty result rather than catch.
 */
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NextDesignerConnector.Services
{
    public class CustomTokenService
    {
        private readonly HttpClient _httpClient;
        private readonly CustomSettings _appSettings;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly ILogger<CustomTokenService> _logger;
        private readonly IAuthenticationService _authenticationService;
        public CustomTokenService(HttpClient httpClient, IAuthenticationService authenticationService,  IOptions<CustomSettings> appSettings, IExceptionHandler exceptionHandler, ILogger<CustomTokenService> logger)
        {
            _authenticationService = authenticationService;
            _httpClient = httpClient;
            _appSettings = appSettings.Value;
            _logger = logger;
            _exceptionHandler = exceptionHandler;
        }

        public async Task<string> CreateCustomTokenAsync(String idToken)
        {
            try
            {
                // ApiURL is joined by plain concatenation, so it must end with a slash; a base
                // ending in "/api/" gives ".../api/generateCustomToken".
                var reqUri = this._appSettings.ApiURL + "generateCustomToken";
                var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(new {IdToken =  idToken}),
                                                Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(reqUri, content);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Błąd przy wymianie tokena na backendzie");
                }

                using var responseStream = await response.Content.ReadAsStreamAsync();
                using var responseJson = await JsonDocument.ParseAsync(responseStream);

                _logger.LogInformation("Got token");
                // GetProperty throws when the reply has no customToken field, which lands in the
                // catch below; GetString returns null if the field is a JSON null.
                var customToken = responseJson.RootElement.GetProperty("customToken").GetString();
                return customToken;
            }
            catch (Exception ex)
            {
                _exceptionHandler.HandleException(ex, true);
                return string.Empty;
            }
        }
    }
}
