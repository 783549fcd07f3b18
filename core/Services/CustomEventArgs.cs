/*
 * Event arguments that carry one value of any type, set at construction.
 */
using System;

namespace PellaRa.BridaRa.Services
{
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T arg)
        {
            Arg = arg;
        }

        public T Arg { get; private set; }
    }
}
