/*
 * Places a picture on the stage. A copy of the image template is made, tinted, named after
 * ActorName and added to the layer while inactive. The sprite comes either at once from
 * imageToLoad or from a Resources path loaded asynchronously, and ActivateOnLoad is applied only
 * when the sprite is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace ValvaRel
{
    [Serializable]
    public class NVImage : NVBase, INVCommand
    {
        [SerializeField]
        Texture2D imageToLoad;

        [SerializeField]
        string filename;

        [SerializeField]
        Color color = Color.white;

        [SerializeField]
        bool ActivateOnLoad = true;

        [SerializeField]
        bool AsyncLoad;

        GameObject go;

        public string StageName {
            get { return string.Format("{0}/{1}", Layer.ToString().ToLower(), ActorName); }
        }

        public IObservable<bool> RxRun()
        {
            // clone GameObject from cached GameObject
            go = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("SDE/Core/image"));
            go.SetActive(false);
            go.name = ActorName;
            // The copy was just deactivated, so the search must include inactive objects.
            Image imgobj = go.GetComponentInChildren<Image>(true);
            imgobj.color = color;

            NVStageHandler.AddToLayer(Layer.ToString().ToLower(), go);

            if (!AsyncLoad)
            {
                go.SetActive(ActivateOnLoad);
                // Uses the whole texture with a centred pivot and 100 pixels per unit.
                imgobj.sprite = Sprite.Create(imageToLoad, new Rect(0, 0, imageToLoad.width, imageToLoad.height), new Vector2(0.5f, 0.5f), 100f); // Create a sprite of correct size
                return Observable.Return(true);
            }

            // async assets load
            if (string.IsNullOrEmpty(filename))
            {
                throw new Exception("filename cannot be null or empty");
            }
            var req = Resources.LoadAsync <Sprite>(filename);

            // The sprite is assigned when the load request reports back, and the sequence then
            // yields true.
            return req.AsObservable()
                .Select(r => { return r.isDone; })
                .Do(b => {
                    go.SetActive(ActivateOnLoad);
                    imgobj.sprite = (Sprite)req.asset;
                })
                .Select(_ => { return true; })
                ;
        }

        public string Name()
        {
            return "NVImage";
        }
    }
}
