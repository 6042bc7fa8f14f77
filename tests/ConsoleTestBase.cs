using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xbox.Controls;
using Microsoft.Xbox.Input;
using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
using Microsoft.Xna.Framework.GamerServices;

namespace Tests
{
    /// <summary>
    /// Starts each test on a console with nobody signed in: empty IoC, a fresh messenger, the app's
    /// dispatcher on the test's thread, a voice bar, gamepad input, the Guide hidden and no dialog open.
    /// </summary>
    public abstract class ConsoleTestBase : IDisposable
    {
        protected readonly List<object> Sent = new List<object>();

        protected ConsoleTestBase()
        {
            IoC.Clear();
            IoC.DeclareReady();
            Messenger.Reset();
            Deployment.Current = new Deployment();
            VuiBar.Current = new VuiBar();
            Kinect.CurrentInputModality = InputModality.Gamepad;
            Kinect.EngagedUserInformation = null;
            Guide.IsVisible = false;
            if (MessageBox.Open != null)
            {
                MessageBox.Open.Close(true);
            }
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers.ToList())
            {
                SignedInGamer.SignOut(gamer);
            }
            Messenger.Default.Register<MessageBase>(this, true, message => Sent.Add(message));
        }

        protected List<T> SentOf<T>()
        {
            return Sent.OfType<T>().ToList();
        }

        public virtual void Dispose()
        {
            Messenger.Reset();
        }
    }
}
