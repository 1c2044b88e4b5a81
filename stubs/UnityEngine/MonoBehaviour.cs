// Stand-in for the Unity engine: MonoBehaviour, coroutines and yield instructions (run by StandInEngine).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        internal Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (isDestroyed || ReferenceEquals(gameObject, null) || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            StandInEngine.StartCoroutine(c);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = StandInEngine.FindMessage(GetType(), methodName, value != null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
            return StartCoroutine(routine, methodName);
        }

        public Coroutine StartCoroutine_Auto(IEnumerator routine)
        {
            return StartCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            StandInEngine.StopCoroutines(this, c => routine != null && ReferenceEquals(c.routine, routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            StandInEngine.StopCoroutines(this, c => ReferenceEquals(c, routine));
        }

        public void StopCoroutine(string methodName)
        {
            StandInEngine.StopCoroutines(this, c => c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            StandInEngine.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            StandInEngine.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            StandInEngine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            StandInEngine.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            StandInEngine.CancelInvoke(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return StandInEngine.IsInvoking(this, methodName);
        }

        public bool IsInvoking()
        {
            return StandInEngine.IsInvoking(this, null);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public partial class YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed partial class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal object waitFor;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool done;
        internal Coroutine waitingParent;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            get { return done ? 1f : progressValue; }
        }

        public bool allowSceneActivation = true;
        public int priority;
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset
        {
            get { return loaded; }
        }
    }
}
