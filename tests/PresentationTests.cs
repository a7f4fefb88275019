/*
 * Checks what players see of the Sniper: its character-select entry, texts and display entry
 * animation, and the skins applied to its model and passed on to the decoy. It also checks the
 * item display rules, some set by hand and some copied from Commando's rule set.
 */
using System.Linq;
using RoR2;
using SniperRevived.Content;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class PresentationTests : GameTest
{
    /// <summary>
    /// Looks only at direct children. A missing name makes Find return null, and the GetComponent
    /// call then throws.
    /// </summary>
    private static Renderer Mesh(GameObject model, string name) => model.transform.Find(name).GetComponent<Renderer>();

    [Fact]
    public void Survivor_InCharacterSelect_HasItsTextsAndPlaysTheDisplayEnter()
    {
        SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(SniperBody.bodyPrefab);
        Assert.Equal(11f, survivor.desiredSortPosition);
        Assert.Equal(SniperBody.BodyColor, survivor.primaryColor);
        Assert.Equal("Sniper", Language.GetString(survivor.displayNameToken));
        Assert.Equal("Revived", Language.GetString(SniperBody.bodyPrefab.GetComponent<CharacterBody>().subtitleNameToken));
        foreach (string token in new[] { survivor.descriptionToken, survivor.outroFlavorToken, survivor.mainEndingEscapeFailureFlavorToken })
            Assert.NotEqual(token, Language.GetString(token));

        GameObject display = Object.Instantiate(survivor.displayPrefab);
        // The display model must carry no hurtboxes, and passing true counts inactive ones as
        // well.
        Assert.Null(display.GetComponentInChildren<HurtBox>(true));
        Assert.Contains(display.GetComponent<Animator>().plays, p => p.state == "DisplayEnter");
    }

    [Fact]
    public void Skins_SetEachRenderersMaterial_ClassicMeshesOnlyForClassic_AndTheDecoyFollows()
    {
        ModelSkinController prefabSkins = SniperBody.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
        Assert.Equal(8, prefabSkins.skins.Length);
        // Assert.Same needs the very same array, so the display prefab and the decoy share the
        // body's skins.
        Assert.Same(prefabSkins.skins, SniperSurvivor.displayPrefab.GetComponent<ModelSkinController>().skins);
        Assert.Same(prefabSkins.skins, SniperDecoy.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins);

        CharacterBody sniper = Sniper();
        GameObject model = sniper.modelLocator.modelTransform.gameObject;
        ModelSkinController skins = model.GetComponent<ModelSkinController>();
        // Skin 7 shows the classic meshes and hides the armor. Skin 0 switches back.
        skins.ApplySkin(7);
        Assert.True(model.transform.Find("ClassicMesh").gameObject.activeSelf);
        Assert.False(model.transform.Find("ArmorMesh").gameObject.activeSelf);
        Assert.Equal("matSniperRevivedClassicRail", Mesh(model, "ClassicRifle").sharedMaterial.name);

        skins.ApplySkin(0);
        Assert.False(model.transform.Find("ClassicMesh").gameObject.activeSelf);
        Assert.True(model.transform.Find("ArmorMesh").gameObject.activeSelf);
        Assert.Equal("matSniperRevivedArmor", Mesh(model, "ArmorMesh").sharedMaterial.name);

        skins.ApplySkin(2);
        Assert.Equal("matSniperRevivedScorchedArmor", Mesh(model, "ArmorMesh").sharedMaterial.name);
        // A tap and one more frame spawn the decoy, which must wear skin 2's scorched materials on
        // both armor and rail.
        Tap(SkillSlot.Special);
        Host.Step(1 / 60f);
        GameObject decoyModel = SniperDecoy.FindDecoy(sniper.master).GetBody().modelLocator.modelTransform.gameObject;
        Assert.Equal("matSniperRevivedScorchedArmor", Mesh(decoyModel, "ArmorMesh").sharedMaterial.name);
        Assert.Equal("matSniperRevivedScorchedRail", Mesh(decoyModel, "RailGun").sharedMaterial.name);
    }

    [Fact]
    public void ItemDisplays_HandPlacedAndConvertedFromCommando()
    {
        ItemDisplayRuleSet rules = SniperItemDisplays.ruleSet;
        // Single() fails unless the IceRing group has exactly one rule.
        ItemDisplayRule iceRing = rules.GetItemDisplayRuleGroup(ItemCatalog.FindItemIndex("IceRing")).rules.Single();
        Assert.Equal("Finger42R", iceRing.childName);
        Assert.Equal(ItemDisplayRuleType.ParentedPrefab, iceRing.ruleType);
        ItemDisplayRuleSet commando = GameAssetsCommandoRules();
        // The follower prefab is Commando's own object, so this rule was converted from Commando's
        // set.
        Assert.Same(commando.GetItemDisplayRuleGroup(ItemCatalog.FindItemIndex("IceRing")).rules[0].followerPrefab, iceRing.followerPrefab);

        ItemDisplayRule syringe = rules.GetItemDisplayRuleGroup(ItemCatalog.FindItemIndex("Syringe")).rules.Single();
        Assert.Equal("HandL", syringe.childName);
        // Hoof's group has null rules, not an empty array.
        Assert.Null(rules.GetItemDisplayRuleGroup(ItemCatalog.FindItemIndex("Hoof")).rules);

        // The conversion logs each equipment it cannot find, plus a count of the placements it
        // made.
        Assert.Contains(BepInEx.Logging.ManualLogSource.Written, l => l.Contains("Item displays: no equipment named Saw"));
        Assert.Contains(BepInEx.Logging.ManualLogSource.Written, l => l.Contains("Item displays: 16 of 17 1.5.2 placements"));
    }

    private static ItemDisplayRuleSet GameAssetsCommandoRules() =>
        CommandoBody.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet;
}
