/*
 * Holds the match rules a gem accepts, read from attribute parameter 0. When none are configured,
 * the list falls back to the two rules "h" and "v". HasMatchRule is an exact, case-sensitive
 * string comparison against that list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UniRx;

namespace GalriVo.DWU
{
    public class GemMatch : MonoBehaviour, IGameAttributeInterface
    {
        protected List<string> rules;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            attribute.InitParameter<List<string>>(0, ref rules);
            if (rules == null)
            {
                rules = new List<string>();
            }
            if (rules.Count == 0)
            {
                rules.Add("h");
                rules.Add("v");
            }
            return null;
        }

        public bool HasMatchRule(string rule)
        {
            foreach (string r in rules)
            {
                if (r == rule)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
