// Stand-in for the Ensemble.Xbox.Support library (not served anywhere): OAuth 1.0 request signing
// with HMAC-SHA1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Ensemble.Xbox.Support
{
    /// <summary>
    /// Signs requests with the consumer credentials and, while one is set, the user's token.
    /// </summary>
    public class OAuth1
    {
        private readonly string consumerSecret;
        private string tokenSecret;

        public OAuth1(string consumerKey, string consumerSecret)
        {
            ConsumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public string ConsumerKey { get; private set; }

        public string Token { get; private set; }

        /// <summary>
        /// A null token leaves later signatures with the consumer credentials alone.
        /// </summary>
        public void SetToken(string token, string tokenSecret)
        {
            Token = token;
            this.tokenSecret = tokenSecret;
        }

        public void AddAuthorizationHeader(HttpWebRequest request)
        {
            AddAuthorizationHeader(request, null);
        }

        /// <summary>
        /// Signs the request's method, URL and query, and the form values when given, and sets its
        /// Authorization header.
        /// </summary>
        public void AddAuthorizationHeader(HttpWebRequest request, NamedValues formValues)
        {
            NamedValues oauthValues = new NamedValues();
            oauthValues.Add("oauth_consumer_key", ConsumerKey);
            oauthValues.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            oauthValues.Add("oauth_signature_method", "HMAC-SHA1");
            oauthValues.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            if (Token != null)
            {
                oauthValues.Add("oauth_token", Token);
            }
            oauthValues.Add("oauth_version", "1.0");

            IEnumerable<KeyValuePair<string, object>> signed = NamedValues.Parse(request.RequestUri.Query).Concat(oauthValues);
            if (formValues != null)
            {
                signed = signed.Concat(formValues);
            }
            string parameters = string.Join("&", signed
                .Select(pair => new[] { NamedValues.Encode(pair.Key), NamedValues.Encode(NamedValues.ValueText(pair.Value)) })
                .OrderBy(pair => pair[0], StringComparer.Ordinal).ThenBy(pair => pair[1], StringComparer.Ordinal)
                .Select(pair => pair[0] + "=" + pair[1]).ToArray());
            string baseString = request.Method.ToUpperInvariant() + "&" + NamedValues.Encode(request.RequestUri.GetLeftPart(UriPartial.Path)) + "&" + NamedValues.Encode(parameters);
            string key = NamedValues.Encode(consumerSecret) + "&" + NamedValues.Encode(tokenSecret);

            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                oauthValues.Add("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
            }

            request.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ", oauthValues
                .Select(pair => NamedValues.Encode(pair.Key) + "=\"" + NamedValues.Encode(NamedValues.ValueText(pair.Value)) + "\"").ToArray());
        }
    }
}
