/*
 * Translates text through Amazon Translate using one lazily created static client. Both Translate
 * overloads end in the three-argument one, which maps the target code through ISOOverride before
 * sending.
 */
using System.Threading.Tasks;
using Amazon;
using Amazon.Translate;
using Amazon.Translate.Model;

public class AWSTranslator
{
    private const string AccessKeyId = "YOUR_AWS_ACCESS_KEY_ID";
    private const string SecretKey = "YOUR_AWS_SECRET_ACCESS_KEY";
    private static AmazonTranslateClient _client;
    
    public static async Task<string> Translate(string text, string targetLanguage)
    {
        // Passes auto as the source code, so Amazon Translate detects the input language.
        return await Translate(text, "auto", targetLanguage);
    }

    public static async Task<string> Translate(string text, string sourceLanguage, string targetLanguage)
    {
        var response = await Client.TranslateTextAsync(new TranslateTextRequest {
            Text = text,
            SourceLanguageCode = sourceLanguage,
            TargetLanguageCode = ISOOverride(targetLanguage)
        });

        return response.TranslatedText;
    }
    
    public static AmazonTranslateClient Client
    {
        get
        {
            if (_client == null)
            {
                // The client is built on first read, in the US East 1 region, from the two key
                // constants. Assigning null through the setter makes the next read build a fresh
                // client.
                _client = new AmazonTranslateClient(AccessKeyId, SecretKey, RegionEndpoint.USEast1);
            }
            return _client;
        }
        set => _client = value;
    }

    private static string ISOOverride(string iso)
    {
        // Only the exact code zh-Hans becomes zh. Any other code, including zh-Hant, is sent
        // unchanged, and the source code is never mapped.
        if (iso == "zh-Hans")
        {
            return "zh";
        }
        return iso;
    }
}
