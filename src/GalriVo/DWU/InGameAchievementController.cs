/*
 * Runs the in-level achievements of a story level. On the first wave it looks up the level's
 * achievement list and attaches one achievement component per entry to this GameObject. Board
 * events such as matches, destroyed objects, touches, and phase starts and ends are passed to
 * every component in list order. Each wave begin re-initializes the components from the same level
 * data. When the board's finish stream reports true, each component gets a last phase finish
 * followed by completion.
 */
using System;
using GalriVo;
using GalriVo.DWU;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    public class InGameAchievementController : MonoBehaviour, IGemBoardControllerInterface, IGameStatusAtGemBoardOneMatch, IGameStatusAtDestroy,IGameStatusAtPlayerPhaseBegin,
                                                IGameStatusAtPlayerPhaseFinish,IGameStatusAtWaveBegin, IGameStatusAtWaveBeginForStory, IGameStatusAtPlayerTouchStatus
    {

        private InGameAchievementController() { }
        /// <summary>
        /// Level data behind the current components: m_AchievementComponentList[i] was built from
        /// m_LevelInfo.achievementList[i], and the wave-begin hook relies on that index match.
        /// </summary>
        private LevelInfo m_LevelInfo;
        List<AchievementComponent> m_AchievementComponentList = new List<AchievementComponent>();
        #region Controller Generate
        IObservable<Unit> IGemBoardControllerInterface.Init()
        {
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGemBoardControllerInterface.Run()
        {
            // The subscription is not tied to the returned observable, so Run itself completes at
            // once.
            GemBoard.GetInstance()
                .Finish()
                .Subscribe(result=> {
                    if (result)
                    {
                        // On a true result, each component gets OnPlayerPhaseFinish and then
                        // OnComplete, in that order, before the next component.
                        for(int i=0;i<m_AchievementComponentList.Count; i++)
                        {
                            m_AchievementComponentList[i].OnPlayerPhaseFinish();
                            m_AchievementComponentList[i].OnComplete();
                        }
                    }
                });         
            return Observable.ReturnUnit();
        }
        #endregion
        /// <summary>
        /// Every hook below forwards to each component in list order and completes at once; with no
        /// components, each one does nothing.
        /// </summary>
        IObservable<Unit> IGameStatusAtGemBoardOneMatch.Trigger(OneMatchData data)
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].OnGemMatch(data);
            }
            return Observable.ReturnUnit();
        }
        IObservable<Unit> IGameStatusAtDestroy.Trigger(GameObject obj)
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].OnGemDestroy(obj);
            }
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtPlayerPhaseBegin.Trigger()
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].OnPlayerPhaseBegin();
            }
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtPlayerTouchStatus.Trigger(bool touchStatus)
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].OnPlayerTouch(touchStatus);
            }
            return Observable.ReturnUnit();
        }

        IObservable<Unit> IGameStatusAtPlayerPhaseFinish.Trigger()
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].OnPlayerPhaseFinish();
            }
            return Observable.ReturnUnit();
        }

        /// <summary>
        /// Re-initializes each component with its own entry by index; with no components the loop
        /// does nothing, even when m_LevelInfo is null.
        /// </summary>
        IObservable<Unit> IGameStatusAtWaveBegin.Trigger()
        {
            for (int i = 0; i < m_AchievementComponentList.Count; i++)
            {
                m_AchievementComponentList[i].Init(m_LevelInfo.achievementList[i]);
            }
            return Observable.ReturnUnit();
        }
        IObservable<Unit> IGameStatusAtWaveBeginForStory.Trigger()
        {
            // Setup happens only on wave 0, so later waves keep the same components.
            if (GemBoard.GetInstance().currentWaveIndex.Value == 0)
            {
                // The display path is expected to be "pack/level"; a path without a '/' leaves
                // pathParts with one element and pathParts[1] throws.
                var pathParts = StageManager.GetInstance().CurrentDisplayPath.Value.Split('/');
                LevelInfo info = LevelAndAchievementSystem.Instance.GetLevelInfoByStoryPackNameAndLevelName(pathParts[0], pathParts[1]);
                SetUpAchievementComponent(info);
            }
            return Observable.ReturnUnit();
        }

        /**
         * 在适当的时机调用，创建成就组件和初始化成就组件
        */
        void SetUpAchievementComponent(LevelInfo info)
        {
            // Old components are destroyed and the list is cleared before new ones are added.
            // Unity delays the actual destruction to the end of the frame, but because the list is
            // cleared, no hook reaches them.
            for (int i = m_AchievementComponentList.Count - 1; i >= 0; i--)
            {
                Destroy(m_AchievementComponentList[i]);
            }
            m_AchievementComponentList.Clear();
            m_LevelInfo = info;
            // A null level leaves no components, so every hook becomes a no-op.
            if (info == null)
            {
                return;
            }
            for (int i=0; i< info.achievementList.Count; i++)
            {
                AchievementComponent component = null;
                // Type codes 1 to 6 each add a different component type to this GameObject.
                switch (info.achievementList[i].achievementType)
                {
                    case 1:
                        component=gameObject.AddComponent<EliminateAchievementComponent>();
                        break;
                    case 2:
                        component = gameObject.AddComponent<ClearGemAchievementComponent>();
                        break;
                    case 3:
                        component = gameObject.AddComponent<CompleteInNTurnsAchievementComponent>();
                        break;
                    case 4:
                        component = gameObject.AddComponent<WithoutLosingGemAchievementComponent>();
                        break;
                    case 5:
                        component = gameObject.AddComponent<WithoutLosingHpAchievementComponent>();
                        break;
                    case 6:
                        component = gameObject.AddComponent<ClearMoreGemsAchievementComponent>();
                        break;
                }
                component.Init(info.achievementList[i]);
                m_AchievementComponentList.Add(component);
            }
            
        }

    }
}
