/*
 * Maps a requested type to the factory delegate registered for it. Create casts the stored
 * delegate back to the matching Func shape and calls it, and throws when nothing is registered for
 * the type.
 */
using System;
using System.Collections.Generic;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>Makes the pages and windows that code below the program asks for by interface; the App registers them.</summary>
    public static class ControlCreator
    {
        private static readonly Dictionary<Type, Delegate> creators = new Dictionary<Type, Delegate>();

        public static void RegistryCreator<T>(Func<T> creator)
        {
            // Both overloads share one key per type, so a later registration of either shape
            // replaces the earlier one.
            creators[typeof(T)] = creator;
        }

        public static void RegistryCreator<T>(Func<object, object, T> creator)
        {
            creators[typeof(T)] = creator;
        }

        public static T Create<T>()
        {
            // Throws InvalidCastException if T was registered with the two-argument overload. The
            // two-argument Create throws the same way for a no-argument registration.
            return ((Func<T>)Creator<T>())();
        }

        public static T Create<T>(object param1, object param2)
        {
            return ((Func<object, object, T>)Creator<T>())(param1, param2);
        }

        private static Delegate Creator<T>()
        {
            Delegate creator;
            if (!creators.TryGetValue(typeof(T), out creator))
            {
                throw new InvalidOperationException("No creator is registered for " + typeof(T).Name + ".");
            }
            return creator;
        }
    }
}
