using System;

namespace TaldaRio
{
    /// <summary>
    /// Helpers on callbacks that may be null.
    /// </summary>
    public static class FuncExt
    {
        /// <summary>
        /// The callback, or one that does nothing when it is null.
        /// </summary>
        public static Action<T> Defaulting<T>(this Action<T> action)
        {
            return action ?? (_ => { });
        }

        /// <summary>
        /// A callback that runs 'before' first and then the callback itself, if there is one.
        /// </summary>
        public static Action<T> Precompose<T>(this Action<T> action, Action<T> before)
        {
            return t =>
            {
                before(t);
                if (action != null)
                {
                    action(t);
                }
            };
        }

        /// <summary>
        /// Calls the function if there is one, else gives the default of its result.
        /// </summary>
        public static R SafeApply<T1, T2, R>(this Func<T1, T2, R> f, T1 a, T2 b)
        {
            return f != null ? f(a, b) : default(R);
        }
    }
}
