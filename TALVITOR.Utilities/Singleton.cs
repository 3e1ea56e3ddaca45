/*
 * Provides one lazily created, shared instance of T per closed generic type, using double-checked
 * locking on a volatile field so that concurrent first calls construct it once. T must declare a
 * parameterless private or protected constructor, which is found by reflection; without one,
 * NotSupportedException is thrown.
 */
using System;
using System.Reflection;

namespace TALVITOR.Utilities
{
    /// <summary>
    /// This class implements a thread safe
    /// generic singleton object
    /// </summary>
    public class Singleton<T>
        where T : class
    {
        private static volatile T _inst;
        private static object _syncObj = new object();

        public static T Instance
        {
            get
            {
                if (null == _inst)
                {
                    lock (_syncObj)
                    {
                        // The second check under the lock stops a thread that waited on the lock
                        // from building another instance.
                        if (null == _inst)
                        {
                            ConstructorInfo ctor = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
                            // Rejects a missing or internal constructor; a public constructor is
                            // not found by a NonPublic lookup, so it fails too.
                            Assert.IsFalse<NotSupportedException>(ctor == null || ctor.IsAssembly, "For a Singleton Instance a Private or Protected constructor is required ['{0}']", typeof(T).Name);
                            _inst = ctor.Invoke(null) as T;
                        }
                    }
                }
                return _inst;
            }
        }
    }
}
