/*
 * Counts board match checks that pass a flag rule and casts an ability when
 * GameRxUtil.AllowTriggerFromQty accepts the count. A check with no match passes outright. A check
 * with a match passes only if flags is not null and every matched gem has a GameFlags component
 * for which HasFlags(flags, true) holds.
 */
using UniRx;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GalriVo.DWU {
    public class TriggerOnGemBoardNoMatch : MonoBehaviour, IGameAttributeInterface, IGameStatusAtGemBoardCheckMatch {
        protected int abilityID;
        public int qty;
        protected int currentQty;
        /// <summary>
        /// Starts as an empty list; InitParameter may replace it with the third configured value.
        /// </summary>
        protected List<string> flags = new List<string>();

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref qty);
            attribute.InitParameter(2, ref flags);
            return null;
        }

        IObservable<Unit> IGameStatusAtGemBoardCheckMatch.Trigger(OneMatchData matchData) {
            bool passes = true;
            if (matchData.HasMatch()) {
                if (flags != null) {
                    // The first failing gem stops the loop. Example: three matched gems where the
                    // second lacks GameFlags, so the check does not count.
                    foreach (GameObject gem in matchData.gems) {
                        GameFlags gameFlags = gem.GetComponent<GameFlags>();
                        if (gameFlags == null) {
                            passes = false;
                            break;
                        }
                        else if (!gameFlags.HasFlags(flags, true)) {
                            passes = false;
                            break;
                        }
                    }
                }
                else {
                    passes = false;
                }
            }

            if (passes) {
                // Only passing checks raise currentQty, and Cast is invoked immediately when
                // allowed.
                currentQty++;
                if (GameRxUtil.AllowTriggerFromQty(this, currentQty, "qty")) {
                    return AbilityManager.GetInstance().Cast(abilityID, gameObject);
                }
            }

            return Observable.ReturnUnit();
        }
    }
}
