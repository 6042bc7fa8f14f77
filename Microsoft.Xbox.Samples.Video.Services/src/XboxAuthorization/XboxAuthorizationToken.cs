/*
 * Pairs an Xbox user id with token bytes held in SamlToken.
 */
namespace Microsoft.Xbox.Samples.Video.Services.XboxAuthorization
{
    public class XboxAuthorizationToken
    {
        public long Xuid { get; set; }

        public byte[] SamlToken { get; set; }
    }
}
