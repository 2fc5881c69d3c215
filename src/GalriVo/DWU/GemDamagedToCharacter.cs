/*
 * Component that reads one bool from attribute parameter 0 and reports it through IsPlayer. The
 * value defaults to true when not configured.
 */
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GemDamagedToCharacter : MonoBehaviour, IGameAttributeInterface
    {
    	protected bool isPlayer = true;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
        	attribute.InitParameter<bool>(0, ref isPlayer);
        	
            return null;
        }

        public bool IsPlayer()
        {
        	return isPlayer;
        }
    }
}
