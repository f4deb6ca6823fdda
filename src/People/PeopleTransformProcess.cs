/*
 * Moves a set of transforms among their own positions several times in a row. Each of RandomCount
 * cycles takes the targets' current positions, shuffles them, and starts one interpolation
 * coroutine per target toward its new position. After one cycle's wait, any movers still running
 * are stopped and the next cycle begins; after the last cycle Exit is called. RealTime switches
 * both the wait and the interpolation to unscaled time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace People
{
    /// <summary>
    /// 关于PeopleTransformProcess里一个概念
    /// 一个随机周期：是一个停留周期和一个过渡周期
    /// </summary>
    public class PeopleTransformProcess : PeopleBase
    {
        public bool RealTime;

        [ArrayEx]
        public Transform[] targets = new Transform[1];

        public float StillTime = 5;

        public int RandomCount = 10;

        public override void Enter()
        {
            base.Enter();
            StartCoroutine(Process());
        }

        private System.Collections.IEnumerator Process()
        {
            // StillTime 5 and RandomCount 10 give 0.5 s per cycle. A RandomCount of 0 skips the
            // loop and calls Exit at once.
            float wait = StillTime / RandomCount;
            for(int i=0;i<RandomCount;i++)
            {
                List<Coroutine> coroutines = new List<Coroutine>();
                Vector3[] posList = targets.Select(q => q.position).ToArray();
                // Ordering by a random key shuffles the positions, and a target may draw its own
                // position.
                posList = posList.OrderBy(q => Random.Range(0, 10f)).ToArray();
                for (int ix = 0; ix < posList.Length; ix++)
                {
                    // posList comes from targets, so both arrays have the same length and the
                    // indices line up.
                    var ins = StartCoroutine(moveTarget(targets[ix], posList[ix], wait));
                    coroutines.Add(ins);
                }

                //等待周期结束
                if (RealTime)
                    yield return new WaitForSecondsRealtime(wait);
                else
                    yield return new WaitForSeconds(wait);

                // Stops movers that have not yet reached their end so they cannot carry into the
                // next cycle.
                foreach (var item in coroutines)
                    StopCoroutine(item);
                coroutines.Clear();
            }

            Exit();
        }

        /// <summary>
        /// 移动牵涉对象到指定位置
        /// </summary>
        /// <param name="tar"></param>
        /// <param name="posB"></param>
        /// <param name="during"></param>
        /// <returns></returns>
        private System.Collections.IEnumerator moveTarget(Transform tar, Vector3 posB, float during)
        {
            float t = 0;
            Vector3 posA = tar.position;
            while (t < during)
            {
                // Yields before stepping, so movement starts on the next frame. Lerp clamps
                // t/during at 1, so the final step lands exactly on posB.
                yield return null;
                t += RealTime ? Time.unscaledDeltaTime : Time.deltaTime;
                tar.position = Vector3.Lerp(posA, posB, t / during);
            }
        }
    }
}
