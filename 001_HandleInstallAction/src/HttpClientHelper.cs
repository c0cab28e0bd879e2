/*
 * Sends requests through RestSharp to a base URI read from the BK_API connection string and turns
 * every outcome into a ResultWrapper. Post builds the request, either as a JSON body or as one
 * parameter per public property, then blocks on the task from Execute. Execute reports non-200
 * responses, exceptions and successes alike as wrappers with State and Desc set, instead of
 * throwing.
 */
namespace HandleInstallAction
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using System;
    using System.Configuration;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    public class HttpClientHelper
    {
        public const int DefultTimeout = 10000;

        private static string BaseUri { get; set; }

        /// <summary>
        /// Runs once before the type's first use. If the connection string is absent, the exception
        /// escapes, and later access to the class fails with a TypeInitializationException.
        /// </summary>
        static HttpClientHelper()
        {
            try
            {
                BaseUri = ConfigurationManager.ConnectionStrings["BK_API"].ToString();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public static ResultWrapper<TResult> Post<TResult>(string uri, object param, DataFormat dataFormat, bool isFirst = true) where TResult: new()
        {
            RestRequest restRequest = new RestRequest(uri, Method.POST);
            if (dataFormat == DataFormat.Json)
            {
                string json = JsonConvert.SerializeObject(param);
                restRequest.AddJsonBody(json);
            }
            else
            {
                FormatUri(restRequest, param);
            }
            // Reading Result blocks the caller until Execute finishes. The ConfigureAwait(false)
            // inside Execute stops the continuation from needing a captured synchronization
            // context while this thread waits.
            return Execute<TResult>(restRequest).Result;
        }

        private static void FormatUri(RestRequest restRequest, object param)
        {
            if (param != null)
            {
                foreach (PropertyInfo info in param.GetType().GetProperties())
                {
                    // Each public property of param is sent as a parameter named after the
                    // property. A null param adds nothing.
                    restRequest.AddParameter(info.Name, info.GetValue(param));
                }
            }
        }

        public static async Task<ResultWrapper<T>> Execute<T>(RestRequest request) where T: new()
        {
            // Each call builds a new client that carries the client-type header and a 10-second
            // timeout.
            RestClient client = new RestClient(BaseUri);
            client.AddDefaultHeader("client-type", "beike");
            client.Timeout = DefultTimeout;
            try
            {
                IRestResponse<T> response = await client.ExecuteAsync<T>(request, new CancellationToken()).ConfigureAwait(false);
                // Only status 200 counts as success. Any other status uses a "message" field from
                // the body as Desc, when one exists.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    object content = JsonConvert.DeserializeObject(response.Content);
                    // A null or empty body deserializes to null and gives the generic failure
                    // text. A body that is not JSON throws and ends up in the catch below.
                    if (content == null)
                    {
                        return new ResultWrapper<T>
                        {
                            State = false,
                            Desc = "请求失败"
                        };
                    }
                    JObject json = JObject.Parse(content.ToString());
                    if ((json != null) && json.ContainsKey("message"))
                    {
                        return new ResultWrapper<T>
                        {
                            State = false,
                            Desc = json["message"].ToString()
                        };
                    }
                    return new ResultWrapper<T>
                    {
                        State = false,
                        Desc = "请求失败"
                    };
                }
                // On success, the whole body is deserialized to T and Desc is set to a fixed
                // success text.
                T data = JsonConvert.DeserializeObject<T>(response.Content);
                return new ResultWrapper<T>
                {
                    State = true,
                    Desc = "获取成功",
                    Result = data
                };
            }
            catch (Exception exception)
            {
                // Desc receives the exception's full text, including its stack trace.
                return new ResultWrapper<T>
                {
                    State = false,
                    Desc = exception.ToString()
                };
            }
        }
    }
}
