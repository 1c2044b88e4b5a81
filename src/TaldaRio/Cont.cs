using System;
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// Continuations: a step that ends later is an Action&lt;Action&lt;T&gt;&gt;, which is handed
    /// the callback that receives its result. These helpers chain such steps; nothing runs until
    /// Run is called.
    /// </summary>
    public static class Cont
    {
        /// <summary>
        /// Runs the step and drops its result.
        /// </summary>
        public static void Run<T>(Action<Action<T>> cont)
        {
            cont(_ => { });
        }

        /// <summary>
        /// Passes the step's result through f.
        /// </summary>
        public static Action<Action<R>> MapCont<T, R>(this Action<Action<T>> cont, Func<T, R> f)
        {
            return k => cont(t => k(f(t)));
        }

        /// <summary>
        /// Hands the step's result to f, then ends with Unit.
        /// </summary>
        public static Action<Action<Unit>> MapCont<T>(this Action<Action<T>> cont, Action<T> f)
        {
            return k => cont(t =>
            {
                f(t);
                k(Unit.U);
            });
        }

        /// <summary>
        /// Runs body(i) for i from 'from' up to (not including) 'to', one after the other. A body
        /// that ends with false stops the loop.
        /// </summary>
        public static Action<Action<Unit>> For(int from, int to, Func<int, Action<Action<bool>>> body)
        {
            return k => ForStep(from, to, body, k);
        }

        private static void ForStep(int i, int to, Func<int, Action<Action<bool>>> body, Action<Unit> k)
        {
            if (i >= to)
            {
                k(Unit.U);
                return;
            }

            body(i)(goOn =>
            {
                if (goOn)
                {
                    ForStep(i + 1, to, body, k);
                }
                else
                {
                    k(Unit.U);
                }
            });
        }

        /// <summary>
        /// Runs body for each item, one after the other. A body that ends with false stops the
        /// loop.
        /// </summary>
        public static Action<Action<Unit>> ForEach<T>(this IEnumerable<T> items, Func<T, Action<Action<bool>>> body)
        {
            return k => ForEachStep(items.GetEnumerator(), body, k);
        }

        private static void ForEachStep<T>(IEnumerator<T> items, Func<T, Action<Action<bool>>> body, Action<Unit> k)
        {
            if (!items.MoveNext())
            {
                items.Dispose();
                k(Unit.U);
                return;
            }

            body(items.Current)(goOn =>
            {
                if (goOn)
                {
                    ForEachStep(items, body, k);
                }
                else
                {
                    items.Dispose();
                    k(Unit.U);
                }
            });
        }
    }
}
