/*
 * Wraps a RestSharp client so callers can send GET, POST, PUT and DELETE requests with form, JSON,
 * query or cookie data and get typed or raw responses back. Every public request method of
 * RestSharpClient builds a RestRequest and passes it to one of three private Execute helpers. Each
 * helper runs the request on the shared client and then starts a background failure log. The
 * Client setter attaches the timeout, fixed headers and Newtonsoft.Json serialization, and both
 * constructors assign through it. Default is one instance built on first use of the class from
 * DatabaseTunnel.Inst.ApiUrl.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Newtonsoft.Json;
using PrepareLesson.Managers;

namespace PrepareLesson.Core.Helpers
{
    /// <summary>
    /// RestSharp封装请求访问
    /// <link>
    ///     RestSharp: https://restsharp.dev/usage.html#async-await | Request REST API in .Net core，Response为RestResponse，
    ///                AddDefaultHeader具体详情：https://restsharp.dev/v107/#client-options:~:text=%2Ddefaults.%20See%3A-,%23552,-Add%20default%20headers
    /// </link>
    /// </summary>
    public class RestSharpClient
    {
        public static RestSharpClient Default { get; private set; }

        private static readonly string DefaultApiUrl;

        /// <summary>
        /// The URL string is captured once here, so later changes to DatabaseTunnel.Inst.ApiUrl are
        /// not seen by Default.
        /// </summary>
        static RestSharpClient()
        {
            DefaultApiUrl = DatabaseTunnel.Inst.ApiUrl;
            Default = new RestSharpClient(DefaultApiUrl);
        }

        #region fields

        /// <summary>
        /// 服务器返回数据时间最大等待时长：20s
        /// </summary>
        private const int DefaultTimeout = 20 * 1000;
        /// <summary>
        /// Backing field; assigning it directly would skip the setup done in the Client setter.
        /// </summary>
        private RestClient client;
        private RestClient Client
        {
            get
            {
                return client;
            }
            // Each assignment configures the new client: a 20000 ms timeout, three headers sent on
            // every request, and Newtonsoft.Json for request bodies and response deserialization.
            set
            {
                client = value;
                client.Timeout = DefaultTimeout;
                client.AddDefaultHeader("client-info", "wpf");
                client.AddDefaultHeader("client-type", "EasyClass");
                client.AddDefaultHeader("user-agent", "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0) like Gecko");
                client.UseNewtonsoftJson();
            }
        } 
        #endregion

        #region constructor
        public RestSharpClient()
        {
            // No base URL is set, so calls through this instance must pass a full URL.
            Client = new RestClient();
        } 

        public RestSharpClient(string baseUrl)
        {
            Client = new RestClient(baseUrl);
        }
        #endregion

        #region Post methods
        /// <summary>
        /// POST访问，方法：FormData方式发送object对象，Content-Type：application/x-www-form-urlencoded
        /// </summary>
        public async Task<IRestResponse<T>> PostAsFormDataAsync<T>(string url, object obj, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.POST);
            request.AddObject(obj); // RestSharp根据对象拼装
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocking form of PostAsFormDataAsync: it holds the calling thread until the response
        /// arrives or the 20 s timeout ends.
        /// </summary>
        public IRestResponse<T> PostAsFormData<T>(string url, object obj)
        {
            RestRequest request = new RestRequest(url, Method.POST);
            request.AddObject(obj);
            return Execute<T>(request);
        }

        /// <summary>
        /// POST访问，方法：FormData方式发送表单键值对容器，Content-Type：application/x-www-form-urlencoded
        /// </summary>
        public async Task<IRestResponse<T>> PostAsFormDataAsync<T>(string url, Dictionary<string, string> dic, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.POST);
            // Each pair becomes one parameter in the dictionary's enumeration order; a null
            // dictionary throws at this loop before anything is sent.
            foreach (var pair in dic)
            {
                request.AddParameter(pair.Key, pair.Value);
            }
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// POST访问，方法：Json方式发送object对象，Content-Type：application/json
        /// </summary>
        public async Task<IRestResponse<T>> PostAsJsonAsync<T>(string url, object obj, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.POST);
            request.AddJsonBody(obj); // 内部添加Content-Type为：application/json
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        public IRestResponse<T> PostAsJson<T>(string url, object obj)
        {
            RestRequest request = new RestRequest(url, Method.POST);
            request.AddJsonBody(obj);
            return Execute<T>(request);
        }
        #endregion

        #region Get methods

        public async Task<IRestResponse<T>> GetAsync<T>(string url, object obj = null, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.GET);
            // With a null object the request carries only what the url string itself holds.
            if (obj != null)
            {
                request.AddObject(obj);
            }
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Get请求，参数构建方式使用容器，需要外部构建保证字典键值对的顺序性
        /// </summary>
        public async Task<IRestResponse<T>> GetAsync<T>(string url, Dictionary<string, string> dic, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.GET);
            // Parameters are added in enumeration order, which sets their order in the query
            // string; this is why callers must order the pairs.
            foreach (var pair in dic)
            {
                request.AddParameter(pair.Key, pair.Value);
            }
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        public IRestResponse<T> Get<T>(string url, object obj = null)
        {
            var request = new RestRequest(url, Method.GET);
            if (obj != null)
            {
                request.AddObject(obj);
            }
            return Execute<T>(request);
        }

        /// <summary>
        /// Get请求，传参数据为Cookie数据
        /// </summary>
        public async Task<IRestResponse> GetAsync(string url, Dictionary<string, string> cookies, object obj = null, CancellationToken cancellationToken = default)
        {
            // `Cookie`不参与BaseUrl的构建
            var request = new RestRequest(url, Method.GET);
            // Commas in cookie values are escaped by AddCookies below.
            request.AddCookies(cookies);
            if (obj != null)
            {
                request.AddObject(obj);
            }
            // The untyped ExecuteAsync is used, so the body stays raw content for the caller to
            // read.
            return await ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
        } 
        #endregion

        #region Put methods

        /// <summary>
        /// Returns the untyped response; obj is added the same way as in the other object
        /// overloads.
        /// </summary>
        public async Task<IRestResponse> PutAsync(string url, object obj = null, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.PUT);
            if (obj != null)
            {
                request.AddObject(obj);
            }
            return await ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
        } 
        #endregion

        #region Delete methods

        /// <summary>
        /// DELETE请求，传参数据为FormData
        /// </summary>
        public async Task<IRestResponse<T>> DeleteAsync<T>(string url, object obj = null, CancellationToken cancellationToken = default)
        {
            var request = new RestRequest(url, Method.DELETE);
            if (obj != null)
            {
                request.AddObject(obj);
            }
            return await ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// DELETE请求，传参数据为FormData
        /// </summary>
        public IRestResponse<T> Delete<T>(string url, object obj = null)
        {
            var request = new RestRequest(url, Method.DELETE);
            if (obj != null)
            {
                request.AddObject(obj);
            }
            return Execute<T>(request);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Every typed async call ends here. The response is returned as soon as it arrives, and
        /// logging is started but not awaited. The caller therefore never waits on the log write,
        /// and an exception inside logging does not reach it.
        /// </summary>
        private async Task<IRestResponse<T>> ExecuteAsync<T>(RestRequest request, CancellationToken cancellationToken = default)
        {
            var res = await Client.ExecuteAsync<T>(request, cancellationToken).ConfigureAwait(false);
            // 打印请求日志
            LogRequestAsync(Client, request, res).ConfigureAwait(false);
            
            return res;
        }
        private async Task<IRestResponse> ExecuteAsync(RestRequest request, CancellationToken cancellationToken = default)
        {
            var res = await Client.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
            // Same pattern as the typed version, for responses read raw.
            LogRequestAsync(Client, request, res).ConfigureAwait(false);

            return res;
        }
        private IRestResponse<T> Execute<T>(RestRequest request)
        {
            // Runs on the calling thread; only the log write moves off it.
            var res = Client.Execute<T>(request);
            LogRequestAsync(Client, request, res).ConfigureAwait(false);

            return res;
        }

        /// <summary>
        /// 打印请求日志信息，主要处理请求报错干扰
        /// </summary>
        private async Task LogRequestAsync(RestClient client, RestRequest request, IRestResponse response)
        {
            // Task.Run keeps the JSON serialization of parameters and body off the request's
            // thread.
            await Task.Run(() =>
            {
                // Successful responses write no log entry; failures cover both HTTP error statuses
                // and transport errors such as timeouts.
                if (!response.IsSuccessful)
                {
                    try
                    {
                        // Gathers request and response details into one line so a failed call can
                        // be reproduced from the log, with ErrorException attached.
                        var temp = $"请求出错。BaseUrl：{client.BaseUrl}, Resource：{request.Resource}，Method：{request.Method}，";
                        temp += $"Parameters：{JsonConvert.SerializeObject(request.Parameters)}，Body：{JsonConvert.SerializeObject(request.Body)}，Timeout：{request.Timeout}，";
                        temp += $"ResponseUri：{response.ResponseUri}，StatusCode：{response.StatusCode}，ErrorMessage：{response.ErrorMessage}，Content：{response.Content}";
                        
                        ThreadCache.LogError.Error(temp, response.ErrorException);
                    }
                    catch (Exception ex)
                    {
                        // If building the message fails, for example when serializing a parameter
                        // value throws, that exception is logged instead of being left unobserved
                        // in the task.
                        ThreadCache.LogError.Error(ex.Message ?? "", ex);
                    }
                }
            });
        } 
        #endregion
    }

    /// <summary>
    /// <link>
    ///     https://stackoverflow.com/questions/24846067/providing-an-array-of-cookies-in-restsharp
    /// </link>
    /// </summary>
    public static class RestRequestExtension
    {
        /// <summary>
        /// Adds each pair as a cookie, replacing every comma in the value with %2c; for example
        /// "a,b" is sent as "a%2cb". A null dictionary or a null value throws
        /// NullReferenceException.
        /// </summary>
        public static void AddCookies(this RestRequest restRequest, Dictionary<string,string> cookies)
        {
            foreach (var pair in cookies)
            {
                //url date bug to solve 2c is ','
                restRequest.AddCookie(pair.Key, pair.Value.Replace(",","%2c"));
            }
        }
    }
}
