/*
 * Stores the piece that a placeholder stands for. GemGrid.main follows this link, so a covered
 * cell reports the linked piece instead of the placeholder.
 */
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
    public class GemDummy : MonoBehaviour, IGameAttributeInterface
    {
        public GameObject link;

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            return null;
        }

        public void SetLink(GameObject link)
        {
            this.link = link;
        }

        public GameObject GetLink()
        {
            return link;
        }
    }
}
