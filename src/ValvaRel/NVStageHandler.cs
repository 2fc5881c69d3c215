using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ValvaRel {
    public static class NVStageHandler {
        /// <summary>
        /// 스테이지 위치 - 5등분의 중간
        /// </summary>
        public static readonly float StageL = 0.1f;     // 10%
        public static readonly float StageLM = 0.3f;    // 30%
        public static readonly float StageM = 0.5f;     // 50%
        public static readonly float StageRM = 0.7f;    // 70%
        public static readonly float stageR = 0.9f;     // 90%

        // Dictionary<layername,List<objectname>> layerObjTracker
        private static Dictionary<string, List<string>> layerObjTracker = new Dictionary<string, List<string>>();

        /// <summary>
        /// stage아래 'layer'에 go를 인스턴스화된 이름으로 추가. 
        /// </summary>
        /// <param name="layer">Layer. stageb, stagecm, stagec, stagecp, stagec, stagem, stagemp, staged</param>
        public static void AddToLayer(string layer, GameObject go) {
            if (string.IsNullOrEmpty(layer)) { return; }

            string layer_find_name = string.Format($"{NVRunner.Instance.RootCanvasName}/SDERoot/stage/{layer}");
            var layerGO = SDEUtility.Find(layer_find_name);
            // If the layer is missing, go stays unparented and nothing is recorded.
            if (layerGO == null) { return; }

            // 레이어에 오브젝트 카운트 등록 됨.
            if (!layerObjTracker.ContainsKey(layer)) {
                layerObjTracker.Add(layer, new List<string>());
            }

            // 표시.
            go.transform.SetParent(layerGO.transform, false);

            // 카운트 등록.
            layerObjTracker[layer].Add(go.name);
        }

        /// <summary>
        /// stage아래 'layer'로 부터 'objname'인 오브젝트를 리턴함. 리턴 된 오브젝트는 추적 영역에서 제외됨.
        /// </summary>
        /// <returns>The from layer.</returns>
        public static GameObject RemoveFromLayer(string layer, string objname) {
            // Only names recorded by AddToLayer can be returned, even when an object with that
            // name exists under the layer.
            if (string.IsNullOrEmpty(layer) ||
                string.IsNullOrEmpty(objname) ||
                !layerObjTracker.ContainsKey(layer) ||
                !layerObjTracker[layer].Contains(objname)) {
                return null;
            }

            string find_name = string.Format($"{NVRunner.Instance.RootCanvasName}/SDERoot/stage/{layer}/{objname}");
            var go = SDEUtility.Find(find_name);

            if (go != null) {
                // Detaching takes the object off the stage but does not destroy it.
                go.transform.SetParent(null);
                layerObjTracker[layer].Remove(objname);
            }

            return go;
        }

        /// <summary>
        /// 레이어 아래 있는 모든 오브젝트들을 파괴합니다.
        /// </summary>
        /// <param name="layernames">Layernames.</param>
        public static void DestroyAllFromLayers(params string[] layernames) {
            if (layernames == null) { return; }

            for (var i = 0; i < layernames.Length; i++) {
                string layername = layernames[i];
                var find_name = string.Format($"{NVRunner.Instance.RootCanvasName}/SDERoot/stage/{layername}");
                var layerGO = SDEUtility.Find(find_name);
                if (layerGO == null) { continue; }
                // Destroy only takes effect at frame end. Detaching first is what makes childCount
                // drop, so without it this loop would never end.
                while (layerGO.transform.childCount > 0) {
                    var childT = layerGO.transform.GetChild(0);
                    childT.SetParent(null);
                    UnityEngine.Object.DestroyObject(childT.gameObject);
                }
            }
        }

        /// <summary>
        /// 주어진 'actorname'의 화자 그림만 온전한 채색이되고 나머지는 회색으로 처리함.
        /// </summary>
        public static void FocusOnActor(string actorname) {
            var find_name = NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + NVBase.StageLayer.Actor.ToString().ToLower();
            var actorLayerGO = SDEUtility.Find(find_name);
            if (actorLayerGO == null) { throw new NullReferenceException(); }

            for (var i = 0; i < actorLayerGO.transform.childCount; i++) {
                var actorGO = actorLayerGO.transform.GetChild(i).gameObject;
                var imageGO = SDEUtility.Find(actorGO, "Image");
                var img = imageGO != null ? imageGO.GetComponent<UnityEngine.UI.Image>() : null;
                if (img == null) { continue; }
                // The compare is exact and ordinal, so a name differing only in case turns grey.
                // Children without an "Image" child holding an Image are left as they are.
                img.color = String.Compare(actorGO.name, actorname) == 0 ? Color.white : Color.grey;
            }
        }

        /// <summary>
        /// 화자 이름으로 스테이지에 있는 화자 오브젝트를 찾음.
        /// </summary>
        /// <returns>Actor object</returns>
        public static GameObject FindActor(string name) {
            var find_name = NVRunner.Instance.RootCanvasName + "/SDERoot/stage/" + NVBase.StageLayer.Actor.ToString().ToLower();
            var actorLayerGO = SDEUtility.Find(find_name);

            for (var i = 0; i < actorLayerGO.transform.childCount; i++) {
                var actorGO = actorLayerGO.transform.GetChild(i).gameObject;
                // Returns the first child whose name matches exactly.
                if (String.Compare(actorGO.name, name) == 0) {
                    return actorGO;
                }
            }

            return null;
        }

        /// <summary>
        /// 화자 오브젝트만 걸러내서 리턴함.
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public static List<GameObject> GetActors(List<GameObject> objs) {
            List<GameObject> actors = new List<GameObject>();
            if (objs == null || objs.Count == 0) { return actors; }

            string find_name = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName, NVBase.StageLayer.Actor.ToString().ToLower());
            var actorLayerGO = SDEUtility.Find(find_name);
            if (actorLayerGO == null) {
                throw new NullReferenceException(string.Format("'{0}' layer not found", find_name));
            }

            for (var i = 0; i < actorLayerGO.transform.childCount; i++) {
                for (var j = 0; j < objs.Count; j++) {
                    // StageName must contain a '/', and the part after the first '/' is matched
                    // against actor names. An actor matched by several objs is added several
                    // times.
                    var nameParts = objs[j].GetComponent<INVCommand>().StageName.Split('/');
                    if (String.Compare(actorLayerGO.transform.GetChild(i).name, nameParts[1]) == 0) {
                        actors.Add(actorLayerGO.transform.GetChild(i).gameObject);
                    }
                }
            }

            return actors;
        }

        /// <summary>
        /// 모든 스테이지(7개의 레이어)에 있는 오브젝트들을 전부 파괴함.
        /// </summary>
        public static void ClearStage() {
            foreach (var item in layerObjTracker) {
                string find_name = string.Format("{0}/SDERoot/stage/{1}", NVRunner.Instance.RootCanvasName, item.Key);
                var layerGO = SDEUtility.Find(find_name);
                // Indexing by i works here because Destroy is deferred and the children stay in
                // place until the frame ends.
                for (var i = 0; i < layerGO.transform.childCount; i++) {
                    UnityEngine.Object.Destroy(layerGO.transform.GetChild(i).gameObject);
                }
            }

            // A new dictionary is created, so layers recorded before this call are forgotten.
            layerObjTracker = new Dictionary<string, List<string>>();
        }
    }
}
