using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Beltetro;
using Beltetro.Common;
using Beltetro.Data;
using Beltetro.Interfaces;
using Beltetro.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;

namespace OBRIRIO.Client
{
    /// <summary>
    /// Client of the OBRIRIO server at Settings.ServerAddress. Every call is written to Console.
    /// With AllowOffline each answer is also kept in App.Database, and with IsOffline the answers
    /// come from there instead of the network.
    /// </summary>
    public class ERPIORESTClient : ModelBase
    {
        private const string LogoFileName = "workspacelogo.png";
        private const string LogoResourceName = "Beltetro.Images.WorkspaceLogo.png";

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private ObririoSettings _settings;
        private bool _connected;
        private bool _isOffline;
        private bool _allowOffline;
        private string _userName;
        private string token;

        public ObririoSettings Settings { get => _settings; set => SetProperty(ref _settings, value); }

        /// <summary>
        /// True after a successful LoginAsync, until Logout or an answer "not signed in".
        /// </summary>
        public bool Connected { get => _connected; private set => SetProperty(ref _connected, value); }

        /// <summary>
        /// Answers come from the offline store instead of the server.
        /// </summary>
        public bool IsOffline { get => _isOffline; set => SetProperty(ref _isOffline, value); }

        /// <summary>
        /// Every answer from the server is kept in the offline store.
        /// </summary>
        public bool AllowOffline { get => _allowOffline; set => SetProperty(ref _allowOffline, value); }

        /// <summary>
        /// The user name the server signed in.
        /// </summary>
        public string UserName { get => _userName; private set => SetProperty(ref _userName, value); }

        public ClientConsole Console { get; } = new ClientConsole();

        private string ServerUrl
        {
            get
            {
                var address = (Settings?.ServerAddress ?? "").Trim().TrimEnd('/');
                if (address.Length > 0 && !address.Contains("://"))
                    address = "http://" + address;
                return address;
            }
        }

        #region Sign in

        /// <summary>
        /// Signs in with the user name and password of Settings. A refusal or a network error
        /// leaves Connected false, with the reason in Console.Output.
        /// </summary>
        public async Task LoginAsync()
        {
            Console.Clear();
            Connected = false;
            if (string.IsNullOrWhiteSpace(Settings?.ServerAddress))
            {
                Console.WriteLine("No server address given.");
                return;
            }

            if (IsOffline)
            {
                // Offline, a user counts as signed in when answers of this server are stored for them.
                Connected = await App.Database.HasOfflineResponses(Settings.Username, ServerUrl + "/");
                Console.WriteLine(Connected ? "Signed in offline as " + Settings.Username + "." : "No offline data for " + Settings.Username + ".");
                return;
            }

            token = null;
            UserName = null;
            try
            {
                // The sign-in answer is never stored: its request holds the password, its answer the token.
                var answer = await Send(HttpMethod.Post, "/api/login", new { Settings.Username, Settings.Password }, store: false);
                if (!answer.Success)
                    return;
                var login = JObject.Parse(answer.Content);
                token = (string)login["Token"];
                UserName = (string)login["UserName"];
                Connected = true;
            }
            catch
            {
                // Send has written the reason to the console.
            }
        }

        public async Task Logout()
        {
            try
            {
                if (!IsOffline && token != null)
                    await Send(HttpMethod.Post, "/api/logout", null, store: false);
            }
            catch
            {
                // Signed out locally even when the server cannot be reached.
            }
            finally
            {
                token = null;
                UserName = null;
                Connected = false;
            }
        }

        /// <summary>
        /// The countries for sign-up; none when the server cannot give them (the reason is in Console.Output).
        /// </summary>
        public async Task<IEnumerable<Country>> GetCountries()
        {
            try
            {
                return await GetJson<List<Country>>(HttpMethod.Get, "/api/countries");
            }
            catch
            {
                // Send has written the reason to the console.
                return new List<Country>();
            }
        }

        public async Task<RestResult> SignUp(SignUpData data)
        {
            var answer = await Send(HttpMethod.Post, "/api/signup", new
            {
                data.Email,
                data.Password,
                ConfirmPassword = data.ConfirmedPassword,
                Organization = data.CompanyName,
                CountryCode = data.SelectedCountry?.Code
            }, store: false);
            return ToRestResult(answer);
        }

        #endregion

        #region Workspaces and dashboards

        public async Task<ObririoWorkspaces> GetWorkspaces()
        {
            return await GetJson<ObririoWorkspaces>(HttpMethod.Get, "/api/workspaces");
        }

        public async Task<ImageSource> LoadImageSource(int workspaceId, Guid imageGid)
        {
            var bytes = await GetImageBytes(workspaceId, imageGid);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        /// <summary>
        /// Keeps the logo of the workspace just opened for the splash screen; a workspace without
        /// a logo removes the kept one.
        /// </summary>
        public async void SaveLogoImage(int workspaceId, Guid? imageGid)
        {
            try
            {
                var path = LogoFilePath();
                if (imageGid == null)
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    return;
                }
                var bytes = await GetImageBytes(workspaceId, imageGid.Value);
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception e)
            {
                Console.WriteLine("Keeping the workspace logo failed: " + e.Message);
            }
        }

        /// <summary>
        /// The logo of the last opened workspace, or the app's own logo when none is kept.
        /// </summary>
        public static ImageSource GetSplashScreenLogoImageSource()
        {
            var path = LogoFilePath();
            if (File.Exists(path))
                return ImageSource.FromFile(path);
            return ImageSource.FromResource(LogoResourceName, typeof(ERPIORESTClient).GetTypeInfo().Assembly);
        }

        private static string LogoFilePath()
        {
            return DependencyService.Get<IFileHelper>().GetLocalFilePath(LogoFileName);
        }

        private async Task<byte[]> GetImageBytes(int workspaceId, Guid imageGid)
        {
            var answer = await Send(HttpMethod.Get, $"/api/workspaces/{workspaceId}/images/{imageGid}", binary: true);
            ThrowIfFailed(answer);
            return Convert.FromBase64String(answer.Content);
        }

        public async Task<ObservableCollection<sDash>> GetWorkspaceDashboards(int workspaceId, int depth)
        {
            return await GetJson<ObservableCollection<sDash>>(HttpMethod.Get, $"/api/workspaces/{workspaceId}/dashboards?depth={depth}");
        }

        public async Task<ObservableCollection<sDashItem>> GetDashboardItems(int workspaceId, int dashboardId, bool withData, IList<EParams> parameters = null)
        {
            return await GetJson<ObservableCollection<sDashItem>>(HttpMethod.Post, $"/api/workspaces/{workspaceId}/dashboards/{dashboardId}/items?withData={(withData ? "true" : "false")}", parameters);
        }

        /// <summary>
        /// Fetches the tile data of the items that have none yet and puts it on them (data that
        /// came with the items was computed for the dashboard's parameters and is kept).
        /// </summary>
        public async Task GetDashboardItemsData(int workspaceId, ObservableCollection<sDashItem> items)
        {
            var filled = await GetJson<List<sDashItem>>(HttpMethod.Post, $"/api/workspaces/{workspaceId}/items/data", items.Where(i => i.ItemData == null).Select(i => i.ID).ToList());
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var data = filled.FirstOrDefault(f => f.ID == item.ID);
                if (data == null)
                    continue;
                item.ItemData = data.ItemData;
                // Put back in its place so that lists showing the items show the new data.
                items[i] = item;
            }
        }

        public async Task<JSONObririoRssItems> GetRSSFeeds()
        {
            return await GetJson<JSONObririoRssItems>(HttpMethod.Get, "/api/rss");
        }

        /// <summary>
        /// The address of a feed on the server, by its id (read without signing in).
        /// </summary>
        public string GetRSSFeedUrl(int feedId)
        {
            return $"{ServerUrl}/rss/{feedId}";
        }

        #endregion

        #region Data sets and actions

        public async Task<ObservableCollection<sAction>> GetDatasetActions(int workspaceId, int datasetId)
        {
            return await GetJson<ObservableCollection<sAction>>(HttpMethod.Get, $"/api/workspaces/{workspaceId}/datasets/{datasetId}/actions");
        }

        public async Task<ObservableCollection<sDCol>> GetDatasetModel(int workspaceId, int datasetId)
        {
            return await GetJson<ObservableCollection<sDCol>>(HttpMethod.Get, $"/api/workspaces/{workspaceId}/datasets/{datasetId}/model");
        }

        /// <summary>
        /// Rows of a data set for a query {qWhere, qOrder, Params, qRowsCount}. Values come as
        /// JSON gives them (dates stay text); the caller converts them by field type.
        /// </summary>
        public async Task<DatasetRows> GetDatasetData(int workspaceId, int datasetId, object query)
        {
            return await GetJson<DatasetRows>(HttpMethod.Post, $"/api/workspaces/{workspaceId}/datasets/{datasetId}/data", query,
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal });
        }

        /// <summary>
        /// Runs an action with its parameters on the server; Result is the id of the run. A refusal
        /// throws with the server's reason.
        /// </summary>
        public async Task<RestResult> SaveAnyData(aPars parameters)
        {
            var answer = await Send(HttpMethod.Post, $"/api/workspaces/{parameters.IDCust}/save", parameters, store: false);
            ThrowIfFailed(answer);
            return ToRestResult(answer);
        }

        /// <summary>
        /// The result of a run; a failed run throws with its reason.
        /// </summary>
        public async Task<object> GetAnyDataAsObject(Guid resultId)
        {
            var answer = await Send(HttpMethod.Get, $"/api/results/{resultId}", store: false);
            ThrowIfFailed(answer);
            var result = JObject.Parse(answer.Content);
            if ((string)result["Status"] == "failed")
                throw new Exception((string)result["Message"]);
            return result;
        }

        #endregion

        #region HTTP

        private class Answer
        {
            public int StatusCode { get; set; }
            public string Content { get; set; }
            public string MediaType { get; set; }
            public bool Success => StatusCode >= 200 && StatusCode < 300;
        }

        private async Task<T> GetJson<T>(HttpMethod method, string path, object body = null, JsonSerializerSettings settings = null)
        {
            var answer = await Send(method, path, body);
            ThrowIfFailed(answer);
            return JsonConvert.DeserializeObject<T>(answer.Content, settings);
        }

        /// <summary>
        /// Sends one request, or answers it from the offline store when IsOffline. POST bodies are
        /// always JSON (null when there are no parameters). Binary answers come back as base64.
        /// Requests with store false (sign-in, saving) are never stored or answered offline.
        /// </summary>
        private async Task<Answer> Send(HttpMethod method, string path, object body = null, bool binary = false, bool store = true)
        {
            var address = ServerUrl + path;
            var parameters = method == HttpMethod.Get ? "" : JsonConvert.SerializeObject(body);
            var username = Settings?.Username;

            if (IsOffline)
            {
                var stored = store ? await App.Database.GetOfflineResponse(username, address, parameters) : null;
                if (stored == null)
                {
                    Console.WriteLine($"{method} {address}: not available offline");
                    throw new Exception("Not available offline: " + path);
                }
                Console.WriteLine($"{method} {address}: offline answer of {stored.SavedTime}");
                return new Answer { StatusCode = 200, Content = stored.Response, MediaType = stored.Header };
            }

            var answer = new Answer();
            try
            {
                using (var request = new HttpRequestMessage(method, address))
                {
                    if (token != null)
                        request.Headers.Add("X-Token", token);
                    if (method != HttpMethod.Get)
                        request.Content = new StringContent(parameters, Encoding.UTF8, "application/json");

                    using (var response = await Http.SendAsync(request))
                    {
                        answer.StatusCode = (int)response.StatusCode;
                        answer.MediaType = response.Content.Headers.ContentType?.MediaType;
                        if (binary && response.IsSuccessStatusCode)
                            answer.Content = Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync());
                        else
                            answer.Content = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                            Connected = false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"{method} {address}: {e.Message}");
                throw;
            }

            Console.WriteLine(answer.Success
                ? $"{method} {address}: {answer.StatusCode}"
                : $"{method} {address}: {answer.StatusCode} {ErrorText(answer)}");

            if (answer.Success && store && AllowOffline)
            {
                await App.Database.SaveOfflineResponse(new OfflineWebResponse
                {
                    Username = username,
                    Address = address,
                    Parameters = parameters,
                    Type = method.Method,
                    Header = answer.MediaType,
                    Response = answer.Content,
                    SavedTime = DateTime.Now
                });
            }
            return answer;
        }

        private static void ThrowIfFailed(Answer answer)
        {
            if (!answer.Success)
                throw new Exception(ErrorText(answer));
        }

        /// <summary>
        /// The server's reason ({"Message": ...}) for a failed answer.
        /// </summary>
        private static string ErrorText(Answer answer)
        {
            var message = ReadField(answer.Content, "Message");
            if (!string.IsNullOrWhiteSpace(message))
                return message;
            return string.IsNullOrWhiteSpace(answer.Content) ? "HTTP " + answer.StatusCode : answer.Content;
        }

        private static string ReadField(string json, string name)
        {
            try
            {
                return JToken.Parse(json) is JObject obj ? (string)obj[name] : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static RestResult ToRestResult(Answer answer)
        {
            return new RestResult
            {
                StatusCode = answer.StatusCode,
                Result = answer.Success ? ReadField(answer.Content, "Result") : null,
                Message = answer.Success ? ReadField(answer.Content, "Message") : null,
                ErrorMessage = answer.Success ? null : ErrorText(answer)
            };
        }

        #endregion
    }
}
