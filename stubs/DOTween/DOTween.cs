// Stand-in for DOTween (DG.Tweening), which NuGet does not serve: DOShakePosition really shakes the
// transform on the frame loop for its duration, then runs the OnComplete callback.
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        internal TweenCallback onComplete;

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        class TweenRunner : MonoBehaviour
        {
        }

        static TweenRunner runner;

        /// <summary>
        /// Moves the local position to a new random offset vibrato times a second, the offset fading
        /// from strength to zero over the duration; the start position is restored at the end.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10)
        {
            if (!runner)
            {
                runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
            }
            var tween = new Tweener();
            runner.StartCoroutine(Shake(target, duration, strength, vibrato, tween));
            return tween;
        }

        static IEnumerator Shake(Transform target, float duration, Vector3 strength, int vibrato, Tweener tween)
        {
            var start = target.localPosition;
            float t = 0, nextMove = 0;
            while (t < duration)
            {
                if (t >= nextMove)
                {
                    var fade = 1 - t / duration;
                    target.localPosition = start + new Vector3(Random.Range(-strength.x, strength.x), Random.Range(-strength.y, strength.y), Random.Range(-strength.z, strength.z)) * fade;
                    nextMove += 1f / System.Math.Max(vibrato, 1);
                }
                yield return null;
                if (!target)
                {
                    yield break;
                }
                t += Time.deltaTime;
            }
            target.localPosition = start;
            tween.onComplete?.Invoke();
        }
    }
}
