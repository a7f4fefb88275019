/*
 * BepInEx entry point that builds all of the mod's content once in Awake, in a fixed sequence, and
 * then hooks game-load and HUD events. Shader guarding, sounds and the asset bundle come first
 * because later steps such as ScopeOverlay.Init read SniperAssets.bundle. A single try block wraps
 * the sequence, so any exception stops every later step and hook registration, and logs the error.
 * After setup, Update forwards each frame to SniperSounds.Tick, and once catalogs load the plugin
 * logs their indices.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using R2API;
using R2API.Utils;
using RoR2;
using SniperRevived.Assets;
using SniperRevived.Audio;
using SniperRevived.Compat;
using SniperRevived.Components;
using SniperRevived.Content;
using SniperRevived.Orbs;
using SniperRevived.States;
using SniperRevived.UI;
using UnityEngine;

namespace SniperRevived
{
    /// <summary>
    /// BepInEx loads this plugin only after the plugins listed here are loaded.
    /// </summary>
    [BepInDependency(PrefabAPI.PluginGUID)]
    [BepInDependency(LanguageAPI.PluginGUID)]
    [BepInDependency(SoundAPI.PluginGUID)]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInPlugin(Guid, Name, Version)]
    public class SniperRevivedPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.WelnoLia.SniperRevived";
        public const string Name = "SniperRevived";
        public const string Version = "0.1.4";

        /// <summary>
        /// Static handles are set at the start of Awake; other classes, for example ReloadBar and
        /// ScopeOverlay, log through Log.
        /// </summary>
        internal static SniperRevivedPlugin Instance { get; private set; }
        internal static ManualLogSource Log;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            try
            {
                // The bundle is loaded from the folder that holds this plugin's DLL.
                MissingShaderGuard.Apply();
                SniperSounds.Init(Config);
                SniperAssets.Load(System.IO.Path.GetDirectoryName(Info.Location));

                Tokens.Register();
                SniperMaterials.Build();
                FireSnipe.LoadEffects();
                DecoyDeath.LoadEffects();
                ShockOrb.LoadEffects();
                SporeCloud.LoadVisual();
                SniperSkills.Create();
                SniperCrosshair.Create(Config);
                ScopeOverlay.Init();
                SniperItemDisplays.Create();
                SniperBody.Create();
                SniperSurvivor.Create();
                SniperDecoy.Create();
                SniperEclipse.Create(Config);

                Log.LogInfo($"{Name} {Version} content created");

                // onLoad fires after the game's catalogs are built, so catalog lookups belong here
                // rather than in Awake.
                RoR2Application.onLoad += SniperItemDisplays.Populate;
                RoR2Application.onLoad += ReportCatalogState;
                RoR2.UI.HUD.onHudTargetChangedGlobal += ReloadBar.OnHudTargetChanged;
            }
            catch (Exception ex)
            {
                Log.LogError($"{Name} failed to initialize: {ex}");
            }
        }

        private void Update()
        {
            SniperSounds.Tick();
        }

        /// <summary>
        /// Lookups run against the populated catalogs; a prefab that was not registered shows up as
        /// an odd index here.
        /// </summary>
        private static void ReportCatalogState()
        {
            BodyIndex body = BodyCatalog.FindBodyIndex(SniperBody.bodyPrefab);
            BodyIndex decoyBody = BodyCatalog.FindBodyIndex(SniperDecoy.bodyPrefab);
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(SniperBody.bodyPrefab);
            SkillLocator skills = SniperBody.bodyPrefab.GetComponent<SkillLocator>();
            // A null survivor def prints "MISSING" with index -1 instead of throwing.
            Log.LogInfo($"Catalogs ready: body index {(int)body}, decoy body index {(int)decoyBody}, "
                + $"survivor {(survivor ? survivor.cachedName : "MISSING")} (index {(survivor ? (int)survivor.survivorIndex : -1)}), "
                + $"decoy master index {(int)SniperDecoy.masterPrefab.GetComponent<CharacterMaster>().masterIndex}, "
                + $"skill slots {skills.skillSlotCount}");
        }
    }
}
