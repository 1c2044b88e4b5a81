/*
 * Holds a Unity object that becomes available later, moving from Pending through Processing to
 * Ready. Transitions are not enforced: SetProcessing and SetValue work from any state,
 * SetValue(null) still reports ready, and Reset clears the value and returns to Pending.
 */
namespace TaldaRio
{
    public class Future<T> where T : UnityEngine.Object
    {
        public Future()
        {
            state = FutureState.Pending;
            return;
        }

        /// <summary>
        /// Null until SetValue is called, and null again after Reset.
        /// </summary>
        public T Value { get; private set; }
        private FutureState state;

        public bool IsPending()
        {
            return state == FutureState.Pending;
        }

        public bool IsProcessing()
        {
            return state == FutureState.Processing;
        }

        public bool IsReady()
        {
            return state == FutureState.Ready;
        }

        public void Reset()
        {
            Value = null;
            state = FutureState.Pending;
            return;
        }

        public void SetProcessing()
        {
            state = FutureState.Processing;
            return;
        }

        public void SetValue(T value)
        {
            Value = value;
            state = FutureState.Ready;
            return;
        }

        private enum FutureState
        {
            Pending,
            Processing,
            Ready
        }
    }
}
