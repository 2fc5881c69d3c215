/*
 * Keeps a list of string flags on an object, read from the first parameter, with helpers to add,
 * remove and look up flags and to compare the list against another one. AddFlag keeps entries
 * unique, while RemoveFlag deletes every copy of a flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GameFlags: MonoBehaviour, IGameAttributeInterface
    {
        public List<string> flags = new List<string>();
        
        System.IObservable<UniRx.Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<List<string>>(0, ref flags);
            return null;
        }

        public bool NoFlags()
        {
            return flags.Count == 0;
        }

        public void AddFlag(string flag)
        {
            for (int i = 0; i < flags.Count; i++) {
                if (flags[i] == flag) {
                    return;
                }
            }
            flags.Add (flag);
        }

        public void RemoveFlag(string flag)
        {
            int i = 0;
            // The index advances only when nothing was removed, so adjacent duplicates are all
            // caught.
            while (i < flags.Count) {
                if (flags[i] == flag) {
                    flags.RemoveAt (i);
                } else {
                    i++;
                }
            }
        }

        public bool HasFlag(string flag)
        {
            for (int i = 0; i < flags.Count; i++) {
                if (flags[i] == flag) {
                    return true;
                }
            }
            return false;
        }

        /// <param name="flags">指定要比较的 flag 集合</param>
        /// <param name="allowOneFlag">是否允许指定的 flag 集合中只包含集合中的一部分</param>
        /// <returns>两个集合的余集是否为空</returns>
        public bool HasFlags(List<string> flags, bool allowOneFlag = true)
        {
            // When both lists are empty, this check is skipped and the method falls through to the
            // end: the result is true if allowOneFlag is false and false if it is true.
            if (this.flags.Count == 0 && flags.Count > 0) return false;
            // Example: own flags a and b checked against b and c give true with allowOneFlag,
            // because b matches. Without allowOneFlag they give false, because a is missing.
            foreach (var flag in this.flags)
            {
                bool isFound = false;
                foreach (var _flag in flags)
                {
                    if (flag == _flag) {
                        isFound = true;
                        break;
                    }
                }

                if (allowOneFlag) {
                    // 只要当前检测的集合中有一个关卡的 flag 在指定的 flag 集合中，就返回true
                    if (isFound) return true;
                } else {
                    // 当前检测的关卡集合里的所有 flag 都需要在指定的 flag 集合中，
                    if (!isFound) return false;
                }
            }

            if (allowOneFlag) return false; // 没有任何 flag 在指定的 flag 集合中，返回false
            else return true; // 只有当 level.flags 的所有 flag 都在指定的 flag 集合中存在的情况下，会进入到这里返回 true
        }
    }
}
