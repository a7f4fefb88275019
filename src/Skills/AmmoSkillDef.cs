using RoR2;
using RoR2.Skills;

namespace SniperRevived.Skills
{
    public enum AmmoKind { Standard, Explosive, Burst, Plasma, Shock, Spore }

    // An ammo type is a SkillDef on the Ammo slot, so ammo is picked like any
    // other swappable skill and the kind rides on the SkillDef itself.
    public class AmmoSkillDef : SkillDef
    {
        public AmmoKind kind;

        internal static AmmoKind Selected(CharacterBody body)
        {
            var slot = body && body.skillLocator ? body.skillLocator.FindSkill("Ammo") : null;
            return slot && slot.skillDef is AmmoSkillDef def ? def.kind : AmmoKind.Standard;
        }
    }
}
