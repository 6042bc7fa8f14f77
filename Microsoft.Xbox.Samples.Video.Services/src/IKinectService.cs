/*
 * Reports whether the Kinect device is ready; KinectService compares DeviceStatus with Ready.
 */
namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface IKinectService
    {
        bool IsKinectReady { get; }
    }
}
