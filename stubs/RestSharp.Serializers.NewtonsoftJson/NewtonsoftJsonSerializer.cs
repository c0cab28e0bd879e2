// RestSharp 106 的 Newtonsoft.Json 序列化器的替代品（registry 只提供 108 版，而它依赖 RestSharp 108）：
// 用 Newtonsoft.Json 真正完成请求体的序列化与响应内容的反序列化，[JsonProperty] 名称因此生效。
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    /// <summary>
    /// 以 Newtonsoft.Json 读写 JSON 的 RestSharp 序列化器
    /// </summary>
    public class NewtonsoftJsonSerializer : IRestSerializer
    {
        public string[] SupportedContentTypes { get; } =
        {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        public DataFormat DataFormat => DataFormat.Json;

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public string Serialize(Parameter parameter)
        {
            return Serialize(parameter.Value);
        }

        public T Deserialize<T>(IRestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }

    public static class RestClientExtensions
    {
        /// <summary>
        /// 让该客户端以 Newtonsoft.Json 序列化与反序列化 JSON
        /// </summary>
        public static IRestClient UseNewtonsoftJson(this IRestClient client)
        {
            return client.UseSerializer(() => new NewtonsoftJsonSerializer());
        }
    }
}
