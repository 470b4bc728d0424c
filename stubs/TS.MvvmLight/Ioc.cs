// Stand-in for the maker's MVVM library (TS.MvvmLight), which no registry serves: a container of
// one instance per registered type.
using System;
using System.Collections.Generic;

namespace TS.MvvmLight.Ioc
{
    public class SimpleIoc
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class, new()
        {
            lock (_instances)
            {
                if (!_instances.ContainsKey(typeof(TClass)))
                {
                    _instances.Add(typeof(TClass), null);
                }
            }
        }

        /// <summary>
        /// The one instance of a registered type, made on first use.
        /// </summary>
        public TClass GetInstance<TClass>() where TClass : class, new()
        {
            lock (_instances)
            {
                if (!_instances.TryGetValue(typeof(TClass), out var instance))
                {
                    throw new InvalidOperationException(typeof(TClass).FullName + " is not registered.");
                }
                if (instance == null)
                {
                    _instances[typeof(TClass)] = instance = new TClass();
                }
                return (TClass)instance;
            }
        }
    }
}
