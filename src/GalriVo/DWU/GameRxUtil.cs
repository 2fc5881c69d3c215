/*
 * Reflection-based helpers that call named methods on the components of game objects and combine
 * the observables those methods return. GetGameObjects builds the object list from a
 * GameObjectType flag set. The DoRxComponents overloads run the calls together through WhenAll,
 * while the BySequence overloads chain them with Concat and emit one unit after the last finishes.
 * DoRxInitAttributes adds components by attribute type name, and AllowTriggerFromQty decides
 * whether a component fires at a given count when several of the same type share an object.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UniRx;
using UnityEngine.UI;
using UniRx.Triggers;

using GalriVo.Utility;

namespace GalriVo.DWU {
	public static class GameRxUtil {
		/// <summary>
		/// The attribute name is resolved as a type in GalriVo.DWU and added as a component. Two
		/// legacy names are rewritten in the config in place. An unknown name yields an empty unit.
		/// </summary>
		public static IObservable<Unit> DoRxInitAttribute(this GameObject gameObject, AttributeConfig attribute)
		{
			if (attribute.name == "TriggerOnWaveInit") {
				attribute.name = "TriggerOnWaveBeginForStory";
			} else if (attribute.name == "GemClearCondition") {
				attribute.name = "ClearCondition";
			}
			// Type.GetType with a namespace-qualified name and no assembly searches only the
			// calling assembly and mscorlib.
			Type type = Type.GetType ("GalriVo.DWU."+attribute.name);
			if (type == null)
				return Observable.ReturnUnit ();
			
			Component component = gameObject.AddComponent (type);
			IGameAttributeInterface attributeComponent = (IGameAttributeInterface)component;
			if (attributeComponent == null)
				return Observable.ReturnUnit ();
			
			// A component whose Init returns null counts as already finished.
			IObservable<Unit> task = attributeComponent.Init(attribute);
			if (task == null)
				return Observable.ReturnUnit ();
			return task;
		}

		public static IObservable<Unit> DoRxInitAttributes(this GameObject gameObject, List<AttributeConfig> attributes)
		{
			if (attributes == null) {
				return Observable.ReturnUnit ();
			}

			// When a GameObjEffect attribute is present, the four specific effect attributes are
			// removed from the caller's list itself.
			bool bAttachGameObjEffect = false;
			foreach (var a in attributes) {
				if (a.name == "GameObjEffect") {
					bAttachGameObjEffect = true;
					break;
				}
			}
			if (bAttachGameObjEffect) {
				// The index advances only when nothing was removed, so adjacent matches are all
				// removed.
				for (int i = 0; i < attributes.Count;) {
					if (attributes [i].name == "GameCastEffect" ||
						attributes [i].name == "GameDamagedEffect" ||
						attributes [i].name == "GameDestroyEffect" ||
						attributes [i].name == "GemMatchEffect"
					)
					{
						attributes.RemoveAt (i);
					} else {
						++i;
					}
				}
			}

			// Nothing happens until the result is subscribed. Then every component is added and
			// its Init called inside the loop, Concat subscribes the returned tasks one after
			// another, and LastOrDefault emits a single unit once the last completes.
			return Observable.ReturnUnit()
				.SelectMany(_=>{
					var list = new List<IObservable<Unit>>();
					foreach (var attribute in attributes) {
						var task = DoRxInitAttribute(gameObject, attribute);
						list.Add(task);
					}
					return list.Concat().LastOrDefault().AsUnitObservable();
				});
		}

		public static IObservable<Unit> DestroyObjects(GameObjectType gameObjectType)
		{
			// Objects are collected and destroyed with DestroyImmediate at subscription time, not
			// when this method is called.
			return Observable.ReturnUnit ()
				.Do (_ => {
					List<GameObject> gameObjs = GetGameObjects (gameObjectType);
					foreach (var gameObj in gameObjs) {
						GameObject.DestroyImmediate (gameObj);
					}
				});
		}

		public static IObservable<Unit> DestroyComponents<ComponentT>(GameObjectType gameObjectType)
		{
			return Observable.ReturnUnit ()
				.Do (_ => {
					// Only objects active in the hierarchy contribute components (see
					// GetCompoents).
					List<ComponentT> components = GetCompoents<ComponentT> (gameObjectType);
					foreach (var component in components) {
						GameObject.DestroyImmediate ((component as Component));
					}
				});
		}

		/// <summary>
		/// The qty property has three cases. Missing or negative means the component has no qty and
		/// never fires. A positive qty fires only at exactly that count. A qty of 0 fires unless a
		/// sibling of the same type has a positive qty equal to currentQty. E.g. siblings with qty
		/// 0 and 3: at count 3 only the second fires, and at count 2 only the first does.
		/// </summary>
		public static bool AllowTriggerFromQty(Component mainComponent, int currentQty, string qtyProperty="qty")
		{
			object val = mainComponent.GetProperty (qtyProperty);
			// The (int) cast requires the property to hold an int.
			int qty = (val == null) ? -1 : (int)val;
			if (qty < 0) return false;	// component without qty

			if (qty > 0) {
				if (currentQty == qty)
					return true;
				return false;
			}
			Component[] components = mainComponent.GetComponents(mainComponent.GetType());
			foreach (var component in components) {
				if (component == mainComponent)
					continue; // skip if it's self

				val = component.GetProperty (qtyProperty);
				int otherQty = (val == null) ? -1 : (int)val;
				if (otherQty < 0)
					continue;	// component without qty

				if (otherQty > 0 && otherQty == currentQty) {
					// if has any local qty matched, then global qty will be ignored
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// main runs last as an extra object unless the selected list already contains it, in which
		/// case it keeps its own position. Each object's chain starts only after the previous one
		/// completes.
		/// </summary>
		public static IObservable<Unit> DoRxComponentsBySequence<ComponentT, ReturnT>(GameObjectType gameObjectType, string funcName, object[] funcParams = null, GameObject main = null)
		{
			List<GameObject> gameObjs = GetGameObjects (gameObjectType);
			List<IObservable<Unit>> tasks = new List<IObservable<Unit>> ();
			foreach (var gameObj in gameObjs) {
				if (main != null && main == gameObj) {
					main = null;
				}
				var task = DoRxComponentsBySequence<ComponentT, ReturnT> (gameObj, funcName, funcParams);
				if (task != null) {
					tasks.Add (task);
				}
			}
			if (main != null) {
				var task = DoRxComponentsBySequence<ComponentT, ReturnT> (main, funcName, funcParams);
				if (task != null) {
					tasks.Add (task);
				}
			}
			return tasks.Concat ().LastOrDefault ().AsUnitObservable();
		}
		/// <summary>
		/// Calls are lazy: each component's method runs only when Concat reaches it, and it is
		/// skipped if the object has been destroyed by then, since Unity reports a destroyed object
		/// as equal to null.
		/// </summary>
		public static IObservable<Unit> DoRxComponentsBySequence<ComponentT, ReturnT>(this GameObject gameObject, string funcName, params object[] funcParams)
		{
			ComponentT[] components = gameObject.GetComponents<ComponentT> ();
			List<IObservable<Unit>> tasks = new List<IObservable<Unit>> ();
			if (components != null && components.Length > 0) {
				foreach (var component in components) {
					var task = Observable.ReturnUnit ()
						.SelectMany(_ => {
						if (gameObject != null) {
							return ((IObservable<ReturnT>)component.CallFunc<ComponentT> (funcName, funcParams)).AsUnitObservable ();
						}
						return Observable.ReturnUnit();
					});
					if (task != null) {
						tasks.Add (task);
					}
				}
			}
			return tasks.Concat ().LastOrDefault ().AsUnitObservable();
		}

		/// <summary>
		/// Objects are selected as in the sequence variant, but the per-object chains run
		/// concurrently; components within one object still run one after another.
		/// </summary>
		public static IObservable<Unit> DoRxComponents<ComponentT, ReturnT>(GameObjectType gameObjectType, string funcName, object[] funcParams = null, GameObject main = null)
		{
			List<GameObject> gameObjs = GetGameObjects (gameObjectType);
			List<IObservable<Unit>> tasks = new List<IObservable<Unit>> ();
			foreach (var gameObj in gameObjs) {
				if (main != null && main == gameObj) {
					main = null;
				}
				var task = DoRxComponentsBySequence<ComponentT, ReturnT> (gameObj, funcName, funcParams);
				if (task != null) {
					tasks.Add (task);
				}
			}
			if (main != null) {
				var task = DoRxComponentsBySequence<ComponentT, ReturnT> (main, funcName, funcParams);
				if (task != null) {
					tasks.Add (task);
				}
			}
			return Observable.WhenAll (tasks);
		}
		/// <summary>
		/// Unlike the sequence variant, this calls every component's method immediately when the
		/// method runs, not at subscription. Null results are left out of WhenAll.
		/// </summary>
		public static IObservable<Unit> DoRxComponents<ComponentT, ReturnT>(this GameObject gameObject, string funcName, object[] funcParams = null)
		{
			ComponentT[] components = gameObject.GetComponents<ComponentT> ();
			List<IObservable<ReturnT>> tasks = new List<IObservable<ReturnT>> ();
			if (components != null && components.Length > 0) {
				foreach (var component in components) {
					var task = (IObservable<ReturnT>)component.CallFunc<ComponentT> (funcName, funcParams);
					if (task != null) {
						tasks.Add (task);
					}
				}
			}

			return Observable.WhenAll (tasks).AsUnitObservable ();
		}

		/**
		 * Get specified game objects.
		 */
		public static List<GameObject> GetGameObjects(GameObjectType gameObjectType)
		{
			List<GameObject> gameObjects = new List<GameObject>();

			// all is set only when every bit of ALL is present, so a partial combination selects
			// just its own categories.
			bool all = (gameObjectType & GameObjectType.ALL) == GameObjectType.ALL;
			GameObject gameObj = null;
			if (all || ((gameObjectType & GameObjectType.GEM)==GameObjectType.GEM) ) {
				gameObjects.AddRange(GemBoard.GetInstance().gems);
			}
			if (all || ((gameObjectType & GameObjectType.GRID)==GameObjectType.GRID) ) {
				gameObjects.AddRange(GemBoard.GetInstance().grids);
			}
			if (all || ((gameObjectType & GameObjectType.GEM_BOARD)==GameObjectType.GEM_BOARD) ) {
				gameObjects.Add(GemBoard.GetInstance().gameObject);
			}
			if (all || ((gameObjectType & GameObjectType.WAVE)==GameObjectType.WAVE) ) {
				gameObjects.Add(GameWorld.GetInstance().Wave);
			}
			if (all || ((gameObjectType & GameObjectType.NEUTRAL_OBJECT)==GameObjectType.NEUTRAL_OBJECT) ) {
				// Attached objects are split by name prefix: #PHASE#NEUTRAL# here, and
				// #PHASE#PLAYER# and #PHASE#ENEMY# below. Each requested category searches the tag
				// again.
				GameObject[] attachObjects = GameObject.FindGameObjectsWithTag("AttachObject");
				foreach (var attachObject in attachObjects) {
					if(attachObject.name.IndexOf("#PHASE#NEUTRAL#")==0){
						gameObjects.Add(attachObject);
					}
				}
			}
			if (all || ((gameObjectType & GameObjectType.WAVE_SUCCESS_CONDITION)==GameObjectType.WAVE_SUCCESS_CONDITION) ) {
				// One flag adds both the success and the failure condition objects.
				gameObjects.Add(GameWorld.GetInstance().WaveSuccessCondition);
				gameObjects.Add(GameWorld.GetInstance().WaveFailureCondition);
			}
			if (all || ((gameObjectType & GameObjectType.PLAYER)==GameObjectType.PLAYER) ) {
				// Player and Enemy are found by object name and left out when absent.
				gameObj = GameObject.Find("Player");
				if(gameObj!=null){
					gameObjects.Add(gameObj);
				}
			}
			if (all || ((gameObjectType & GameObjectType.PLAYER_OBJECT)==GameObjectType.PLAYER_OBJECT) ) {
				GameObject[] attachObjects = GameObject.FindGameObjectsWithTag("AttachObject");
				foreach (var attachObject in attachObjects) {
					if(attachObject.name.IndexOf("#PHASE#PLAYER#")==0){
						gameObjects.Add(attachObject);
					}
				}
			}
			if (all || ((gameObjectType & GameObjectType.ENEMY)==GameObjectType.ENEMY) ) {
				gameObj = GameObject.Find("Enemy");
				if(gameObj!=null){
					gameObjects.Add(gameObj);
				}
			}
			if (all || ((gameObjectType & GameObjectType.ENEMY_OBJECT)==GameObjectType.ENEMY_OBJECT) ) {
				GameObject[] attachObjects = GameObject.FindGameObjectsWithTag("AttachObject");
				foreach (var attachObject in attachObjects) {
					if(attachObject.name.IndexOf("#PHASE#ENEMY#")==0){
						gameObjects.Add(attachObject);
					}
				}
			}
			return gameObjects;
		}

		static List<ComponentT> GetCompoents<ComponentT>(GameObjectType gameObjectType)
		{
			List<ComponentT> components = new List<ComponentT> ();

			List<GameObject> gameObjs = GetGameObjects (gameObjectType);
			foreach (var gameObj in gameObjs) {
				// Inactive objects contribute no components.
				if (gameObj.activeInHierarchy) {
					ComponentT[] cs = gameObj.GetComponents<ComponentT> ();
					components.AddRange (cs);
				}
			}

			return components;
		}
	}
}
