// Stand-in for the host framework's states manager (ArchitectureLayer.Architecture) and its States namespace:
// conditions set by the bricks, states reached when their condition holds, functions allowed while it does not.
using System.Collections.Generic;
using System.Threading;

namespace ArchitectureLayer.Architecture.States
{
    /// <summary>Kernel functions a brick may ask to launch.</summary>
    public enum Functions
    {
        ModulesData
    }

    /// <summary>Conditions a brick sets or clears.</summary>
    public enum Conditions
    {
        ModulesData
    }

    /// <summary>States a brick may wait for.</summary>
    public enum States
    {
        ModulesData
    }
}

namespace ArchitectureLayer.Architecture
{
    /// <summary>
    /// States manager of the stand-in kernel: a function can be launched while its condition is not set;
    /// a state is reached while its condition is set.
    /// </summary>
    public class StatesManager
    {
        private readonly object statesLock = new object();
        private readonly HashSet<string> conditions = new HashSet<string>();

        private const int WaitTimeout = 5000;

        /// <summary>Whether the function can be launched: its condition is not already set.</summary>
        public bool FunctionCanBeLaunched(States.Functions function)
        {
            lock (statesLock)
            {
                return !conditions.Contains(function.ToString());
            }
        }

        /// <summary>Sets or clears a condition.</summary>
        public void ChangeCondition(States.Conditions condition, bool value)
        {
            lock (statesLock)
            {
                if (value)
                {
                    conditions.Add(condition.ToString());
                }
                else
                {
                    conditions.Remove(condition.ToString());
                }
                Monitor.PulseAll(statesLock);
            }
        }

        /// <summary>Waits until the state's condition is set; false after five seconds.</summary>
        public bool WaitForState(States.States state)
        {
            string key = state.ToString();
            lock (statesLock)
            {
                int remaining = WaitTimeout;
                while (!conditions.Contains(key))
                {
                    int started = System.Environment.TickCount;
                    if (remaining <= 0 || !Monitor.Wait(statesLock, remaining))
                    {
                        return conditions.Contains(key);
                    }
                    remaining -= System.Environment.TickCount - started;
                }
                return true;
            }
        }
    }
}
