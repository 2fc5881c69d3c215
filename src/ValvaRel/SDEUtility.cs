/*
 * Static helpers that resolve slash-separated object paths and then toggle or destroy the objects
 * found, skipping any path that does not resolve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace ValvaRel {

    public static class SDEUtility {

        /// <summary>
        /// The first segment goes through GameObject.Find, which ignores inactive objects, and each
        /// later segment through Transform.Find among the previous object's children;
        /// "stage/actor/A" finds stage, then its child actor, then A, returning null at the first
        /// missing segment.
        /// </summary>
        public static GameObject Find(string path) {
            var names = path.Split('/');
            GameObject go = null;
            for (var i = 0; i < names.Length; i++) {
                if (go == null) {
                    var root = GameObject.Find(names[i]);
                    if (root == null) {
                        return null;
                    }
                    go = root;
                }
                else {
                    var transform = go.transform.Find(names[i]);
                    if (transform == null) {
                        return null;
                    }
                    go = transform.gameObject;
                }

            }
            return go;
        }

        /// <summary>
        /// Same walk as Find(path), but the first segment is also looked up as a child of parent; a
        /// null parent gives null.
        /// </summary>
        public static GameObject Find(GameObject parent, string path) {
            if (parent == null) { return null; }
            var names = path.Split('/');
            Transform go = null;
            for (var i = 0; i < names.Length; i++) {
                if (go == null) {
                    var child = parent.transform.Find(names[i]);
                    if (child == null) {
                        return null;
                    }
                    go = child;
                }
                else {
                    var transform = go.transform.Find(names[i]);
                    if (transform == null) {
                        return null;
                    }
                    go = transform;
                }

            }
            return go.gameObject;
        }

        /// <summary>
        /// Each item must be a string; the prefix is prepended before lookup.
        /// </summary>
        public static void ActiveGONames(IEnumerator names, bool state, string prefix = "") {
            while (names.MoveNext()) {
                var go = Find(prefix + (string)names.Current);
                if (go == null) {
                    continue;
                }
                go.SetActive(state);
            }
        }

        /// <summary>
        /// Each item must be a GameObject carrying an INVCommand, and its StageName is the path to
        /// toggle.
        /// </summary>
        public static void ActiveGO(IEnumerator objects, bool state) {
            while (objects.MoveNext()) {
                var obj = (GameObject)objects.Current;
                var cmd = obj.GetComponent<INVCommand>();
                var go = Find(cmd.StageName);
                if (go == null) {
                    continue;
                }
                go.SetActive(state);
            }
        }

        public static void DestroyGO(IEnumerator names, string prefix = "") {
            while (names.MoveNext()) {
                var go = Find(prefix + (string)names.Current);
                Object.DestroyObject(go, 0.1f);
            }
        }
    }
}
