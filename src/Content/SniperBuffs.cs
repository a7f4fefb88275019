/*
 * Creates and registers the three debuffs used by the character, keeping each in a static field
 * for other code to apply. Plasma burn and shock can stack; the knife mark cannot.
 */
using R2API;
using RoR2;
using SniperRevived.Assets;
using UnityEngine;

namespace SniperRevived.Content {
    internal static class SniperBuffs {
        internal static BuffDef plasmaBurn;
        internal static BuffDef shock;
        internal static BuffDef knifeMark;

        internal static void Create() {
            plasmaBurn = CreateBuff("SniperRevivedPlasmaBurn", new Color(1f, 0.55f, 0.95f), "other/plasma debuff.png", true);
            shock = CreateBuff("SniperRevivedShock", new Color(0.5f, 0.8f, 1f), "other/shock debuff.png", true);
            knifeMark = CreateBuff("SniperRevivedKnifeMark", new Color(0.5f, 1f, 0.6f), "other/knife debuff.png", false);
        }

        /// <summary>
        /// Every buff made here is flagged as a debuff and takes its icon from the bundle by path.
        /// </summary>
        private static BuffDef CreateBuff(string name, Color color, string icon, bool canStack) {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.buffColor = color;
            buff.canStack = canStack;
            buff.isDebuff = true;
            buff.iconSprite = SniperAssets.Icon(icon);
            ContentAddition.AddBuffDef(buff);
            return buff;
        }
    }
}
