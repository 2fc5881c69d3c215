using System;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    /// <summary>
    /// One level achievement during play: InGameAchievementController forwards the board's events
    /// and calls OnComplete when the wave is won; the achievement is recorded as unlocked only if
    /// its condition held. Init takes the detail at every wave begin and keeps the count, so it
    /// carries across the level's waves.
    /// </summary>
    public abstract class AchievementComponent : MonoBehaviour
    {
        protected AchievementDetail m_Detail;
        protected int m_Count;

        public virtual void Init(AchievementDetail detail)
        {
            m_Detail = detail;
        }

        public virtual void OnGemMatch(OneMatchData data) { }
        public virtual void OnGemDestroy(GameObject obj) { }
        public virtual void OnPlayerPhaseBegin() { }
        public virtual void OnPlayerPhaseFinish() { }
        public virtual void OnPlayerTouch(bool touching) { }

        public void OnComplete()
        {
            if (IsAchieved())
            {
                LevelAndAchievementSystem.Instance.Unlock(m_Detail.id);
            }
        }

        protected abstract bool IsAchieved();

        /// <summary>
        /// Whether the piece counts: it carries the achievement's flag, or the flag is empty.
        /// </summary>
        protected bool Counts(GameObject obj)
        {
            if (string.IsNullOrEmpty(m_Detail.flag))
            {
                return true;
            }
            GameFlags flags = obj.GetComponent<GameFlags>();
            return flags != null && flags.HasFlag(m_Detail.flag);
        }

        protected int CountGems(OneMatchData data)
        {
            int count = 0;
            foreach (var gem in data.gems)
            {
                if (Counts(gem))
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>Destroy at least value counted pieces, by any means.</summary>
    public class EliminateAchievementComponent : AchievementComponent
    {
        public override void OnGemDestroy(GameObject obj)
        {
            if (Counts(obj)) m_Count++;
        }

        protected override bool IsAchieved() { return m_Count >= m_Detail.value; }
    }

    /// <summary>Clear at least value counted gems by matching.</summary>
    public class ClearGemAchievementComponent : AchievementComponent
    {
        public override void OnGemMatch(OneMatchData data)
        {
            m_Count += CountGems(data);
        }

        protected override bool IsAchieved() { return m_Count >= m_Detail.value; }
    }

    /// <summary>Win within value player turns; a turn counts once it has begun and finished.</summary>
    public class CompleteInNTurnsAchievementComponent : AchievementComponent
    {
        private bool m_InTurn;

        public override void Init(AchievementDetail detail)
        {
            base.Init(detail);
            m_InTurn = false;
        }

        public override void OnPlayerPhaseBegin() { m_InTurn = true; }

        public override void OnPlayerPhaseFinish()
        {
            if (m_InTurn) m_Count++;
            m_InTurn = false;
        }

        protected override bool IsAchieved() { return m_Count <= m_Detail.value; }
    }

    /// <summary>Win with no counted piece destroyed.</summary>
    public class WithoutLosingGemAchievementComponent : AchievementComponent
    {
        public override void OnGemDestroy(GameObject obj)
        {
            if (Counts(obj)) m_Count++;
        }

        protected override bool IsAchieved() { return m_Count == 0; }
    }

    /// <summary>Win with the player's HP never going down.</summary>
    public class WithoutLosingHpAchievementComponent : AchievementComponent
    {
        private IDisposable m_HpDispose;

        public override void Init(AchievementDetail detail)
        {
            base.Init(detail);
            if (m_HpDispose != null) m_HpDispose.Dispose();
            GameHP hp = GameWorld.GetInstance().Player.GetComponent<GameHP>();
            m_HpDispose = hp == null ? null : hp.hp.Pairwise()
                .Where(pair => pair.Current < pair.Previous)
                .Subscribe(_ => m_Count++)
                .AddTo(this);
        }

        protected override bool IsAchieved() { return m_Count == 0; }
    }

    /// <summary>Clear at least value counted gems in one match.</summary>
    public class ClearMoreGemsAchievementComponent : AchievementComponent
    {
        public override void OnGemMatch(OneMatchData data)
        {
            m_Count = Math.Max(m_Count, CountGems(data));
        }

        protected override bool IsAchieved() { return m_Count >= m_Detail.value; }
    }
}
