/*
 * Wraps one static dependency-injection container for registering and resolving services.
 * Resolution is gated by thread: DeclareInit records the thread doing setup, and after that only
 * that thread resolves freely. Every other thread blocks until DeclareReady signals the event,
 * after which no thread waits. Registration, lookup of whether a type is registered, and removal
 * do not check the gate.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Microsoft.Xbox.Samples.Video.Common.DependencyInjection;

namespace Microsoft.Xbox.Samples.Video.Common.InversionOfControl
{
    public static class IoC
    {
        /// <summary>
        /// The event is never reset, so after DeclareReady the gate stays open for the rest of the
        /// process, even across Clear.
        /// </summary>
        private static ManualResetEvent readyEvent = new ManualResetEvent(false);
        /// <summary>
        /// A managed thread id is never -1. So until DeclareInit runs, every resolving thread waits
        /// for DeclareReady, and 0 marks the ready state.
        /// </summary>
        private static int threadId = -1;

        public static void DeclareInit()
        {
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void Clear()
        {
            // Clear drops every registration but leaves the thread id and the ready event
            // unchanged.
            container = new DependencyInjectionKernel();
        }

        public static void DeclareReady()
        {
            threadId = 0;
            readyEvent.Set();
        }

        public static void CheckAccess()
        {
            // Designer previews never call DeclareReady, so waiting is skipped there to avoid
            // blocking forever.
            if (DesignerProperties.IsInDesignTool)
            {
                return;
            }

            if (threadId != 0 && Thread.CurrentThread.ManagedThreadId != threadId)
            {
                readyEvent.WaitOne();
            }
        }

        #region registration

        private static DependencyInjectionKernel container = new DependencyInjectionKernel();

        public static void Register<TFrom, TTo>() where TFrom : class
            where TTo : TFrom
        {
            container.AddByTemplatedType<TFrom, TTo>();
        }

        public static void RegisterAsSingleton<TFrom, TTo>() where TFrom : class
            where TTo : class, TFrom
        {
            // If the container already returns an object of type TTo, that object is reused.
            // Otherwise one is created with TTo's parameterless constructor and stored under TTo.
            // Either way TFrom maps to the same instance, so registering two interfaces to one
            // class makes them share it.
            TTo singleton = default(TTo);
            object possibleSingletonObject = container.GetServiceOrSingleton(typeof(TTo));
            if (possibleSingletonObject != null)
            {
                singleton = possibleSingletonObject as TTo;
            }

            if (singleton == null)
            {
                singleton = Activator.CreateInstance<TTo>();
                container.AddService(typeof(TTo), singleton);
            }

            container.AddService(typeof(TFrom), singleton);
        }

        public static void Register(Type from, Type to)
        {
            container.AddByType(from, to);
        }

        public static void Register(Type from, object instance)
        {
            container.AddService(from, instance);
        }

        public static void Register<T>(T instance)
        {
            container.AddService(typeof(T), instance);
        }

        #endregion

        #region resolution
        
        public static T Get<T>() where T : class
        {
            CheckAccess();

            return container.Get<T>();
        }

        public static object Get(Type type)
        {
            CheckAccess();

            return container.Get(type);
        }

        /// <summary>
        /// Fills the properties of an existing object from the container instead of creating a new
        /// one.
        /// </summary>
        public static void Buildup<T>(T t)
        {
            CheckAccess();

            container.PopulateProperties(t);
        }

        #endregion

        public static bool IsRegistered(Type type)
        {
            return container.IsMapped(type);
        }

        public static void Unregister(Type interfaceType)
        {
            container.Remove(interfaceType);
        }

    }
}
