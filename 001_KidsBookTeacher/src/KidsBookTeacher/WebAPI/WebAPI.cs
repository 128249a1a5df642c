using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials;

namespace KidsBook.WebAPI
{
    /// <summary>
    /// A connection to the school's server. The credentials (user name and password hash) are
    /// shared by every connection; the first call of a session trades them for a token.
    /// </summary>
    public class WebAPI : IDisposable
    {
        public static string Username { get; set; }
        public static string Password { get; set; }

        static string _token;

        /// <summary>The server's address, a setting of the phone.</summary>
        public static string ServerURL => Preferences.Get("ServerURL", "");

        readonly HttpClient _client;

        public IWebAPI getAPI { get; }

        public WebAPI()
        {
            _client = new HttpClient(new TokenHandler { InnerHandler = new HttpClientHandler() }) { BaseAddress = new Uri(ServerURL) };
            getAPI = RestService.For<IWebAPI>(_client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>True when the server answers; otherwise optionally tells the person.</summary>
        public static bool CheckConnection(bool showmessage = false)
        {
            bool connected;
            try
            {
                var uri = new Uri(ServerURL);
                using (var tcp = new TcpClient())
                {
                    connected = tcp.ConnectAsync(uri.Host, uri.Port).Wait(3000) && tcp.Connected;
                }
            }
            catch (Exception)
            {
                connected = false;
            }
            if (!connected && showmessage)
            {
                UserDialogs.Instance.Alert("No hay conexión con el servidor", "", "OK");
            }
            return connected;
        }

        /// <summary>The text to show for a failed call: the server's own message when it sent one.</summary>
        public static string GetExceptionMessage(Exception e)
        {
            if (e is ApiException api)
            {
                return string.IsNullOrWhiteSpace(api.Content) ? "Error del servidor (" + (int)api.StatusCode + ")" : api.Content;
            }
            if (e is HttpRequestException)
            {
                return "No se puede conectar con el servidor";
            }
            if (e is OperationCanceledException)
            {
                return "Operación cancelada";
            }
            return e.Message;
        }

        /// <summary>The next call signs in again, with the current credentials.</summary>
        public static void InvalidateToken()
        {
            _token = null;
        }

        public static void CloseSession()
        {
            _token = null;
            Username = null;
            Password = null;
        }

        /// <summary>Signs in when there is no token and adds it to each call.</summary>
        class TokenHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (_token == null)
                {
                    var signin = new HttpRequestMessage(HttpMethod.Post, new Uri(request.RequestUri, "/api/token"))
                    {
                        Content = new StringContent(JsonConvert.SerializeObject(new { U = Username, P = Password }), Encoding.UTF8, "application/json")
                    };
                    var answer = await base.SendAsync(signin, cancellationToken);
                    if (!answer.IsSuccessStatusCode)
                    {
                        // The refusal stands for the call, so the caller sees the server's answer.
                        return answer;
                    }
                    _token = JsonConvert.DeserializeObject<string>(await answer.Content.ReadAsStringAsync());
                }
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
                var response = await base.SendAsync(request, cancellationToken);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The server no longer knows the token: the next call signs in again.
                    _token = null;
                }
                return response;
            }
        }
    }
}
