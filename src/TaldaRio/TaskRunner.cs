using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Runs work handed over from other threads (sockets, callbacks of outside libraries) on the
    /// main thread, in the order it was queued, on the runner's next Update. EntryScene creates the
    /// runner; work queued before that waits until it exists.
    /// </summary>
    public class TaskRunner : PersistentSingleton<TaskRunner, HideInHierarchy>
    {
        private static readonly List<Action> queued = new List<Action>();

        private readonly List<Action> running = new List<Action>();

        public static void QueueOnMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            lock (queued)
            {
                queued.Add(action);
            }
        }

        private void Update()
        {
            lock (queued)
            {
                running.AddRange(queued);
                queued.Clear();
            }

            // A failing task is logged and does not stop the ones after it.
            for (int i = 0; i < running.Count; i++)
            {
                try
                {
                    running[i]();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            running.Clear();
        }
    }
}
