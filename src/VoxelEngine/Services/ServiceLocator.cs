/*
 * Maps types to service objects and calls Update on every registered service that implements
 * INeedsUpdate. Register stores a service under its static type T. When T is a class, it also
 * stores the service under each interface T implements. Get looks a service up by exact type and
 * throws when none is stored.
 */
using System;
using System.Collections.Generic;

namespace VoxelEngine.Services
{
    public class ServiceLocator : IDisposable
    {
        private Dictionary<Type, object> m_services = new Dictionary<Type, object>();
        private List<INeedsUpdate> m_update = new List<INeedsUpdate>();
        public T Get<T>() where T : class
        {
            object s;
            // Lookup matches the exact key type only, so asking for a base class that was never
            // used as T fails.
            if (!m_services.TryGetValue(typeof(T), out s))
                throw new Exception("No implementation found for type " + typeof(T).Name);
            return (T)s;
        }

        public void Register<T>(T service)
        {
            Type t = typeof(T);
            m_services[t] = service;
            if (!t.IsInterface)
            {
                foreach (var i in t.GetInterfaces())
                {
                    // An interface shared by two registered classes maps to whichever one was
                    // registered last.
                    m_services[i] = service;
                }
            }
            if (service is INeedsUpdate) m_update.Add(((INeedsUpdate)service));
        }

        public void Dispose()
        {
            m_services.Clear();
            m_services = new Dictionary<Type, object>();
        }

        public void Update()
        {
            foreach (var item in m_update)
            {
                item.Update();
            }
        }
    }
}
