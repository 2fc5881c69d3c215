/*
 * Three components that cast a configured ability when the game reaches a status: a wave
 * finishing, a wave finishing in story mode, or a win. Each reads only an ability id at attribute
 * init. When its Trigger is called, it casts that ability with its own game object as the caster.
 */
using System;
using UnityEngine;
using Debug = GalriVo.DWU.Debug;
using UniRx;
using System.Linq;

namespace GalriVo.DWU
{
    // Trigger abilities when a wave finished
    
    public class TriggerOnWaveFinish : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWaveFinish
    {
        protected int abilityID;

        #region implemented abstract members of AttributeInterface

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter(0, ref abilityID);

            return null;
        }


        IObservable<Unit> IGameStatusAtWaveFinish.Trigger()
        {
            // An id of zero or below filters out the single value, so the stream completes without
            // casting or emitting.
            return Observable.ReturnUnit().Where(_ => abilityID > 0)
                .SelectMany(_ => AbilityManager.GetInstance().Cast(abilityID, this.gameObject)).AsUnitObservable();
        }

        #endregion
    }
    
    // Trigger abilities when a wave finished for story mode
    
    public class TriggerOnWaveFinishForStory : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWaveFinishForStory
    {
	    protected int abilityID;

	    #region implemented abstract members of AttributeInterface

	    IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
	    {
		    attribute.InitParameter(0, ref abilityID);

		    return null;
	    }


	    IObservable<Unit> IGameStatusAtWaveFinishForStory.Trigger()
	    {
		    // This follows the same rule as the wave finish trigger: only ids above zero are cast,
		    // and any other id completes without emitting.
		    return Observable.ReturnUnit().Where(_ => abilityID > 0)
			    .SelectMany(_ => AbilityManager.GetInstance().Cast(abilityID, this.gameObject)).AsUnitObservable();
	    }

	    #endregion
    }
    
    // Trigger abilities when a player won
    
    public class TriggerOnWin : MonoBehaviour, IGameAttributeInterface, IGameStatusAtWin
    {
	    protected int abilityID;

	    #region implemented abstract members of AttributeInterface

	    IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
	    {
		    attribute.InitParameter(0, ref abilityID);
		    return null;
	    }

	    #endregion

	    IObservable<Unit> IGameStatusAtWin.Trigger()
	    {
		    // Unlike the two wave triggers, this one has no id check, and the id is passed
		    // straight to Cast.
		    return AbilityManager.GetInstance().Cast(abilityID, this.gameObject);
	    }
    }
}
