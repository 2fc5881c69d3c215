using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GalriVo.DWU
{
    /// <summary>
    /// A wave goal on the success or failure condition object; Complete emits when it is met.
    /// </summary>
    public interface IGameConditionInterface
    {
        IObservable<Unit> Complete();
        void SetItem(GameObject item);
        void InitImage(Image image);
        void InitText(TextMeshProUGUI text);
    }
}
