namespace ValrariaXbox
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Xbox.Input;
    using Microsoft.Xbox.Samples.Video.Common;
    using Microsoft.Xbox.Samples.Video.Common.InversionOfControl;
    using Microsoft.Xbox.Samples.Video.Services;
    using Microsoft.Xbox.Samples.Video.Services.Messages;

    /// <summary>
    /// Registers the app's services with IoC and starts and stops them; App calls it. It holds no
    /// UI, so a host without a UI can start the app's services the same way.
    /// </summary>
    public class AppServices
    {
        /// <summary>
        /// The player index the console reports when no Kinect user is engaged.
        /// </summary>
        public const int NoEngagedUserIndex = 254;

        private readonly List<IAppService> startedServices = new List<IAppService>();

        /// <summary>
        /// The service classes registered, in registration order.
        /// </summary>
        private readonly List<Type> registeredClasses = new List<Type>();

        /// <summary>
        /// Whether WPF is at hand. Without it (under Mono) the services that need it cannot be
        /// created, and they and the services that use them are left out.
        /// </summary>
        private static readonly bool IsWpfAvailable =
            Type.GetType("System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

        /// <summary>
        /// Registers every public class of the services and of this app that implements one of
        /// their interfaces, except those marked IDoNotRegister: each of its interfaces maps to one
        /// shared instance. The messenger is registered as IMessenger.
        /// </summary>
        public void Register()
        {
            IoC.DeclareInit();
            IoC.Register<IMessenger>(Messenger.Default);

            foreach (Type serviceClass in ServiceClasses())
            {
                List<Type> interfaces = ServiceInterfaces(serviceClass).Where(i => i != typeof(IAppService) && i != typeof(IAppServiceEarlyStart)).ToList();
                try
                {
                    if (interfaces.Count == 0)
                    {
                        IoC.Register(serviceClass, Activator.CreateInstance(serviceClass));
                    }
                    foreach (Type serviceInterface in interfaces)
                    {
                        typeof(IoC).GetMethod("RegisterAsSingleton").MakeGenericMethod(serviceInterface, serviceClass).Invoke(null, null);
                    }
                    registeredClasses.Add(serviceClass);
                }
                catch (Exception e) when (!IsWpfAvailable && (e is TypeLoadException || e.InnerException is TypeLoadException))
                {
                    // A service that names WPF types cannot be created without WPF.
                }
            }
        }

        /// <summary>
        /// Starts the IAppServiceEarlyStart services, then the other IAppService ones, and declares
        /// IoC ready.
        /// </summary>
        public void Start()
        {
            List<Type> services = registeredClasses.Where(c => typeof(IAppService).IsAssignableFrom(c)).ToList();
            foreach (Type serviceClass in services.Where(c => typeof(IAppServiceEarlyStart).IsAssignableFrom(c)).Concat(services.Where(c => !typeof(IAppServiceEarlyStart).IsAssignableFrom(c))))
            {
                IAppService service;
                try
                {
                    service = (IAppService)IoC.Get(serviceClass);
                }
                catch (ArgumentException) when (!IsWpfAvailable)
                {
                    // It uses a service that could not be created without WPF.
                    continue;
                }
                service.StartService();
                startedServices.Add(service);
            }
            IoC.DeclareReady();
        }

        /// <summary>
        /// Tells the services that the app has started, with its start-up parameters and the
        /// engaged player.
        /// </summary>
        public void SendStartup(IDictionary<string, string> initializationParameters)
        {
            Messenger.Default.Send(new ApplicationStartupMessage()
            {
                InitializationParameters = initializationParameters,
                EngagedUserIndex = (Kinect.EngagedUserInformation == null) ? NoEngagedUserIndex : Kinect.EngagedUserInformation.PlayerIndex
            });
        }

        /// <summary>
        /// Stops the started services, the last started first.
        /// </summary>
        public void Stop()
        {
            for (int i = startedServices.Count - 1; i >= 0; i--)
            {
                startedServices[i].StopService();
            }
            startedServices.Clear();
        }

        private static IEnumerable<Type> ServiceClasses()
        {
            return new[] { typeof(IAppService).Assembly, typeof(AppServices).Assembly }
                .SelectMany(LoadableTypes)
                .Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !typeof(IDoNotRegister).IsAssignableFrom(t) && ServiceInterfaces(t).Any());
        }

        private static IEnumerable<Type> ServiceInterfaces(Type serviceClass)
        {
            return serviceClass.GetInterfaces().Where(i => i.Assembly == typeof(IAppService).Assembly || i.Assembly == typeof(AppServices).Assembly);
        }

        /// <summary>
        /// The types of the assembly that load here; without WPF some that name WPF types do not.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
