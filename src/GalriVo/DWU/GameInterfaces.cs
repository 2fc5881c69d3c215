using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace GalriVo.DWU
{
    /// <summary>
    /// An attribute added by name from the stage config (GameRxUtil.DoRxInitAttribute). A null
    /// task means the attribute is ready at once.
    /// </summary>
    public interface IGameAttributeInterface
    {
        IObservable<Unit> Init(AttributeConfig attribute);
    }

    /// <summary>
    /// An ability effect, applied by AbilityManager to the targets its cast found.
    /// </summary>
    public interface IAbilityInterface
    {
        IObservable<Unit> Cast(GameObject caster, List<GameObject> targets);
    }

    /// <summary>
    /// An ability cast: Init may do the whole work, Search gives the targets (null or empty: no
    /// effect runs).
    /// </summary>
    public interface IAbilityCastInterface
    {
        IObservable<Unit> Init(GameObject caster);
        IObservable<List<GameObject>> Search(GameObject caster);
    }

    /// <summary>
    /// A board controller; GemBoard calls Init on each at board set-up and Run when it starts.
    /// </summary>
    public interface IGemBoardControllerInterface
    {
        IObservable<Unit> Init();
        IObservable<Unit> Run();
    }

    /// <summary>
    /// A fill rule; emits whether it placed any gem.
    /// </summary>
    public interface IGemBoardFillInterface
    {
        IObservable<bool> FillGems();
    }

    /// <summary>
    /// A match rule; adds the gems it matches to the data.
    /// </summary>
    public interface IGemBoardMatchRuleInterface
    {
        IObservable<Unit> DoMatch(OneMatchData data);
    }

    /// <summary>
    /// Marks an ability effect component that is removed from a gem surviving match damage.
    /// </summary>
    public interface IAbilityFXInterface
    {
    }
}
