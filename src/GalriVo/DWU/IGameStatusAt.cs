/*
 * Declares the game-event hooks, one interface per event, that a component implements to react to
 * a moment of play. Every hook returns IObservable<Unit>, so a handler's work can be observed as
 * it runs, not only started. Events with data pass the object involved, the match data, a phase
 * number, the lose count or the touch state. The interfaces share no state and require no order
 * among themselves.
 */
using System;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    // Game events, sent by name through GameRxUtil.DoRxComponents[BySequence]<T, Unit>(..., "Trigger", ...):
    // each interface declares exactly one method of that name.
    public interface IGameStatusAtMyPhase
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtDestroy
    {
        /// <summary>
        /// AtDestroy and AtDestroyDone have the same signature. Only the interface a component
        /// implements tells these two events apart.
        /// </summary>
        IObservable<Unit> Trigger(GameObject obj);
    }
    public interface IGameStatusAtDestroyDone
    {
        IObservable<Unit> Trigger(GameObject obj);
    }
    public interface IGameStatusAtEnemyPhaseBegin
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtTouchGrid
    {
        IObservable<Unit> Trigger(GameObject grid);
    }
    public interface IGameStatusAtCheckGemBoard
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtWaveBeginForStory
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtWaveBegin
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtPlayerPhaseBegin
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtPlayerPhaseFinish
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtNeurtalPhase
    {
        /// <summary>
        /// Receives the phase as an int. IGameStatusAtLose is the only other hook here that takes a
        /// number.
        /// </summary>
        IObservable<Unit> Trigger(int phase);
    }
    public interface IGameStatusAtWaveFinishForStory
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtWin
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtWaveFinish
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtLose
    {
        IObservable<Unit> Trigger(int currentQty);
    }
    public interface IGameStatusAtFillFinish
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtPlayerTouchStatus
    {
        /// <summary>
        /// The only hook with a bool argument: one handler receives the touch state, with no
        /// separate begin and end events.
        /// </summary>
        IObservable<Unit> Trigger(bool touchStatus);
    }
    public interface IGameStatusAtMoveGemTimeout
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtGemNoMatch
    {
        IObservable<Unit> Trigger(GameObject gem);
    }
    public interface IGameStatusAtGemBoardCheckMatch
    {
        /// <summary>
        /// Has the same OneMatchData signature as IGameStatusAtGemBoardOneMatch. Only the interface
        /// type tells the two apart.
        /// </summary>
        IObservable<Unit> Trigger(OneMatchData matchData);
    }
    public interface IGameStatusAtGemMatch
    {
        IObservable<Unit> Trigger(GameObject gem);
    }
    public interface IGameStatusAtGemMatchDone
    {
        IObservable<Unit> Trigger(GameObject obj);
    }
    public interface IGameStatusAtGemBoardOneMatch
    {
        IObservable<Unit> Trigger(OneMatchData data);
    }
    public interface IGameStatusAtFullCharged
    {
        IObservable<Unit> Trigger();
    }
    public interface IGameStatusAtGemChanged
    {
        IObservable<Unit> Trigger(GameObject obj);
    }
}
