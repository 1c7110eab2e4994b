// Small working replacement for the MicroIoc container, which no package registry serves: only the
// members that the app calls.
using System;
using System.Collections.Generic;

namespace MicroIoc
{
    public interface IMicroIocContainer
    {
        IMicroIocContainer RegisterInstance<T>(T instance, string key = null);

        T Resolve<T>();
    }

    public class MicroIocContainer : IMicroIocContainer
    {
        private readonly Dictionary<Tuple<Type, string>, object> _instances = new Dictionary<Tuple<Type, string>, object>();

        public IMicroIocContainer RegisterInstance<T>(T instance, string key = null)
        {
            _instances[Tuple.Create(typeof(T), key)] = instance;
            return this;
        }

        /// <summary>
        /// The instance registered without a key, else a new instance of the concrete type.
        /// </summary>
        public T Resolve<T>()
        {
            object instance;
            if (_instances.TryGetValue(Tuple.Create(typeof(T), (string)null), out instance))
            {
                return (T)instance;
            }
            return Activator.CreateInstance<T>();
        }
    }
}
