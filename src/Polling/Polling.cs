using System;

namespace _Common.Survey.Polling
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class Polling
    {
        internal Polling(_Common.Survey._Application app) { }
        internal event PollingFinishedDelegate PollingFinishedEvent;
        internal void ObservePoint(string mode) { throw new NotImplementedException(); }
        internal bool Cancelled;
        internal string StatusMessage;
        internal int HDeg;
        internal int HMin;
        internal int VDeg;
        internal int VMin;
        internal double HSec;
        internal double VSec;
        internal double HD;
        internal double SD;
        internal double HD_M;
        internal double SD_M;
    }

    internal delegate void PollingFinishedDelegate();
}
