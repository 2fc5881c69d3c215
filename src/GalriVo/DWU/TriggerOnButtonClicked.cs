/*
 * Casts an ability when a named UI button is clicked, subject to GameRxUtil.AllowTriggerFromQty.
 * Init reads the ability id, the button name and qty, then looks the button up with GameWorld.Find
 * and wires the click stream. Init returns null whether or not the wiring succeeded.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace GalriVo.DWU {
    public class TriggerOnButtonClicked : MonoBehaviour, IGameAttributeInterface {
        protected int abilityID;
        public int qty;
        protected int currentQty;
        protected bool destroyed;
        protected string buttonName = string.Empty;
        
         IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
            attribute.InitParameter(0, ref abilityID);
            attribute.InitParameter(1, ref buttonName);
            attribute.InitParameter(2, ref qty);
            
            GameObject buttonObj = GameWorld.Find(buttonName);
            if (buttonObj == null) {
                return null;
            }
            
            Button button = buttonObj.GetComponent<Button>();
            if (button == null) {
                return null;
            }
            
            // The destroyed flag makes later clicks pass no further once this object is gone.
            this.gameObject.OnDestroyAsObservable().Subscribe((_) => {
                 destroyed = true;
            });

            // Errors are swallowed and end the stream; AddTo disposes the subscription together
            // with the gameObject.
            button.OnClickAsObservable()
                  .Where((_) => {
                      return !destroyed;
                  })
                  .SelectMany((_) => {
                      // Every click raises currentQty, even a click that ends up not casting.
                      currentQty++;
                      if (GameRxUtil.AllowTriggerFromQty(this, currentQty, "qty")) {
                          return  AbilityManager.GetInstance().Cast(abilityID, gameObject)
                                                .Select((__) => {
                                                    // With qty above zero, a cast emits true, and
                                                    // FirstOrDefault then completes so later clicks do
                                                    // nothing. With qty at zero or below, no value
                                                    // passes the Where, so every allowed click casts
                                                    // again.
                                                    return qty > 0;
                                                });
                      }
                      return Observable.Return(false);
                  })
                  .Where((v) => {
                      return v;
                  })
                  .FirstOrDefault()
                  .CatchIgnore((Exception _) => {
                  })
                  .Subscribe()
                  .AddTo(gameObject);
            
            return null;
        
        }
    }
}
