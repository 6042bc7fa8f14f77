/*
 * An empty message class that, unlike the others, does not derive from MessageBase.
 */
namespace Microsoft.Xbox.Samples.Video.Services.Messages
{
    public class KinectDeviceStatusChangedMessage
    {
        public KinectDeviceStatusChangedMessage()
        {
        }
    }
}
