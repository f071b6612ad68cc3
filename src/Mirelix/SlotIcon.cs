using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Mirelix {
    /// <summary>
    /// Marked serializable so Unity stores the public fields and they can be set in the Inspector.
    /// </summary>
    [Serializable]
    public class SlotIcon {

        /// <summary>
        /// Regular icon sprite
        /// </summary>
        public Sprite iconSprite = null;

        /// <summary>
        /// Additional icon sprite (used when current icon added to slider)
        /// </summary>
        public Sprite addIconSprite = null;
        /// <summary>
        /// Win prefab used when current icon has been selected in win move (if null win prefab selected from default win prefabs)
        /// </summary>
        public GameObject winPrefab = null;
        /// <summary>
        /// Is this icon could be presented as wild icon. If it is not - it is a simple brick, instead
        /// </summary>
        public bool useWildSubstitute = true;

        /// <summary>
        /// This overload leaves winPrefab null and useWildSubstitute at its initializer value of
        /// true, so such icons stay open to wild substitution.
        /// </summary>
        public SlotIcon(Sprite iconSprite, Sprite addIconSprite) {
            this.iconSprite = iconSprite;
            this.addIconSprite = addIconSprite;
        }

        /// <summary>
        /// Create icon settings. 
        /// </summary>
        /// <param name="iconSprite">icon sprite</param>
        /// <param name="addIconSprite">The second icon sprite - used when sprite is a part of the selected winning feature</param>
        /// <param name="winPrefab">Win prefab used when current icon has been selected in win move (if null win prefab selected from default win prefabs)</param>
        /// <param name="useWildSubstitute">Is this icon could be presented as wild icon.</param>
        public SlotIcon(Sprite iconSprite, Sprite addIconSprite, GameObject winPrefab, bool useWildSubstitute) {
            // Either sprite may be null; the constructor stores what it is given without checks.
            this.iconSprite = iconSprite;
            this.addIconSprite = addIconSprite;

            this.winPrefab = winPrefab;
            this.useWildSubstitute = useWildSubstitute;
        }
    }
}
