/*
 * Runs abilities for the gem board as reactive pipelines and enforces per-ability cast limits,
 * with one scene-wide instance that Awake stores. Init needs the "Pool" object found in Awake.
 * Init's exit and leave-wave handler clears the cast counters and limit overrides, hides the
 * indicator and destroys everything pooled. Casting by id first calls GetCastLimitMessage and
 * counts the cast. It then builds a temporary ability object under the pool, finds targets, runs
 * the effect components and destroys the object. ShowIndicator previews pick-gem targets on the
 * board grid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UniRx;

namespace GalriVo.DWU
{

public class AbilityManager : MonoBehaviour {

  protected static AbilityManager instance;
  /// <summary>
  /// Suffix for temporary ability object names, reset to 1 by Init, so names are unique only
  /// between resets.
  /// </summary>
  protected int useAbilityID;
  protected GameObject pool;
  protected IDisposable showDisposable;
  protected Text DebugLastAbilityID;
  /// <summary>
  /// Cast counts per id. An entry exists only for abilities with a positive effective limit,
  /// because GetCastLimitMessage creates it there and Cast only increments existing entries.
  /// </summary>
  protected Dictionary<int, int> abilityQty = new Dictionary<int, int>();
  /// <summary>
  /// Effective limit per id, seeded from the config on first check. Negative blocks casting, zero
  /// means unlimited, and positive caps the count in abilityQty.
  /// </summary>
  protected Dictionary<int, int> modifiedAbilityLimit = new Dictionary<int, int>();

  /// <summary>
  /// Nothing happens until the result is subscribed. AddTo disposes the board handler together with
  /// this component.
  /// </summary>
  public IObservable<Unit> Init() {
    return Observable.ReturnUnit().Do(_ => {
      useAbilityID = 1;
      Observable.Merge(
        GemBoard.GetInstance().OnExit(),
        GemBoard.GetInstance().OnLeaveWave()
      ).Subscribe((__) => {
        abilityQty.Clear();
        modifiedAbilityLimit.Clear();
        HideIndicator().Subscribe();
        // Indexing forward while destroying works because Unity destroys objects at the end of the
        // frame, so childCount does not shrink inside this loop.
        for (int i = 0; i < pool.transform.childCount; i++) {
          Destroy(pool.transform.GetChild(i).gameObject);
        }
      }).AddTo(this);
      var findObj = GameObject.Find("LastAbilityID");
      if (findObj != null) {
        DebugLastAbilityID = findObj.GetComponent<Text>();
      }
    });
  }

  void Awake() {
    instance = this;
    pool = GameObject.Find("Pool");
  }

  public static AbilityManager GetInstance() {
    return instance;
  }

  /// <summary>
  /// Only abilities whose cast is named AcPickGems get a preview. Any other or unknown id completes
  /// without touching the board.
  /// </summary>
  public IObservable<Unit> ShowIndicator(GameObject caster, int abilityID) {
    var showObs = Observable.ReturnUnit().SelectMany(_ => {
      AbilityConfig abilityConfig = null;
      for (int i = 0; i < StageManager.GetInstance().Config.abilities.Count; i++) {
        if (StageManager.GetInstance().Config.abilities[i].id == abilityID) {
          abilityConfig = StageManager.GetInstance().Config.abilities[i];
          break;
        }
      }
      if (abilityConfig == null || abilityConfig.cast == null || abilityConfig.cast.name != "AcPickGems") {
        return Observable.ReturnUnit();
      }
      var preview = new AcPickGems();
      // Runs a real cast's Init and Search on a standalone instance, so no ability GameObject is
      // created.
      preview.IndicatorMode = true;
      return Observable.ReturnUnit().SelectMany(__ => {
        return ((IGameAttributeInterface)preview).Init(abilityConfig.cast);
      }).SelectMany(__ => {
        return ((IAbilityCastInterface)preview).Init(caster);
      }).SelectMany(__ => {
        return ((IAbilityCastInterface)preview).Search(caster);
      }).Do(targets => {
        // Clears old highlights first. The effect is shown even when no target was found.
        GemBoard.GetInstance().ResetGridIndicator();
        if (targets != null && targets.Count > 0) {
          foreach (var target in targets) {
            var gem = target.GetComponent<GemGrid>();
            GemBoard.GetInstance().AddGridIndicator(gem.colIndex, gem.rowIndex);
          }
        }
        GemBoard.GetInstance().ShowGridIndicator("Prefabs/Effects/Perform_the_ability");
      }).AsUnitObservable();
    });
    // Hide is triggerred UI button up, so we have to wait 1 frame!
    return Observable.ReturnUnit().DelayFrame(1).SelectMany(_ => { return showObs; });
  }

  public IObservable<Unit> HideIndicator() {
    return Observable.ReturnUnit().Do(_ => {
      GemBoard.GetInstance().HideGridIndicator();
    });
  }

  public void ModifyAbilityLimit(int id, int limit) {
    modifiedAbilityLimit[id] = limit;
  }

  protected AbilityConfig GetAbilityConfig(int id) {
    for (var i = 0; i < StageManager.GetInstance().Config.abilities.Count; i++) {
      if (StageManager.GetInstance().Config.abilities[i].id == id) {
        return StageManager.GetInstance().Config.abilities[i];
      }
    }
    return null;
  }

  /// <summary>
  /// Returns null when casting is allowed and otherwise a message, which Cast treats as a refusal.
  /// The check also seeds modifiedAbilityLimit and abilityQty.
  /// </summary>
  public string GetCastLimitMessage(int id) {
    if (id == 0) {
      return "it is not standard ability in gemboard.";
    }
    var abilityConfig = GetAbilityConfig(id);
    if (abilityConfig == null || abilityConfig.cast == null) {
      return "ability config not exists";
    }
    // Counts gems matching limitFlags. limitType 1 needs at least limitQty of them and any other
    // type at most limitQty; for example, type 1 with limitQty 3 and 2 matches is refused.
    if (abilityConfig.limitFlags != null && abilityConfig.limitFlags.Count > 0) {
      var gems = GemBoard.GetInstance().gems;
      int count = 0;
      for (int i = 0; i < gems.Count; i++) {
        var gameFlags = gems[i].GetComponent<GameFlags>();
        if (gameFlags != null && gameFlags.HasFlags(abilityConfig.limitFlags, true)) {
          count++;
        }
      }
      if (abilityConfig.limitType == 1 && count < abilityConfig.limitQty ||
          abilityConfig.limitType != 1 && count > abilityConfig.limitQty) {
        return "check tags is invalid!";
      }
    }
    if (!modifiedAbilityLimit.ContainsKey(id)) {
      modifiedAbilityLimit[id] = abilityConfig.limit;
    }
    var limit = modifiedAbilityLimit[id];
    // With limit 2, the count goes 0 to 1 to 2, and the third cast sees 2 >= 2 and is refused
    // until Init's handler clears the counts.
    if (limit < 0) {
      return "ability set -1, can't cast anymore!";
    } else if (limit > 0) {
      if (!abilityQty.ContainsKey(abilityConfig.id)) {
        abilityQty[abilityConfig.id] = 0;
      }
      if (abilityQty[abilityConfig.id] >= limit) {
        return "ability over limit";
      }
    }
    return null;
  }

  /// <summary>
  /// Starts every cast at once. Because a single Cast turns errors into a plain Unit, one refused
  /// id does not fail the group.
  /// </summary>
  public IObservable<Unit> Cast(List<int> idList, GameObject caster = null) {
    List<IObservable<Unit>> obs = new List<IObservable<Unit>>();
    foreach (int id in idList) {
      obs.Add(Cast(id, caster));
    }
    return Observable.WhenAll(obs);
  }

  public IObservable<Unit> Cast(int id, GameObject caster = null) {
    return Observable.Return(new object[]{
      id,
      caster
    }).SelectMany((object[] v) => {
      int _abilityID = (int)v[0];
      GameObject _caster = (GameObject)v[1];
      if (DebugLastAbilityID != null) {
        DebugLastAbilityID.text = _abilityID.ToString();
      }
      // The wave counts as no caster, which later skips the caster's cast effect.
      if (_caster == GameWorld.GetInstance().Wave) {
        _caster = null;
      }
      string error = GetCastLimitMessage(_abilityID);
      if (string.IsNullOrEmpty(error)) {
        if (abilityQty.ContainsKey(_abilityID)) {
          abilityQty[_abilityID]++;
        }
      } else {
        // The Catch below swallows this refusal and any error from the cast pipeline, so callers
        // get a Unit instead of an error.
        return Observable.Throw<Unit>(new Exception(error));
      }
      return Cast(
        GetAbilityConfig(_abilityID),
        _caster
      );
    }).Catch((Exception err) => {
      return Observable.ReturnUnit();
    });
  }

  /// <summary>
  /// create ability dynamically and return abilityID
  /// </summary>
  public int CreateAbility(AbilityConfig abilityConfig) {
    // Takes the smallest positive id not in the stage list (existing 1, 2 and 4 give 3), then
    // appends the config so lookups by id find it.
    int ID = 1;
    while(true) {
      bool found = false;
      for (int i = 0; i < StageManager.GetInstance().Config.abilities.Count; i++) {
        // exists id, find next available id
        if (StageManager.GetInstance().Config.abilities[i].id == ID) {
          found = true;
          break;
        }
      }
      if (!found) {
        break;
      } else {
        ID++;
      }
    }
    abilityConfig.id = ID;
    // adding new ability into workspace
    StageManager.GetInstance().Config.abilities.Add(abilityConfig);
    return ID;
  }
  /// <summary>
  /// The object is created and the counter advanced at call time, not on subscription. Effect
  /// components run only when the search found targets.
  /// </summary>
  public IObservable<Unit> Cast(AbilityConfig abilityConfig, GameObject caster = null) {
    GameObject ability = new GameObject("Ability" + useAbilityID);
    useAbilityID++;
    ability.transform.SetParent(pool.transform);

    var abilityInfo = Observable.Return(new AbilityInfo {
      ability = ability,
      caster = caster,
      config = abilityConfig,
    });

    return abilityInfo.SelectMany(info => {
      // init cast
      return GameRxUtil.DoRxInitAttribute(info.ability, info.config.cast).Select(_ =>{
        return info;
      });
    }).SelectMany(info => {
      // search targets
      var cast = info.ability.GetComponent<IAbilityCastInterface>();
      if (cast != null) {
        return cast.Init(info.caster).SelectMany(_ => {
          return cast.Search(info.caster).Select((targets) => {
            info.targets = targets;
            return info;
          });
        });
      }
      info.targets = null;
      return Observable.Return(info);
    }).SelectMany(info => {
      var acAbilitySet = info.ability.GetComponent<AcAbilitySet>();
      if (acAbilitySet != null) {
        return acAbilitySet.PreCast(info.config, info.caster).Select(_ =>{
          return info;
        });
      }
      return Observable.Return(info);
    }).SelectMany(info => {
      // has target, to init and do cast.
      if (info.targets != null && info.targets.Count > 0) {
        IObservable<Unit> castObs = Observable.ReturnUnit().SelectMany((_) => {
          return GameRxUtil.DoRxInitAttributes(info.ability, info.config.attributes);
        }).SelectMany((_) => {
          return GameRxUtil.DoRxComponentsBySequence<IAbilityInterface, Unit>(info.ability, "Cast", new object[]{ info.caster, info.targets });
        });
        // Gem and boss casters play their cast effect before the ability effect, adding the
        // component if it is missing.
        if (!info.config.skipActivate && info.caster != null) {
          if (info.caster.GetComponent<GemBase>() != null || info.caster.GetComponent<GemBoss>() != null) {
            castObs = Observable.Return(castObs).SelectMany((obs) => {
              var effect = info.caster.GetComponent<GameCastEffect>();
              if (effect == null) {
                effect = info.caster.AddComponent<GameCastEffect>();
              }
              return effect.Cast(info.caster).SelectMany((_) => {
                return obs;
              });
            });
          }
        }
        return castObs.Select(_ => { return info; });
      }
      return Observable.Return(info);
    }).Do(info => {
      // destroy ability.
      Destroy(info.ability);
    }).AsUnitObservable();
  }

  /// <summary>
  /// Carries one cast's state between pipeline steps. targets stays null when the object has no
  /// cast component.
  /// </summary>
  private class AbilityInfo {
    public GameObject caster;
    public GameObject ability;
    public AbilityConfig config;
    public List<GameObject> targets;
  }
}

}
