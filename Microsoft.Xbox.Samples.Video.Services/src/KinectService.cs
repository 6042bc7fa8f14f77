/*
 * Reports Kinect readiness and relays Kinect device status changes as messenger broadcasts.
 * StartService subscribes a static handler that sends a KinectDeviceStatusChangedMessage through
 * the default Messenger, and StopService unsubscribes it, so the two calls should be paired.
 */
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Services.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public class KinectService : IKinectService, IAppService
    {
        public bool IsKinectReady
        {
            get
            {
                return Kinect.DeviceStatus == KinectDeviceStatus.Ready;
            }
        }

        public void StartService()
        {
            // Calling this twice subscribes the handler twice, so each status change then sends
            // two messages until StopService has run as often.
            Kinect.DeviceStatusChanged += KinectDeviceStatusChanged;
        }

        private static void KinectDeviceStatusChanged(object sender, KinectDeviceStatusChangedEventArgs e)
        {
            Messenger.Default.Send(new KinectDeviceStatusChangedMessage());
        }

        public void StopService()
        {
            Kinect.DeviceStatusChanged -= KinectDeviceStatusChanged;
        }
    }
}
