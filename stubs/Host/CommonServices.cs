// Stand-in for the host application's shared services (Maps.Common.Services, Maps.Common.Utils,
// Maps.LoggingService), written for this build.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;

namespace Maps.Common.Services
{
    /// <summary>
    /// The host's service registry: the host registers its services, the plug-in looks them up.
    /// </summary>
    public static class MapsServices
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// The host's side: registers a service, or removes it when null is given.
        /// </summary>
        public static void RegisterService<T>(T service) where T : class
        {
            if (service == null)
            {
                services.TryRemove(typeof(T), out _);
            }
            else
            {
                services[typeof(T)] = service;
            }
        }

        /// <summary>
        /// The registered service, or null when the host has none.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out object service) ? (T)service : null;
        }
    }
}

namespace Maps.Common.Utils
{
    /// <summary>
    /// Sets the thread's culture to the invariant one until disposed, then restores it.
    /// </summary>
    public sealed class CultureBlock : IDisposable
    {
        private readonly CultureInfo culture;

        private CultureBlock()
        {
            culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public static CultureBlock UseInvariantCulture()
        {
            return new CultureBlock();
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}

namespace Maps.LoggingService
{
    /// <summary>
    /// The host's log: writes each message with its level and source to standard error.
    /// </summary>
    public static class Log
    {
        public static void Error(object source, string message, Exception exception = null)
        {
            Write("ERROR", source, exception == null ? message : message + ": " + exception.Message);
        }

        public static void Warning(object source, string message)
        {
            Write("WARNING", source, message);
        }

        public static void Info(object source, string message, string member, params object[] args)
        {
            Write("INFO", source, member + ": " + (args.Length == 0 ? message : string.Format(message, args)));
        }

        private static void Write(string level, object source, string message)
        {
            var name = source is Type type ? type.Name : source?.GetType().Name;
            Console.Error.WriteLine($"{level} [{name}] {message}");
        }
    }
}
