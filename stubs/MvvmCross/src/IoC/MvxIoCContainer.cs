// Stand-in of MvvmCross: the IoC container (singletons, types built per resolve with constructor injection).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.IoC
{
    internal sealed class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly object iLock = new object();
        private readonly Dictionary<Type, Func<object>> iResolvers = new Dictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class
        {
            if (!TryResolve(typeof(T), out var resolved))
            {
                throw new InvalidOperationException("Failed to resolve type " + typeof(T).FullName);
            }
            return (T)resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = found ? (T)value : null;
            return found;
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            lock (iLock)
            {
                iResolvers[typeof(TInterface)] = () => theObject;
            }
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            lock (iLock)
            {
                iResolvers[typeof(TFrom)] = () => Construct(typeof(TTo));
            }
        }

        // Builds a type through its widest public constructor whose parameters are all registered (or optional).
        internal object Construct(Type aType)
        {
            foreach (var ctor in aType.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var args = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    if (TryResolve(parameters[i].ParameterType, out var arg))
                    {
                        args[i] = arg;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        args[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        ok = false;
                    }
                }
                if (ok)
                {
                    return ctor.Invoke(args);
                }
            }
            throw new InvalidOperationException("No constructor of " + aType.FullName + " can be satisfied from the container");
        }

        private bool TryResolve(Type aType, out object aResolved)
        {
            Func<object> resolver;
            lock (iLock)
            {
                iResolvers.TryGetValue(aType, out resolver);
            }
            aResolved = resolver?.Invoke();
            return resolver != null;
        }
    }
}
