/*
 * Checks the state left by the one plug-in boot that GameTest performs. The load message must be
 * logged, with no error lines and no World errors. The Sniper body, decoy, survivor and decoy
 * master must be in the catalogs. The body's model must carry its renderers, default materials and
 * skill icons.
 */
using System.Linq;
using RoR2;
using SniperRevived.Content;
using StandIn;
using UnityEngine;
using Xunit;

namespace SniperRevived.Tests;

public class BootTests : GameTest
{
    [Fact]
    public void Boot_CreatesContentAndFillsCatalogs()
    {
        Assert.Contains(BepInEx.Logging.ManualLogSource.Written, l => l.Contains("SniperRevived 0.1.4 content created"));
        // Any log line that starts with "[Error" fails the boot, as does any entry in
        // World.Errors.
        Assert.DoesNotContain(BepInEx.Logging.ManualLogSource.Written, l => l.StartsWith("[Error"));
        Assert.Empty(World.Errors);

        Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex(SniperBody.bodyPrefab));
        Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex(SniperDecoy.bodyPrefab));
        Assert.Same(SniperSurvivor.survivorDef, SurvivorCatalog.FindSurvivorDefFromBody(SniperBody.bodyPrefab));
        // The test treats a masterIndex of -1 as a master that never received a catalog index.
        Assert.NotEqual(-1, (int)SniperDecoy.masterPrefab.GetComponent<CharacterMaster>().masterIndex);
        Assert.Equal(5, SniperBody.bodyPrefab.GetComponent<SkillLocator>().skillSlotCount);
        Assert.Contains(BepInEx.Logging.ManualLogSource.Written, l => l.Contains("Catalogs ready") && l.Contains("skill slots 5"));

        // An editor shader that the game lacks must be left out of the shader name map, and a log
        // line must report the skip.
        Assert.False(LegacyShaderAPI.nameToGuid.ContainsKey("Hidden/ProBuilder/EdgePicker"));
        Assert.Contains(BepInEx.Logging.ManualLogSource.Written, l => l.Contains("Skipped missing editor shader"));
    }

    [Fact]
    public void BodyPrefab_CarriesTheSniperModelWithItsMaterials()
    {
        Transform model = SniperBody.bodyPrefab.GetComponent<ModelLocator>().modelTransform;
        Assert.Equal("mdlSniper", model.name);
        Assert.NotNull(model.GetComponent<ChildLocator>().FindChild("MuzzleRailgun"));

        CharacterModel characterModel = model.GetComponent<CharacterModel>();
        Assert.Equal(10, characterModel.baseRendererInfos.Length);
        foreach (CharacterModel.RendererInfo info in characterModel.baseRendererInfos)
        {
            // Each renderer starts with its default material as its shared material.
            Assert.Same(info.defaultMaterial, info.renderer.sharedMaterial);
            // Renderer names map to the expected materials. Any name not listed, the Classic
            // meshes included, expects the body material.
            string expected = info.renderer.name switch
            {
                "ArmorMesh" => "matSniperRevivedArmor",
                "CloakMesh" => "matSniperRevivedCloak",
                "AmmoMesh" => "matSniperRevivedAmmo",
                "EmissionMesh" => "matSniperRevivedEmissive",
                "RailGun" => "matSniperRevivedRailgun",
                "ThrowKnife" or "Knife" => "matSniperRevivedKnife",
                _ => "matSniperRevivedBody",
            };
            Assert.Equal(expected, info.defaultMaterial.name);
            // Renderers whose names start with "Classic" start inactive and all others active, so
            // the default look hides the classic meshes.
            bool classic = info.renderer.name.StartsWith("Classic");
            Assert.Equal(!classic, info.renderer.gameObject.activeSelf);
        }

        // All eight listed skill defs and the body's passive must have icons.
        Assert.All(new[] { SniperSkills.snipe, SniperSkills.magSnipe, SniperSkills.steadyAim, SniperSkills.quickscope,
            SniperSkills.backflip, SniperSkills.decoy, SniperSkills.knife, SniperSkills.standardAmmo }, s => Assert.NotNull(s.icon));
        Assert.NotNull(SniperBody.bodyPrefab.GetComponent<SkillLocator>().passiveSkill.icon);
    }
}
