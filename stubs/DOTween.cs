// Stand-in for DOTween (DG.Tweening), which no registry here serves: tweens that a hidden updater
// object advances every frame, as DOTween's own does, and that stop when their target is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
        internal Component target;
        internal float duration, elapsed;
        internal Action<float> apply;
        internal Action onComplete;

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        static TweenUpdater updater;

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localPosition;
            // Tweens here are linear in p, whereas DOTween's default ease is OutQuad.
            return Play(target, duration, p => target.localPosition = Vector3.Lerp(start, endValue, p));
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion start = target.localRotation;
            return Play(target, duration, p => target.localRotation = Quaternion.Lerp(start, endValue, p));
        }

        // Swells by punch and settles back to the starting scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration)
        {
            Vector3 start = target.localScale;
            // A single swell here; DOTween's punch springs back and forth several times before
            // settling.
            return Play(target, duration, p => target.localScale = start + punch * (MathF.Sin(p * MathF.PI) * (1f - p)));
        }

        // Shakes about z by up to strength degrees, fading back to the starting rotation.
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            Quaternion start = target.localRotation;
            // vibrato, randomness and fadeOut are ignored and only z shakes; DOTween shakes all
            // three axes for a float strength.
            return Play(target, duration, p => target.localRotation = start * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-strength, strength) * (1f - p)));
        }

        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            Color start = target.backgroundColor;
            return Play(target, duration, p => target.backgroundColor = Color.Lerp(start, endValue, p));
        }

        static Tweener Play(Component target, float duration, Action<float> apply)
        {
            if (updater == null) { updater = new GameObject("[DOTween]").AddComponent<TweenUpdater>(); }
            Tweener tween = new Tweener { target = target, duration = duration, apply = apply };
            updater.tweens.Add(tween);
            return tween;
        }
    }

    class TweenUpdater : MonoBehaviour
    {
        internal readonly List<Tweener> tweens = new List<Tweener>();

        void Update()
        {
            foreach (Tweener tween in tweens.ToArray())
            {
                tweens.Remove(tween);
                if (tween.target == null) { continue; }
                tween.elapsed += Time.deltaTime;
                float p = Math.Min(tween.elapsed / tween.duration, 1f);
                tween.apply(p);
                if (p < 1f) { tweens.Add(tween); }
                else { tween.onComplete?.Invoke(); }
            }
        }
    }
}
