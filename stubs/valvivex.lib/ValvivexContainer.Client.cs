// Stand-in for the client half of the vendor's valvivex.lib service container: registrations of the components a client process
// resolves (SMS component, evrovio invoker factory) and the central reporting of failed background operations.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace valvivex.lib
{
    public partial class ValvivexContainer
    {
        private static readonly ConcurrentDictionary<Type, Func<object>> registrations = new ConcurrentDictionary<Type, Func<object>>();

        static ValvivexContainer()
        {
            Register<evrovio.IEvrovioInvokerFactory>(() => new evrovio.EvrovioInvokerFactory());
        }

        public static void Register<T>(Func<T> factory) where T : class
        {
            registrations[typeof(T)] = () => factory();
        }

        private static bool tryResolveRegistered<T>(out T result)
        {
            if (registrations.TryGetValue(typeof(T), out Func<object> factory))
            {
                result = (T)factory();
                return true;
            }
            result = default(T);
            return false;
        }

        public static void FailException(Exception ex, string operation = null, StackTrace stackTrace = null, string[] args = null, object context = null)
        {
            Trace.WriteLine($"FAIL|{DateTime.Now:o}|{operation}|{(args == null ? "" : string.Join(",", args))}|{context}|{ex}|{stackTrace}");
        }

        public static void LogException(Exception ex, string operation = null, StackTrace stackTrace = null, object context = null)
        {
            Trace.WriteLine($"EXCEPTION|{DateTime.Now:o}|{operation}|{context}|{ex}|{stackTrace}");
        }
    }
}
