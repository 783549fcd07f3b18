using System;

namespace PellaRa.BridaRa.Algorithms.EventArg
{
    /// <summary>Event data of an algorithm step; it carries nothing beyond the event itself.</summary>
    public class AlgorithmEventArgs : EventArgs
    {
    }
}
