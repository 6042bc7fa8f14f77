namespace Microsoft.Xbox.Samples.Video.Common.Helpers
{
    using System;
    using System.Windows;

    /// <summary>
    /// Class to help BeginInvokes on a dispatcher in Silverlight.
    /// </summary>
    public class DispatcherHelper
    {
        /// <summary>
        /// Do Dispatching on Silverlight main thread.
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke via delegate.</param>
        public static void BeginInvoke(Action actionToInvoke)
        {
            // On the UI thread the action runs synchronously before this returns; from any other
            // thread it is queued. Callers cannot rely on either order.
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                actionToInvoke();
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(actionToInvoke);
            }
        }

        /// <summary>
        /// Do Dispatching on Silverlight main thread.
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke via delegate.</param>
        /// <param name="args">args for action to invoke via delegate.</param>
        public static void BeginInvoke(Delegate actionToInvoke, object[] args)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                // DynamicInvoke wraps anything the action throws in a TargetInvocationException on
                // this synchronous path.
                actionToInvoke.DynamicInvoke(args);
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(actionToInvoke, args);
            }
        }

        /// <summary>
        /// Do Dispatching on Silverlight main thread.
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke via delegate.</param>
        public static void BeginInvokeAtEndOfUiQueue(Action actionToInvoke)
        {
            // The action is always queued, even on the UI thread. It therefore runs after work
            // already waiting and never re-entrantly inside the caller.
            Deployment.Current.Dispatcher.BeginInvoke(actionToInvoke);
        }

        /// <summary>
        /// Do Dispatching on Silverlight main thread.
        /// </summary>
        /// <param name="actionToInvoke">Action to invoke via delegate.</param>
        /// <param name="args">args for action to invoke via delegate.</param>
        public static void BeginInvokeAtEndOfUiQueue(Delegate actionToInvoke, object[] args)
        {
            Deployment.Current.Dispatcher.BeginInvoke(actionToInvoke, args);
        }
    }
}
