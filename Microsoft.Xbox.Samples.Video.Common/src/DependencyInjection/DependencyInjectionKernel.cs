/*
 * Resolves objects by type from three registries and fills in their [Inject] properties. Get
 * checks registered instances first, then type-name string mappings, which it turns into type
 * mappings on first use, then type mappings, and finally builds the requested class itself. Every
 * object it returns passes through PopulateProperties, whose calls back into Get build the object
 * graph depth-first.
 */
namespace Microsoft.Xbox.Samples.Video.Common.DependencyInjection
{
    using Microsoft.Xbox.Samples.Video.Common.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// PopulateProperties reads this attribute on public properties only, so a marked field is not
    /// filled in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class InjectAttribute : Attribute
    {
    }

    public class DependencyInjectionKernel
    {
        /// <summary>
        /// Keys and values are assembly-qualified type names; Get removes an entry once it has
        /// moved it into typeMap.
        /// </summary>
        private Dictionary<string, string> nameMap = new Dictionary<string, string>();
        private Dictionary<Type, Type> typeMap = new Dictionary<Type, Type>();
        /// <summary>
        /// Holds ready-made instances, which Get hands to every caller as the same object.
        /// </summary>
        private Dictionary<Type, object> serviceMap = new Dictionary<Type, object>();

        public void AddByTypeNameString(string from, string to)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, here and in the other
            // Add methods.
            this.nameMap.Add(from, to);
        }

        public void AddByTemplatedType<TFrom, TTo>()
            where TFrom : class
            where TTo : TFrom
        {
            // The generic constraints check at compile time that TTo is assignable to TFrom;
            // AddByType makes no such check.
            this.AddByType(typeof(TFrom), typeof(TTo));
        }

        public void AddByType(Type from, Type to)
        {
            this.typeMap.Add(from, to);
        }

        public void AddService(Type from, object service)
        {
            this.serviceMap.Add(from, service);
        }

        /// <summary>
        /// Name-string mappings are not touched, so a type mapped by name still counts as mapped
        /// until Get has converted it.
        /// </summary>
        public void Remove(Type t)
        {
            if (this.serviceMap.ContainsKey(t))
            {
                this.serviceMap.Remove(t);
            }
            if (this.typeMap.ContainsKey(t))
            {
                this.typeMap.Remove(t);
            }
        }

        public bool IsMapped(Type t)
        {
            return this.serviceMap.ContainsKey(t) || this.typeMap.ContainsKey(t) || this.nameMap.ContainsKey(t.AssemblyQualifiedName);
        }

        public T Get<T>() where T : class
        {
            return this.Get(typeof(T)) as T;
        }

        /// <summary>
        /// Reads only serviceMap and injects no properties; returns null when no instance is
        /// registered.
        /// </summary>
        public object GetServiceOrSingleton(Type type)
        {
            object obj;

            if (this.serviceMap.TryGetValue(type, out obj))
            {
                return obj;
            }

            return null;
        }

        public object Get(Type tGet)
        {
            object obj;

            if (this.serviceMap.ContainsKey(tGet))
            {
                obj = this.serviceMap[tGet];
                // Injection runs on every fetch, so the shared instance's [Inject] properties are
                // reassigned each time.
                this.PopulateProperties(obj);
                return obj;
            }

            string stringGet;

            if (this.nameMap.TryGetValue(tGet.AssemblyQualifiedName, out stringGet))
            {
                var generalImplementationType = Type.GetType(stringGet);

                this.nameMap.Remove(tGet.AssemblyQualifiedName);
                if (!this.typeMap.ContainsKey(tGet))
                {
                    this.typeMap.Add(tGet, generalImplementationType);
                }
            }

            Type typeGet;

            if (this.typeMap.TryGetValue(tGet, out typeGet))
            {
                // A type mapping yields a new instance on each call, built with the mapped type's
                // parameterless constructor.
                obj = Activator.CreateInstance(typeGet);
                this.PopulateProperties(obj);
                return obj;
            }

            // An unregistered class, such as a concrete Foo, is built directly; interfaces and
            // value types fall through to the checks below.
            if (tGet.IsClass)
            {
                obj = Activator.CreateInstance(tGet);
                this.PopulateProperties(obj);
                return obj;
            }

            if (DesignerProperties.IsInDesignTool)
            {
                return null;
            }

            throw new DependencyInjectionException("missing registration:" + tGet.FullName);
        }

        internal void PopulateProperties(object instance)
        {
            var baseTypeProperties = instance.GetType().GetProperties();
            var properties = new List<PropertyInfo>();

            foreach (var prop in baseTypeProperties)
            {
                if (prop.IsDefined(typeof(InjectAttribute), true))
                {
                    properties.Add(prop);
                }
            }

            foreach (var prop in properties)
            {
                var value = this.Get(prop.PropertyType);
                prop.SetValue(instance, value, null);
            }
        }

        internal class DependencyInjectionException : ArgumentException
        {
            public DependencyInjectionException(string message)
                : base(message)
            {
            }
        }
    }
}
