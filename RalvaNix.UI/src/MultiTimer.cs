/*
 * Schedules payloads for due times and raises Elapsed for each once its time has passed, using one
 * polling loop that the constructor starts in the background. Add and the loop share a sorted list
 * guarded by a lock, and StopAll clears it and ends the loop for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalvaNix.UI
{
    public class MultiTimer<T> where T : class, new()
    {
        public event Action<T> Elapsed;
        /// <summary>
        /// Keyed by due time in ascending order, so First is the earliest; payloads with exactly
        /// the same due time share one entry.
        /// </summary>
        private readonly SortedList<DateTime, List<T>> _actions = new SortedList<DateTime, List<T>>();
        private readonly object _lock = new object();
        private bool _isRunning = true;

        public MultiTimer()
        {
            Task.Run(Check);
        }

        public void Add(DateTime dueTime, T content)
        {
            lock (_lock)
            {
                if (_actions.ContainsKey(dueTime))
                {
                    _actions[dueTime].Add(content);
                }
                else
                {
                    _actions.Add(dueTime, new List<T> { content });
                }
            }
        }

        /// <summary>
        /// After this the loop exits, and later Add calls are stored but never raised.
        /// </summary>
        public void StopAll()
        {
            lock (_lock)
            {
                _isRunning = false;
                _actions.Clear();
            }
        }

        private void Check()
        {
            while (_isRunning)
            {
                try
                {
                    lock (_lock)
                    {
                        // Without an Elapsed subscriber nothing is dequeued, so due items wait
                        // until one subscribes.
                        while (_actions.Count > 0 && Elapsed != null)
                        {
                            var action = _actions.First();
                            // Due times are compared with DateTime.Now, so callers should pass
                            // local times.
                            if (action.Key > DateTime.Now)
                            {
                                break;
                            }

                            foreach (var value in action.Value)
                            {
                                // Each payload is raised on its own task, so handlers for the same
                                // due time may run concurrently and in any order, and the lock is
                                // not held during them.
                                Task.Run(() => { Elapsed.Invoke(value); });
                            }

                            _actions.Remove(action.Key);
                        }
                    }

                    // Polls roughly every 10 ms, so an item fires up to about that late after its
                    // due time, plus scheduling delay.
                    Thread.Sleep(10);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
