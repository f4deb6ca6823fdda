using UnityEngine;

namespace People
{
    /// <summary>
    /// A cycle that starts on Start; Exit ends it.
    /// </summary>
    public class PeopleBase : MonoBehaviour
    {
        void Start()
        {
            Enter();
        }

        /// <summary>
        /// A new cycle replaces one still running.
        /// </summary>
        public virtual void Enter()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Stops what is left of the cycle.
        /// </summary>
        public virtual void Exit()
        {
            StopAllCoroutines();
        }
    }
}
