// Stand-in for the AWS SDK's Amazon Translate client (Amazon, Amazon.Translate, Amazon.Translate.Model): a plain HTTP
// client that POSTs {text, source, target} as JSON to AmazonTranslateClient.ServiceUrl (the stand-in server's
// translate route, set by the start) and reads {"translatedText": "..."}. Without a ServiceUrl it fails like
// rejected credentials.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Translate.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon
{
    /// <summary>
    /// Only us-east-1 is defined here, whereas the AWS SDK defines an endpoint for every region.
    /// </summary>
    public class RegionEndpoint
    {
        public string SystemName { get; private set; }

        private RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public static readonly RegionEndpoint USEast1 = new RegionEndpoint("us-east-1");

        public override string ToString() { return SystemName; }
    }
}

namespace Amazon.Translate
{
    public class AmazonTranslateException : Exception
    {
        public AmazonTranslateException(string message) : base(message) { }
    }

    public class AmazonTranslateClient
    {
        /// <summary>Full URL of the translate route (e.g. "http://127.0.0.1:5000/translate"); set by the start.</summary>
        public static string ServiceUrl;

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        private readonly string _accessKeyId;
        private readonly RegionEndpoint _region;

        /// <summary>
        /// The secret key is ignored and requests are not signed, unlike the AWS SDK, which signs
        /// each request using both keys.
        /// </summary>
        public AmazonTranslateClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            _accessKeyId = awsAccessKeyId;
            _region = region;
        }

        public async Task<TranslateTextResponse> TranslateTextAsync(TranslateTextRequest request, CancellationToken cancellationToken = default(CancellationToken))
        {
            string url = ServiceUrl;
            if (string.IsNullOrEmpty(url))
            {
                // An unset ServiceUrl throws this base exception; the AWS SDK reports a rejected
                // token as a more specific AmazonTranslateException subclass.
                throw new AmazonTranslateException("The security token included in the request is invalid.");
            }
            var body = new JObject
            {
                ["text"] = request.Text,
                ["source"] = request.SourceLanguageCode,
                ["target"] = request.TargetLanguageCode
            };
            using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
            using (var message = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
            {
                message.Headers.TryAddWithoutValidation("X-Amz-Region", _region != null ? _region.SystemName : "");
                message.Headers.TryAddWithoutValidation("X-Amz-Access-Key", _accessKeyId ?? "");
                using (var response = await Http.SendAsync(message, cancellationToken).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new AmazonTranslateException("Translate failed: HTTP " + (int)response.StatusCode + " " + text);
                    }
                    JObject json;
                    try
                    {
                        json = JObject.Parse(text);
                    }
                    catch (Exception e)
                    {
                        throw new AmazonTranslateException("Translate answer is not JSON: " + e.Message);
                    }
                    return new TranslateTextResponse { TranslatedText = (string)json["translatedText"] };
                }
            }
        }
    }
}

namespace Amazon.Translate.Model
{
    public class TranslateTextRequest
    {
        public string Text { get; set; }
        public string SourceLanguageCode { get; set; }
        public string TargetLanguageCode { get; set; }
    }

    public class TranslateTextResponse
    {
        public string TranslatedText { get; set; }
    }
}
