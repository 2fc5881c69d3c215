/*
 * Holds a gem's config together with the colors and flags resolved from it, and answers color
 * queries that matching code relies on. Only the first color drives GetColorName and GetColorID,
 * while HasColor, IsHasColor and IsSameColor consider all colors. GemBlock is an empty marker
 * whose presence makes the block property true. GemBlockDisabler strips the block and don't-fall
 * markers and later restores exactly the ones it removed.
 */
namespace GalriVo.DWU
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Random = UnityEngine.Random;
    using UnityEngine.UI;
    using UniRx;
    using Newtonsoft.Json;

    public class GemBase : MonoBehaviour
    { 
        public GemConfig config = null; 
        public List<int> colors; 
        public List<string> flags;

        /// <summary>
        /// Resolves each configured color: a negative entry becomes a random id from 1 to 4, since
        /// the int Random.Range excludes its max. So [-1, 3] may become [2, 3], and 5 is never
        /// rolled. Flags are copied, so later changes to them leave the config untouched.
        /// </summary>
        public void Init(GemConfig config)
        {
            this.config = config;
            colors = new List<int>();
            foreach (var color in config.colors)
            {
                int rndColor = (color >= 0) ? color : (Random.Range(1, 5));

                colors.Add(rndColor);
            }
            flags = new List<string>(config.flags);

            var sprite = Resources.Load<Sprite>("Sprites/gems/gem_green");
            var image = this.gameObject.AddComponent<Image>();

            image.sprite = sprite;
            // The image is fully transparent, so it adds a UI graphic to the gem without drawing
            // the placeholder sprite.
            image.color = new Color(0f, 0f, 0f, 0f);

            // Passes the original config flags as JSON to a GameFlags attribute; the init is
            // fire-and-forget.
            GameRxUtil.DoRxInitAttribute(gameObject, new AttributeConfig("GameFlags",JsonConvert.SerializeObject(config.flags))).Subscribe();
        }

        /// <summary>
        /// Uses the first color, or 1 when there are none. Ids outside 1 to 5 also fall back to
        /// "Red".
        /// </summary>
        public string GetColorName()
        {
            int targetColor = 1;
            if (colors.Count > 0)
            {
                targetColor = colors[0];
            } 
            
            string color = "Red";
            switch (targetColor)
            {
                case 1:
                    color = "Red";
                    break;
                case 2:
                    color = "Blue";
                    break;
                case 3:
                    color = "Yellow";
                    break;
                case 4:
                    color = "Green";
                    break;
                case 5:
                    color = "Purple";
                    break;
                default:
                break;
            }
            return color;
        }

        /// <summary>
        /// Returns the first color id, or 1 for a colorless gem.
        /// </summary>
        public int GetColorID()
        {
            int targetColor = 1;
            if (colors.Count > 0)
            {
                targetColor = colors[0];
            } 
            return targetColor;
        }

        /// <summary>
        /// Reads true if either GemBlock or GemDummy is present, but the setter only adds or
        /// removes GemBlock. Setting false on a gem with GemDummy still reads true. Destroy is
        /// deferred to the end of the frame, so the getter stays true for the rest of that frame.
        /// </summary>
        public bool block
        {
            get 
            {
                return GetComponent<GemBlock>() != null || 
                    GetComponent<GemDummy>() != null;
            }
            set
            {
                var gemBlock = gameObject.GetComponent<GemBlock>();
                if (value == true && gemBlock == null)
                {
                    gameObject.AddComponent<GemBlock>();
                }

                if (value == false && gemBlock != null)
                {
                    GameObject.Destroy(gemBlock);
                }
            }
        }

        public bool IsNoColor()
        {
            return colors.Count == 0;
        }

        public bool HasColor(int color)
        {
            for(int i=0;i<colors.Count;i++)
            {
                if(colors[i] == color)
                {
                    return true;
                }
            }
        	return false;
        }

        // Same Color.
        public bool IsHasColor(GemBase gb)
        {
            for(int i=0;i<colors.Count;i++)
            {
                for(int j=0;j<gb.colors.Count;j++)
                {
                    if(colors[i] == gb.colors[j])
                    {
                        return true;
                    }
                }
            }
        	return false;
        }

        /// <summary>
        /// Subset test: true when every color of this gem also appears in gb. [1] against [1,2] is
        /// true, but [1,2] against [1] is false. A colorless gem returns true against anything.
        /// </summary>
        public bool IsSameColor(GemBase gb)
        {
        	for(int i=0;i<colors.Count;i++)
            {
                bool bHasColor = false;
                for(int j=0;j<gb.colors.Count;j++)
                {
                     if(colors[i] == gb.colors[j])
                     {
                         bHasColor = true;
                         break;
                     }
                }

                if(!bHasColor)
                {
                    return false;
                }
            }
        	return true;
        }
    }
    
    /// <summary>
    /// Empty marker whose presence alone makes GemBase.block true.
    /// </summary>
    public class GemBlock : MonoBehaviour, IGameAttributeInterface
    {
        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            return null;
        }
    }

    public class GemBlockDisabler : MonoBehaviour, IGameAttributeInterface
    {
        protected bool hasBlock = false;
        protected bool hasDontFall = false;

        /// <summary>
        /// DestroyImmediate removes the markers at once, so checks later in the same frame already
        /// see the gem as unblocked and able to fall.
        /// </summary>
        public void Init()
        {
            var block = GetComponent<GemBlock>();
            if(block != null)
            {
                GameObject.DestroyImmediate(block);
                hasBlock = true;
            }
            var dontFall = GetComponent<GemDontFall>();
            if (dontFall != null)
            {
                GameObject.DestroyImmediate(dontFall);
                hasDontFall = true;
            }
        }

        IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute)
        {
            return null;
        }

        /// <summary>
        /// Re-adds only the markers Init removed. Calling it without Init, or twice, follows the
        /// stored flags as they stand.
        /// </summary>
        public void Remove()
        {
            if (hasBlock)
            {
                gameObject.AddComponent<GemBlock>();
            }
            if (hasDontFall)
            {
                gameObject.AddComponent<GemDontFall>();
            }
        }
    }

    
}
