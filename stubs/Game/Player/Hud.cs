// Stand-in of the game's HUD (RoR2.UI): HUD, HudElement, CrosshairController.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    /// <summary>
    /// Setting targetBodyObject to a different object raises onHudTargetChangedGlobal; setting
    /// targetMaster raises nothing.
    /// </summary>
    public class HUD : MonoBehaviour
    {
        public static event Action<HUD> onHudTargetChangedGlobal;
        GameObject _targetBodyObject;
        public CharacterMaster targetMaster;
        public GameObject targetBodyObject
        {
            get => _targetBodyObject;
            set { if (ReferenceEquals(_targetBodyObject, value)) return; _targetBodyObject = value; onHudTargetChangedGlobal?.Invoke(this); }
        }
    }

    public class HudElement : MonoBehaviour
    {
        public HUD hud;
        public GameObject targetBodyObject;
        public CharacterBody targetCharacterBody;
    }

    public class CrosshairController : MonoBehaviour
    {
        [Serializable] public struct SpritePosition { }
        [Serializable] public struct SkillStockSpriteDisplay { }
        public SpritePosition[] spriteSpreadPositions;
        public SkillStockSpriteDisplay[] skillStockSpriteDisplays;
        public RawImage[] remapSprites;
        public float maxSpreadAngle;
    }
}
