// Stand-in for UnityEngine.MonoBehaviour (headless): life cycle state, coroutines, Invoke.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = Player.FindMessage(GetType(), methodName, null);
            if (m == null || m.GetParameters().Length > 0 || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Scheduler.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(IEnumerator routine) { Scheduler.Stop(this, c => c.routine == routine); }
        public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Scheduler.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Scheduler.Invoke(this, methodName, time); }
    }
}
