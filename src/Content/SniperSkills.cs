/*
 * Builds every skill definition for the character in code, registers each one and its entity
 * states through R2API's ContentAddition, and later attaches them to a body prefab. Create must
 * run before Assign, because Assign reads the static fields that Create fills. Inside Create the
 * order is: states, the six ammo defs, SniperBuffs.Create, then the primary, secondary, utility
 * and special defs, and finally KnifeProjectile.Create. Each def passes through Configure for its
 * shared identity fields and registration. Assign then gives the prefab five skill families, one
 * of them an "Ammo" slot that sits outside the locator's four standard slots.
 */
using System;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.Skills;
using SniperRevived.States;
using UnityEngine;

namespace SniperRevived.Content
{
    /// <summary>
    /// Skills. The ammo family and everything else here is defined in code rather than in assets.
    /// </summary>
    internal static class SniperSkills
    {
        /// <summary>
        /// The six ammo choices stay null until Create runs, and Assign puts them into the "Ammo"
        /// family in this order.
        /// </summary>
        internal static AmmoSkillDef standardAmmo;
        internal static AmmoSkillDef explosiveAmmo;
        internal static AmmoSkillDef burstAmmo;
        internal static AmmoSkillDef plasmaAmmo;
        internal static AmmoSkillDef shockAmmo;
        internal static AmmoSkillDef sporeAmmo;
        /// <summary>
        /// Both primaries use FireSnipe on the "Weapon" machine. Only magSnipe has its magazine
        /// fields set here.
        /// </summary>
        internal static SnipeSkillDef snipe;
        internal static SnipeSkillDef magSnipe;
        internal static SkillDef steadyAim;
        internal static SkillDef quickscope;
        internal static SkillDef backflip;
        internal static DecoySkillDef decoy;
        internal static KnifeSkillDef knife;

        internal static void Create()
        {
            // Registers each custom state before any def below names one as its activation state.
            RegisterStates();

            // Each ammo def carries its AmmoKind and its own keyword list. Standard has four
            // keywords, the only list here with piercing and ricochet.
            standardAmmo = CreateAmmo(AmmoKind.Standard, "SniperRevivedStandardAmmo", "SNIPERREVIVED_AMMO_STANDARD_NAME",
                "SNIPERREVIVED_AMMO_STANDARD_DESC", "passive 1/standard ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_PIERCING", "SNIPERREVIVED_KEYWORD_RICOCHET", "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_BOOST" });
            explosiveAmmo = CreateAmmo(AmmoKind.Explosive, "SniperRevivedExplosiveAmmo", "SNIPERREVIVED_AMMO_EXPLOSIVE_NAME",
                "SNIPERREVIVED_AMMO_EXPLOSIVE_DESC", "passive 1/explosive ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_EXPLOSIVE", "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_BOOST" });
            burstAmmo = CreateAmmo(AmmoKind.Burst, "SniperRevivedBurstAmmo", "SNIPERREVIVED_AMMO_BURST_NAME",
                "SNIPERREVIVED_AMMO_BURST_DESC", "passive 1/burst ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_BOOST" });
            plasmaAmmo = CreateAmmo(AmmoKind.Plasma, "SniperRevivedPlasmaAmmo", "SNIPERREVIVED_AMMO_PLASMA_NAME",
                "SNIPERREVIVED_AMMO_PLASMA_DESC", "passive 1/plasma ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_BOOST" });
            shockAmmo = CreateAmmo(AmmoKind.Shock, "SniperRevivedShockAmmo", "SNIPERREVIVED_AMMO_SHOCK_NAME",
                "SNIPERREVIVED_AMMO_SHOCK_DESC", "passive 1/shock ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_CHARGED", "SNIPERREVIVED_KEYWORD_BOOST" });
            sporeAmmo = CreateAmmo(AmmoKind.Spore, "SniperRevivedSporeAmmo", "SNIPERREVIVED_AMMO_SPORE_NAME",
                "SNIPERREVIVED_AMMO_SPORE_DESC", "passive 1/spore ammo.png",
                new[] { "SNIPERREVIVED_KEYWORD_PRIMARYDMG", "SNIPERREVIVED_KEYWORD_BOOST", "SNIPERREVIVED_KEYWORD_SPORECLOUD" });

            SniperBuffs.Create();

            // With stock, recharge, required and consumed stock all at zero or one, firing never
            // waits on or spends stock. hideStockCount hides the single stock, and mustKeyPress
            // means holding the button does not refire.
            snipe = ScriptableObject.CreateInstance<SnipeSkillDef>();
            Configure(snipe, "SniperRevivedSnipe", "SNIPERREVIVED_PRIMARY_SNIPE_NAME", "SNIPERREVIVED_PRIMARY_SNIPE_DESC",
                "m1/snipe.png", typeof(FireSnipe), "Weapon");
            snipe.reloadIcon = SniperAssets.Icon("m1/reload.png");
            snipe.interruptPriority = InterruptPriority.Skill;
            snipe.baseRechargeInterval = 0f;
            snipe.baseMaxStock = 1;
            snipe.rechargeStock = 0;
            snipe.requiredStock = 0;
            snipe.stockToConsume = 0;
            snipe.beginSkillCooldownOnSkillEnd = false;
            snipe.mustKeyPress = true;
            snipe.cancelSprintingOnActivation = true;
            snipe.canceledFromSprinting = false;
            snipe.isCombatSkill = true;
            snipe.hideStockCount = true;
            snipe.keywordTokens = Array.Empty<string>();

            // Shares every base setting with snipe, then adds a magazine of 4, a 0.4 s shoot delay
            // and reload duration, the Mag reload parameters, and its damage, recoil and force
            // values.
            magSnipe = ScriptableObject.CreateInstance<SnipeSkillDef>();
            Configure(magSnipe, "SniperRevivedMagSnipe", "SNIPERREVIVED_PRIMARY_MAG_NAME", "SNIPERREVIVED_PRIMARY_MAG_DESC",
                "m1/mag snipe.png", typeof(FireSnipe), "Weapon");
            magSnipe.reloadIcon = SniperAssets.Icon("m1/reload.png");
            magSnipe.interruptPriority = InterruptPriority.Skill;
            magSnipe.baseRechargeInterval = 0f;
            magSnipe.baseMaxStock = 1;
            magSnipe.rechargeStock = 0;
            magSnipe.requiredStock = 0;
            magSnipe.stockToConsume = 0;
            magSnipe.beginSkillCooldownOnSkillEnd = false;
            magSnipe.mustKeyPress = true;
            magSnipe.cancelSprintingOnActivation = true;
            magSnipe.canceledFromSprinting = false;
            magSnipe.isCombatSkill = true;
            magSnipe.hideStockCount = true;
            magSnipe.keywordTokens = Array.Empty<string>();
            magSnipe.magazineSize = 4;
            magSnipe.shootDelay = 0.4f;
            magSnipe.reloadParams = ReloadParams.Mag;
            magSnipe.damageCoefficient = 2.5f;
            magSnipe.recoilStrength = 4f;
            magSnipe.bulletForce = 100f;
            magSnipe.airborneForce = 200f;
            magSnipe.reloadDuration = 0.4f;
            magSnipe.reloadAirborneForce = 0f;

            // Required and consumed stock are both 0, so activation neither waits for nor spends
            // the one stock. canceledFromSprinting ends the scope on sprint, and the "Scope"
            // machine keeps it apart from the "Weapon" machine.
            steadyAim = ScriptableObject.CreateInstance<SkillDef>();
            Configure(steadyAim, "SniperRevivedSteadyAim", "SNIPERREVIVED_SECONDARY_STEADY_NAME",
                "SNIPERREVIVED_SECONDARY_STEADY_DESC", "m2/steady aim.png", typeof(SteadyAim), "Scope");
            steadyAim.interruptPriority = InterruptPriority.Skill;
            steadyAim.baseRechargeInterval = 10f;
            steadyAim.baseMaxStock = 1;
            steadyAim.rechargeStock = 1;
            steadyAim.requiredStock = 0;
            steadyAim.stockToConsume = 0;
            steadyAim.fullRestockOnAssign = true;
            steadyAim.mustKeyPress = false;
            steadyAim.cancelSprintingOnActivation = true;
            steadyAim.canceledFromSprinting = true;
            steadyAim.isCombatSkill = false;
            steadyAim.keywordTokens = new[] { "SNIPERREVIVED_KEYWORD_SCOPED", "SNIPERREVIVED_KEYWORD_BOOST" };

            // Four stocks regain one each 6 s, so going from empty to full takes 4 × 6 = 24 s. As
            // with steadyAim, activation neither requires nor spends stock here.
            quickscope = ScriptableObject.CreateInstance<SkillDef>();
            Configure(quickscope, "SniperRevivedQuickscope", "SNIPERREVIVED_SECONDARY_QUICK_NAME",
                "SNIPERREVIVED_SECONDARY_QUICK_DESC", "m2/quickscope.png", typeof(QuickScope), "Scope");
            quickscope.interruptPriority = InterruptPriority.Skill;
            quickscope.baseRechargeInterval = 6f;
            quickscope.baseMaxStock = 4;
            quickscope.rechargeStock = 1;
            quickscope.requiredStock = 0;
            quickscope.stockToConsume = 0;
            quickscope.fullRestockOnAssign = true;
            quickscope.mustKeyPress = false;
            quickscope.cancelSprintingOnActivation = true;
            quickscope.canceledFromSprinting = true;
            quickscope.isCombatSkill = false;
            quickscope.keywordTokens = new[] { "SNIPERREVIVED_KEYWORD_SCOPED", "SNIPERREVIVED_KEYWORD_BOOST" };

            // This is the only def that both requires and spends a stock. With
            // beginSkillCooldownOnSkillEnd set, its 5 s recharge counts from when Backflip ends,
            // not from the press.
            backflip = ScriptableObject.CreateInstance<SkillDef>();
            Configure(backflip, "SniperRevivedBackflip", "SNIPERREVIVED_UTILITY_BACKFLIP_NAME",
                "SNIPERREVIVED_UTILITY_BACKFLIP_DESC", "utility/backflip.png", typeof(Backflip), "Body");
            backflip.interruptPriority = InterruptPriority.PrioritySkill;
            backflip.baseRechargeInterval = 5f;
            backflip.baseMaxStock = 1;
            backflip.rechargeStock = 1;
            backflip.requiredStock = 1;
            backflip.stockToConsume = 1;
            backflip.mustKeyPress = true;
            backflip.beginSkillCooldownOnSkillEnd = true;
            backflip.cancelSprintingOnActivation = true;
            backflip.isCombatSkill = false;
            backflip.keywordTokens = new[] { "SNIPERREVIVED_KEYWORD_RELOADS" };

            // Needs one stock to activate but spends none through the def. It runs on the "Decoy"
            // machine, which Assign adds to the prefab, and it keeps sprinting on activation.
            decoy = ScriptableObject.CreateInstance<DecoySkillDef>();
            Configure(decoy, "SniperRevivedDecoy", "SNIPERREVIVED_SPECIAL_DECOY_NAME", "SNIPERREVIVED_SPECIAL_DECOY_DESC",
                "special 1/decoy.png", typeof(DecoyActivation), "Decoy");
            decoy.reactivationIcon = SniperAssets.Icon("special 1/decoy_reactivation.png");
            decoy.interruptPriority = InterruptPriority.PrioritySkill;
            decoy.baseRechargeInterval = 12f;
            decoy.baseMaxStock = 1;
            decoy.rechargeStock = 1;
            decoy.requiredStock = 1;
            decoy.stockToConsume = 0;
            decoy.mustKeyPress = true;
            decoy.cancelSprintingOnActivation = false;
            decoy.isCombatSkill = false;
            decoy.keywordTokens = new[] { "SNIPERREVIVED_KEYWORD_PHASED", "SNIPERREVIVED_KEYWORD_REACTIVATION" };

            // Shares the "Weapon" machine with the primaries. Its PrioritySkill priority ranks
            // above their Skill priority. Like the decoy, it needs one stock but spends none, and
            // its 18 s cooldown starts when the skill ends.
            knife = ScriptableObject.CreateInstance<KnifeSkillDef>();
            Configure(knife, "SniperRevivedBlinkKnife", "SNIPERREVIVED_SPECIAL_KNIFE_NAME", "SNIPERREVIVED_SPECIAL_KNIFE_DESC",
                "special 2/knife.png", typeof(KnifeThrow), "Weapon");
            knife.reactivationIcon = SniperAssets.Icon("special 2/knife_reactivation.png");
            knife.interruptPriority = InterruptPriority.PrioritySkill;
            knife.baseRechargeInterval = 18f;
            knife.baseMaxStock = 1;
            knife.rechargeStock = 1;
            knife.requiredStock = 1;
            knife.stockToConsume = 0;
            knife.fullRestockOnAssign = true;
            knife.beginSkillCooldownOnSkillEnd = true;
            knife.mustKeyPress = true;
            knife.cancelSprintingOnActivation = true;
            knife.isCombatSkill = true;
            knife.keywordTokens = new[] { "SNIPERREVIVED_KEYWORD_REACTIVATION", "SNIPERREVIVED_KEYWORD_RELOADS" };

            // Set up last, after the knife def exists.
            KnifeProjectile.Create();
        }

        private static void RegisterStates()
        {
            // Eleven states. Six of them, ReloadSnipe, DecoyDetonate, DecoyDeath, KnifeBlink,
            // KnifeSlash and DecoyActivation's follow-ups, are not activation states of any def
            // here but are still registered.
            Type[] states =
            {
                typeof(FireSnipe), typeof(ReloadSnipe), typeof(SteadyAim), typeof(QuickScope), typeof(Backflip),
                typeof(DecoyActivation), typeof(DecoyDetonate), typeof(DecoyDeath),
                typeof(KnifeThrow), typeof(KnifeBlink), typeof(KnifeSlash)
            };
            foreach (Type state in states)
            {
                ContentAddition.AddEntityState(state, out bool registered);
                // A failed registration is only logged. The loop goes on to the next state and
                // Create carries on.
                if (!registered)
                {
                    SniperRevivedPlugin.Log.LogError("Entity state " + state.Name + " was not registered");
                }
            }
        }

        /// <summary>
        /// Sets kind before Configure registers the def. With zero stock and Idle on the "Body"
        /// machine, the def mainly serves as a loadout choice that carries its AmmoKind and
        /// keywords.
        /// </summary>
        private static AmmoSkillDef CreateAmmo(AmmoKind kind, string name, string nameToken, string descToken, string icon,
            string[] keywords)
        {
            AmmoSkillDef def = ScriptableObject.CreateInstance<AmmoSkillDef>();
            def.kind = kind;
            Configure(def, name, nameToken, descToken, icon, typeof(Idle), "Body");
            def.interruptPriority = InterruptPriority.Any;
            def.baseRechargeInterval = 0f;
            def.baseMaxStock = 0;
            def.rechargeStock = 0;
            def.requiredStock = 0;
            def.stockToConsume = 0;
            def.mustKeyPress = false;
            def.cancelSprintingOnActivation = false;
            def.isCombatSkill = false;
            def.keywordTokens = keywords;
            return def;
        }

        /// <summary>
        /// name and skillName both get the internal name. AddSkillDef registers this same object,
        /// so the fields callers set after Configure returns still land on the registered def.
        /// </summary>
        private static void Configure(SkillDef def, string name, string nameToken, string descToken, string icon, Type state, string machine)
        {
            def.name = name;
            def.skillName = name;
            def.skillNameToken = nameToken;
            def.skillDescriptionToken = descToken;
            def.icon = SniperAssets.Icon(icon);
            def.activationState = new SerializableEntityStateType(state);
            def.activationStateMachineName = machine;
            ContentAddition.AddSkillDef(def);
        }

        /// <summary>
        /// Wires the ammo, primary, secondary, utility and special slots onto the body prefab and
        /// supplies its passive.
        /// </summary>
        internal static void Assign(UnityEngine.GameObject bodyPrefab)
        {
            // Runs before anything is added, so the families built below are added to the prefab
            // after the RemoveSkills call.
            SniperBody.RemoveSkills(bodyPrefab);
            // The name must match the "Decoy" activationStateMachineName given to the decoy def,
            // or that skill would have no machine to run on.
            SniperBody.AddStateMachine(bodyPrefab, "Decoy");

            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // The ammo family is kept in a local because the locator has no named slot for it. It
            // is reachable only through allSkills.
            GenericSkill ammo = SniperBody.AddSkill(bodyPrefab, "Ammo", new SkillDef[] { standardAmmo, explosiveAmmo, burstAmmo, plasmaAmmo, shockAmmo, sporeAmmo });
            locator.primary = SniperBody.AddSkill(bodyPrefab, "Primary", new SkillDef[] { snipe, magSnipe });
            locator.secondary = SniperBody.AddSkill(bodyPrefab, "Secondary", new SkillDef[] { steadyAim, quickscope });
            locator.utility = SniperBody.AddSkill(bodyPrefab, "Utility", new SkillDef[] { backflip });
            locator.special = SniperBody.AddSkill(bodyPrefab, "Special", new SkillDef[] { decoy, knife });

            // Lists the five families with ammo first, followed by the four standard slots in
            // order.
            locator.allSkills = new[] { ammo, locator.primary, locator.secondary, locator.utility, locator.special };
            // The passive is only a display entry with a name, a description and an icon. It has
            // no skill def or state.
            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "SNIPERREVIVED_PASSIVE_PRECISE_NAME",
                skillDescriptionToken = "SNIPERREVIVED_PASSIVE_PRECISE_DESC",
                icon = SniperAssets.PreciseAimIcon()
            };
        }
    }
}
