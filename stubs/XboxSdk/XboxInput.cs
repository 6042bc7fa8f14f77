// Stand-ins for the console SDK's Microsoft.Xbox.Input (Kinect and the input modality),
// Microsoft.Xbox.Media (interface sounds) and Microsoft.Xbox.Security.XAuth (XAuth tokens).
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xbox.Input
{
    /// <summary>
    /// "Kinect" and "Natural" are two names of the same modality.
    /// </summary>
    public enum InputModality { Gamepad, MouseAndKeyboard, Focus, Kinect, Natural = Kinect }

    public enum KinectDeviceStatus { NotConnected, Ready }

    public class InputModalityChangedEventArgs : EventArgs
    {
    }

    public class KinectDeviceStatusChangedEventArgs : EventArgs
    {
    }

    public class UserInformation
    {
        public UserInformation(int trackingId, int playerIndex)
        {
            TrackingId = trackingId;
            PlayerIndex = playerIndex;
        }

        public int TrackingId { get; private set; }

        public int PlayerIndex { get; private set; }
    }

    /// <summary>
    /// The input modality, the sensor status and the engaged user, which a host sets; a change
    /// raises its event.
    /// </summary>
    public static class Kinect
    {
        private static InputModality currentInputModality = InputModality.Gamepad;
        private static KinectDeviceStatus deviceStatus = KinectDeviceStatus.NotConnected;

        public static event EventHandler<InputModalityChangedEventArgs> InputModalityChanged;

        public static event EventHandler<KinectDeviceStatusChangedEventArgs> DeviceStatusChanged;

        public static UserInformation EngagedUserInformation { get; set; }

        public static InputModality CurrentInputModality
        {
            get
            {
                return currentInputModality;
            }
            set
            {
                currentInputModality = value;
                InputModalityChanged?.Invoke(null, new InputModalityChangedEventArgs());
            }
        }

        public static KinectDeviceStatus DeviceStatus
        {
            get
            {
                return deviceStatus;
            }
            set
            {
                deviceStatus = value;
                DeviceStatusChanged?.Invoke(null, new KinectDeviceStatusChangedEventArgs());
            }
        }
    }
}

namespace Microsoft.Xbox.Media
{
    /// <summary>
    /// The console's interface sounds, attached to elements; nothing is played here.
    /// </summary>
    public static class Sounds
    {
        public static readonly DependencyProperty ButtonClickUriProperty = DependencyProperty.RegisterAttached("ButtonClickUri", typeof(Uri), typeof(Sounds));

        public static Uri DefaultButtonBackUri
        {
            get { return new Uri("/XboxSdk;component/Sounds/Back.wav", UriKind.Relative); }
        }

        public static void SetButtonClickUri(UIElement element, Uri value)
        {
            element.SetValue(ButtonClickUriProperty, value);
        }
    }
}

namespace Microsoft.Xbox.Security.XAuth
{
    public static class XAuthService
    {
        public static void Start(bool value)
        {
        }

        public static void ReleaseTokens()
        {
        }
    }

    /// <summary>
    /// A token that vouches for a console user: a SAML assertion whose NameID is the user's id.
    /// </summary>
    public class XAuthToken
    {
        public XAuthToken(ulong userId)
        {
            UserId = userId;
        }

        public ulong UserId { get; private set; }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes("<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"><saml:Subject><saml:NameID>"
                + UserId + "</saml:NameID></saml:Subject></saml:Assertion>");
        }
    }

    public class XAuthCompletedEventArgs : EventArgs
    {
        public XAuthCompletedEventArgs(XAuthToken token)
        {
            Token = token;
        }

        public XAuthToken Token { get; private set; }
    }

    /// <summary>
    /// Completes on the caller's dispatcher with a token for the gamer signed in at the player
    /// index, or with no token when there is none.
    /// </summary>
    public class XAuthTokenRequest
    {
        public event EventHandler<XAuthCompletedEventArgs> Completed;

        public void GetTokenAsync(int playerIndex, Uri urn)
        {
            SignedInGamer gamer = SignedInGamer.SignedInGamers.FirstOrDefault(g => (int)g.PlayerIndex == playerIndex);
            XAuthToken token = (gamer == null) ? null : new XAuthToken((ulong)gamer.Xuid);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Completed?.Invoke(this, new XAuthCompletedEventArgs(token))));
        }
    }
}
