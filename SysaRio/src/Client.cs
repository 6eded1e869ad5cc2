/*
 * Posts installation arguments as JSON to a fixed base address with an authorization header,
 * blocking until the response arrives. Failures become exceptions by kind: transport errors,
 * non-success status codes, or anything else. Dispose releases the underlying HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SysaRio
{
    public class Client : IDisposable
    {
        private readonly HttpClient _client;

        public Client()
        {
            var httpClientHandler = new WebRequestHandler();

            _client = new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(Constants.DrabetiaBaseUri)
            };
        }

        private void AddAuthenticationHeader()
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Constants.DrabetiaAuthenticationSchema, Constants.DrabetiaPassword);
        }

        public void NotifyScInstallationCompleteWithPassword(InstallationArguments arguments)
        {
            try
            {
                // Sets the default header before each request, replacing any earlier value, so
                // every call carries the same credential.
                AddAuthenticationHeader();

                // GetAwaiter().GetResult() blocks the caller and rethrows the original exception
                // rather than an AggregateException, so the catch clauses below see
                // HttpRequestException directly.
                var response = _client.PostAsJsonAsync(Constants.DrabetiaNotifyScInstallationCompleteUri, arguments).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    throw new DrabetiaApiException((int)response.StatusCode, "DRABETIA Api request failed");
                }
            }
            catch (HttpRequestException ex)
            {
                throw new DrabetiaCommunicationException("Unable to contact DRABETIA", ex);
            }
            catch (DrabetiaApiException)
            {
                // Rethrown unchanged so the general Exception clause below does not wrap the
                // status-code error.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while contacting DRABETIA", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && _client != null)
            {
                _client.Dispose();
            }
        }
    }
}
