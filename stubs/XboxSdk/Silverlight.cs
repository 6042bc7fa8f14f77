// Stand-ins for the Silverlight pieces that WPF lacks: System.Windows.Deployment and
// System.Windows.Navigation.NavigationContext.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// The application's deployment; its Dispatcher is the dispatcher of the thread that created it,
    /// the app's UI thread. A host creates it on that thread; otherwise the first use does.
    /// </summary>
    public class Deployment
    {
        private static Deployment current;

        public Deployment()
        {
            Dispatcher = new DeploymentDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        public static Deployment Current
        {
            get { return current ?? (current = new Deployment()); }
            set { current = value; }
        }

        public DeploymentDispatcher Dispatcher { get; private set; }
    }

    /// <summary>
    /// Silverlight's dispatcher surface, handed on to WindowsBase's dispatcher at normal priority.
    /// </summary>
    public class DeploymentDispatcher
    {
        private readonly Dispatcher dispatcher;

        public DeploymentDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        public DispatcherOperation BeginInvoke(Action action)
        {
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => method.DynamicInvoke(args)));
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationContext
    {
        public NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}
