// Stand-in for the Windows CE power manager (a device service). This machine has no power
// notifications: the queue stays empty and the system state reads as On.
using System;
using System.Text;

namespace _Common.Controls
{
    /// <summary>
    /// Power-notification wrapper: PowerNotify is raised for each queued power broadcast.
    /// </summary>
    internal class PowerManager : IDisposable
    {
        [Flags]
        internal enum MessageTypes { Transition = 0x1, Resume = 0x2 }

        [Flags]
        internal enum SystemPowerStates
        {
            On = 0x00010000, Off = 0x00020000, Critical = 0x00040000, Boot = 0x00080000,
            Idle = 0x00100000, Suspend = 0x00200000, Reset = 0x00800000
        }

        internal class PowerInfo
        {
            internal MessageTypes Message;
            internal SystemPowerStates Flags;
        }

        internal event EventHandler PowerNotify;

        internal void EnableNotifications() { }

        /// <summary>No broadcast is ever queued here: an empty notification.</summary>
        internal PowerInfo GetNextPowerInfo()
        {
            return new PowerInfo();
        }

        /// <summary>Writes the state name and flags; returns 0 (no error).</summary>
        internal int GetSystemPowerState(StringBuilder system_state_name, out SystemPowerStates system_state_flags)
        {
            system_state_name.Append("on");
            system_state_flags = SystemPowerStates.On;
            return 0;
        }

        public void Dispose() { }
    }
}
