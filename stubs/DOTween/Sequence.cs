// Stand-in for DG.Tweening.Sequence (headless): tweens placed on one timeline that loops as a whole.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        public Sequence() { ease = Ease.Linear; }

        /// <summary>Adds the tween after everything already in the sequence.</summary>
        public Sequence Append(Tween t) => Insert(duration, t);

        /// <summary>Adds the tween at the start of the last one added.</summary>
        public Sequence Join(Tween t) => Insert(lastStart, t);

        /// <summary>Adds the tween at the given time of the sequence.</summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Adopt(t);
            atPosition += t.delay; t.delay = 0;
            items.Add((atPosition, t));
            lastStart = atPosition;
            duration = Math.Max(duration, atPosition + t.Duration(true));
            return this;
        }

        internal override void Goto(float position)
        {
            foreach (var (start, t) in items)
            {
                float local = position - start;
                if (!t.started && local < 0) continue;
                t.GotoElapsed(Math.Clamp(local, 0f, t.Duration(true)));
            }
        }
    }
}
