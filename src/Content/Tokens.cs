/*
 * Defines the language token keys for the survivor, its skills, ammo types and keywords, and
 * registers English text for each through R2API's LanguageAPI when Register is called. The
 * constants give other code one spelling of each key, and Register pairs every key with its text.
 * Most of that text is marked up with the game's rich text style tags such as cIsDamage,
 * cIsUtility, cKeywordName and cSub. Skin names are registered under literal keys rather than
 * constants. Nothing here changes gameplay: the figures inside descriptions are display text only.
 */
using R2API;

namespace SniperRevived.Content;

internal static class Tokens
{
    /// <summary>
    /// Every constant below is this prefix plus a suffix, so changing it renames all of them at
    /// once. The skin keys in Register are written out in full and would keep the old prefix.
    /// </summary>
    internal const string Prefix = "SNIPERREVIVED_";

    /// <summary>
    /// Identity keys: name, subtitle, character select description, the two outro lines and lore.
    /// Two constants with the same value would make their Register calls write the same key.
    /// </summary>
    internal const string Name = Prefix + "NAME";
    internal const string Subtitle = Prefix + "SUBTITLE";
    internal const string Description = Prefix + "DESC";
    internal const string Outro = Prefix + "OUTRO_FLAVOR";
    internal const string OutroFailure = Prefix + "OUTRO_FAILURE";
    internal const string Lore = Prefix + "LORE";

    /// <summary>
    /// Skill keys come in NAME/DESC pairs, one pair per skill, and the later slots follow the same
    /// pattern under SECONDARY_, UTILITY_ and SPECIAL_.
    /// </summary>
    internal const string SnipeName = Prefix + "PRIMARY_SNIPE_NAME";
    internal const string SnipeDesc = Prefix + "PRIMARY_SNIPE_DESC";
    internal const string MagName = Prefix + "PRIMARY_MAG_NAME";
    internal const string MagDesc = Prefix + "PRIMARY_MAG_DESC";

    internal const string SteadyName = Prefix + "SECONDARY_STEADY_NAME";
    internal const string SteadyDesc = Prefix + "SECONDARY_STEADY_DESC";
    internal const string QuickName = Prefix + "SECONDARY_QUICK_NAME";
    internal const string QuickDesc = Prefix + "SECONDARY_QUICK_DESC";

    internal const string BackflipName = Prefix + "UTILITY_BACKFLIP_NAME";
    internal const string BackflipDesc = Prefix + "UTILITY_BACKFLIP_DESC";

    internal const string DecoyName = Prefix + "SPECIAL_DECOY_NAME";
    internal const string DecoyDesc = Prefix + "SPECIAL_DECOY_DESC";

    internal const string KnifeName = Prefix + "SPECIAL_KNIFE_NAME";
    internal const string KnifeDesc = Prefix + "SPECIAL_KNIFE_DESC";

    internal const string PreciseAimName = Prefix + "PASSIVE_PRECISE_NAME";
    internal const string PreciseAimDesc = Prefix + "PASSIVE_PRECISE_DESC";

    /// <summary>
    /// One NAME/DESC pair per ammo type, six in all: standard, explosive, burst, plasma, shock and
    /// spore.
    /// </summary>
    internal const string StandardAmmoName = Prefix + "AMMO_STANDARD_NAME";
    internal const string StandardAmmoDesc = Prefix + "AMMO_STANDARD_DESC";
    internal const string ExplosiveAmmoName = Prefix + "AMMO_EXPLOSIVE_NAME";
    internal const string ExplosiveAmmoDesc = Prefix + "AMMO_EXPLOSIVE_DESC";
    internal const string BurstAmmoName = Prefix + "AMMO_BURST_NAME";
    internal const string BurstAmmoDesc = Prefix + "AMMO_BURST_DESC";
    internal const string PlasmaAmmoName = Prefix + "AMMO_PLASMA_NAME";
    internal const string PlasmaAmmoDesc = Prefix + "AMMO_PLASMA_DESC";
    internal const string ShockAmmoName = Prefix + "AMMO_SHOCK_NAME";
    internal const string ShockAmmoDesc = Prefix + "AMMO_SHOCK_DESC";
    internal const string SporeAmmoName = Prefix + "AMMO_SPORE_NAME";
    internal const string SporeAmmoDesc = Prefix + "AMMO_SPORE_DESC";

    /// <summary>
    /// Keys for the eleven keyword tooltips. Register builds each one from a cKeywordName title
    /// followed by a cSub body.
    /// </summary>
    internal const string KeywordBoost = Prefix + "KEYWORD_BOOST";
    internal const string KeywordCharged = Prefix + "KEYWORD_CHARGED";
    internal const string KeywordSporeCloud = Prefix +  "KEYWORD_SPORECLOUD";
    internal const string KeywordPiercing = Prefix + "KEYWORD_PIERCING";
    internal const string KeywordRicochet = Prefix + "KEYWORD_RICOCHET";
    internal const string KeywordExplosive = Prefix + "KEYWORD_EXPLOSIVE";
    internal const string KeywordPrimaryDamage = Prefix + "KEYWORD_PRIMARYDMG";
    internal const string KeywordScoped = Prefix + "KEYWORD_SCOPED";
    internal const string KeywordReloads = Prefix + "KEYWORD_RELOADS";
    internal const string KeywordPhased = Prefix + "KEYWORD_PHASED";
    internal const string KeywordReactivation = Prefix + "KEYWORD_REACTIVATION";

    /// <summary>
    /// Each call passes one key and its English text. The keys are all distinct, so the order of
    /// calls does not matter.
    /// </summary>
    internal static void Register()
    {
        // Identity
        LanguageAPI.Add(Name, "Sniper");
        LanguageAPI.Add(Subtitle, "Revived");
        // The pieces are joined with \n\n so each sentence becomes its own paragraph, and the < !
        // > markers start each tip line.
        LanguageAPI.Add(Description, 
            "Sniper is a long ranged, single-target dps.\n\n" +
            "They excel at taking down bosses and high priority targets but struggle against larger groups of weak enemies.\n\n" +
            "< ! > Reload as the bar crosses the green zone for a perfect reload and bonus damage.\n\n" +
            "< ! > Charged Shot builds power while you hold it; release fire to spend it.\n\n" +
            "< ! > Backflip stuns nearby enemies and perfectly reloads your rifle.");
        LanguageAPI.Add(Outro, "...And so they left, sound still ringing in deaf ears.");
        LanguageAPI.Add(OutroFailure, "...And so they vanished, their last shot echoing into silence.");
        LanguageAPI.Add(Lore, "A community revival of Ardel's Sniper.");
        
        // Skills
        LanguageAPI.Add(SnipeName, "Snipe");
        // Damage ranges and shot counts in skill descriptions are plain text. No string here reads
        // ReloadParams or any other value, so the text has to be edited by hand when numbers
        // change.
        LanguageAPI.Add(SnipeDesc, "Shoot enemies for <style=cIsDamage>600% to 900%</style> damage. Must be <style=cIsUtility>reloaded</style> after each shot. Reloading at the right time <style=cIsDamage>increases damage</style>.");
        LanguageAPI.Add(MagName, "Mag");
        LanguageAPI.Add(MagDesc, "Shoot enemies for <style=cIsDamage>250% to 375%</style> damage. Must be <style=cIsUtility>reloaded</style> every 4 shots. Reloading at the right time <style=cIsDamage>increases damage</style>.");

        // Names don't follow the constant names: SteadyName shows as Charged Shot and QuickName as
        // Quickscope.
        LanguageAPI.Add(SteadyName, "Charged Shot");
        LanguageAPI.Add(SteadyDesc, "<style=cIsUtility>Scope.</style> Charge up a high powered shot. <style=cIsUtility>Boosts</style> by <style=cIsDamage>up to 3.0</style>.");
        LanguageAPI.Add(QuickName, "Quickscope");
        LanguageAPI.Add(QuickDesc, "<style=cIsUtility>Boost</style> your shots by <style=cIsDamage>0.75</style>. <style=cIsUtility>Recharges quickly</style> and can hold <style=cIsUtility>4 shots</style>.");

        LanguageAPI.Add(BackflipName, "Backflip");
        LanguageAPI.Add(BackflipDesc, "<style=cIsUtility>Stunning. Reloading.</style> Flip backwards and deal <style=cIsDamage>100%</style> damage to nearby enemies.");

        LanguageAPI.Add(DecoyName, "Decoy");
        LanguageAPI.Add(DecoyDesc, "<style=cIsUtility>Stealth</style> for 3 seconds and leave behind a <style=cIsUtility>Decoy</style> that distracts enemies.\n" +
                                   "<style=cIsUtility>Reactivate</style> to detonate the decoy to deal <style=cIsDamage>500%</style> damage and <style=cIsUtility>Stun</style> nearby enemies.");
        
        // The passive and the knife special are registered out of their constant order, which is
        // harmless because each call sets its own key.
        LanguageAPI.Add(PreciseAimName, "Precise Aim");
        LanguageAPI.Add(PreciseAimDesc, "Critical chance increases by <style=cIsDamage>1%</style> per level.");
        LanguageAPI.Add(KnifeName, "Blink Knife");
        LanguageAPI.Add(KnifeDesc, "Throw a knife for <style=cIsDamage>100%</style> damage. <style=cIsUtility>Reactivate</style> to teleport to the knife, dealing <style=cIsDamage>100%</style> damage and <style=cIsUtility>marking</style> nearby enemies. Killing a <style=cIsUtility>marked</style> enemy <style=cIsUtility>reloads and resets cooldowns.</style>");

        // skins
        LanguageAPI.Add("SNIPERREVIVED_SKIN_DEFAULT_NAME", "Default");
        // Skin names use literal keys with the same SNIPERREVIVED_ prefix. Whatever refers to a
        // skin must use the identical string, since no constant ties them together.
        LanguageAPI.Add("SNIPERREVIVED_SKIN_SPRITE_NAME", "Sprite");
        LanguageAPI.Add("SNIPERREVIVED_SKIN_SCORCHED_NAME", "Scorched");
        LanguageAPI.Add("SNIPERREVIVED_SKIN_WETLAND_NAME", "Wetland");
        LanguageAPI.Add("SNIPERREVIVED_SKIN_ABYSS_NAME", "Abyss");
        LanguageAPI.Add("SNIPERREVIVED_SKIN_DESERT_NAME", "Desert");
        LanguageAPI.Add("SNIPERREVIVED_SKIN_ARCTIC_NAME", "Arctic");

        // Classic is set apart by a blank line but is registered the same way as the other skin
        // names.
        LanguageAPI.Add("SNIPERREVIVED_SKIN_CLASSIC_NAME", "Classic");
        
        // ammotypes
        LanguageAPI.Add(StandardAmmoName, "Full Metal Jacket");
        // Ammo descriptions use <indent=40%> to line up the value column after each stat label.
        // Label and value share one cIsDamage span, and the indent closes after the Boost label.
        LanguageAPI.Add(StandardAmmoDesc, "<style=cIsUtility>Piercing. Ricochet.</style> Deals <style=cIsDamage>1.0x primary damage.</style>\n" +
                                          "<style=cIsDamage>Damage <indent=40%>+1.0x</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                          "<style=cIsDamage>Critical Multiplier <indent=40%>+0.05x</style> per <style=cIsUtility>Boost</style></indent>");

        LanguageAPI.Add(ExplosiveAmmoName, "Explosive");
        // Explosive lists one base line and three per-Boost lines, all as fixed text.
        LanguageAPI.Add(ExplosiveAmmoDesc, "Deals <style=cIsDamage>0.2x primary damage.</style> <style=cIsDamage>Explodes (8m)</style> for an additional <style=cIsDamage>0.6x primary damage.</style>\n" +
                                          "<style=cIsDamage>Damage <indent=40%>+0.16x</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                          "<style=cIsDamage>Explosion Damage<indent=40%>+0.48x</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                          "<style=cIsDamage>Explosion radius <indent=40%>+8m</style> per <style=cIsUtility>Boost</style></indent>");

        LanguageAPI.Add(BurstAmmoName, "Burst");
        LanguageAPI.Add(BurstAmmoDesc, "Fires a burst of 3 shots. Deals <style=cIsDamage>0.4x primary damage.</style>\n" +
                                          "<style=cIsDamage>Shots <indent=40%>+3</style> per <style=cIsUtility>Boost</style></indent>");
     
        LanguageAPI.Add(PlasmaAmmoName, "Plasma");
        // The burn length that PlasmaBurn uses comes from the duration its caller passes to Apply,
        // not from the 10 and 30 second figures written here.
        LanguageAPI.Add(PlasmaAmmoDesc, "Burns for <style=cIsDamage>2.0x primary damage</style> over 10 seconds\n" +
                                       "<style=cIsDamage>Total Damage <indent=40%>+2.0x</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                        "<style=cIsDamage>Duration <indent=40%>up to 30s</style> at max <style=cIsUtility>Boost</style></indent>");
        
        LanguageAPI.Add(ShockAmmoName, "Shock");
        // The Shock text names Charge only as styled words. The Charged keyword's own text is
        // registered below under KeywordCharged.
        LanguageAPI.Add(ShockAmmoDesc, "Deals <style=cIsDamage>0.2x primary damage</style>. <style=cIsUtility>Charges</style> and consumes <style=cIsUtility>Charge</style> on hit.\n" +
                                       "<style=cIsDamage>Damage <indent=40%>+0.2x</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                       "<style=cIsDamage>Stacks Applied<indent=40%>+3</style> per <style=cIsUtility>Boost</style></indent>\n" +
                                       "<style=cIsDamage>Stacks Consumed<indent=40%>+3</style> per <style=cIsUtility>Boost</style></indent>");
        
        LanguageAPI.Add(SporeAmmoName, "Spore");
        // Spore scales two figures by sqrt(Boost), and that expression appears literally in the
        // text.
        LanguageAPI.Add(SporeAmmoDesc, "Deals <style=cIsDamage>0.2x primary damage.</style> Creates a <style=cIsHealing>Spore Cloud(3m)</style> for 10s. Expands to 10m over 7s.\n" +
                                       "<style=cIsDamage>Damage <indent=40%>+0.2x</style> per <style=cIsUtility>sqrt(Boost)</style></indent>\n" +
                                       "<style=cIsUtility>Cloud duration<indent=40%>up to 30s</style> at max <style=cIsUtility>Boost</style></indent>\n" +
                                       "<style=cIsUtility>Cloud radius<indent=40%>+10m</style> per <style=cIsUtility>sqrt(Boost)</style></indent>");
        
        // Keywords
        LanguageAPI.Add(KeywordBoost, $"<style=cKeywordName>Boost</style><style=cSub>Amplifies the effects of ammo.</style>");
        // The keyword strings are interpolated with $ but hold no placeholders, so they are
        // registered exactly as written.
        LanguageAPI.Add(KeywordCharged, $"<style=cKeywordName>Charged</style><style=cSub>When consumed, deals additional damage and shocks up to 1 enemy per stack consumed. Bounces can inflict and consume Charged</style>");
        // The Spore Cloud keyword nests cIsUtility and cIsHealing spans inside its cSub body and
        // closes cSub last.
        LanguageAPI.Add(KeywordSporeCloud, "<style=cKeywordName>Spore Cloud</style><style=cSub>Damages and <style=cIsUtility>Slows</style> enemies for <style=cIsDamage>0.5x hit damage</style> per second.\n" +
                                           "<style=cIsUtility>Heals allies</style> for <style=cIsHealing>0.15% max health (multiplied by primary and reload)</style> per second</style>");
        LanguageAPI.Add(KeywordPiercing, $"<style=cKeywordName>Piercing</style><style=cSub>Can hit multiple enemies in a line.</style>");
        LanguageAPI.Add(KeywordRicochet, $"<style=cKeywordName>Ricochet</style><style=cSub>Has a chance to ricochet on hitting terrain. Steeper angles have a lower chance.</style>");
        LanguageAPI.Add(KeywordExplosive, $"<style=cKeywordName>Explosive</style><style=cSub>Explodes on hit, dealing additional damage to the target and nearby enemies.</style>");
        LanguageAPI.Add(KeywordPrimaryDamage, $"<style=cKeywordName>Primary Damage</style><style=cSub>Primary damage is a multiplier layered on top of the base multiplier of your primary attack.</style>");
        LanguageAPI.Add(KeywordScoped, $"<style=cKeywordName>Scope</style><style=cSub>Enter scope while in use. While zoomed you can use the scroll wheel to control zoom.</style>");
        LanguageAPI.Add(KeywordReloads, $"<style=cKeywordName>Reloading</style><style=cSub>Automatically reloads your primary with a perfect reload.</style>");
        LanguageAPI.Add(KeywordPhased, $"<style=cKeywordName>Stealth</style><style=cSub>Become invisible and move more quickly.</style>");
        LanguageAPI.Add(KeywordReactivation, $"<style=cKeywordName>Reactivate</style><style=cSub>Can be activated a second time for a different effect.</style>");
    }
}
