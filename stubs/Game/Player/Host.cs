// Stand-in of the game launcher and player input: StandIn.Host, the driver of plug-in, content, runs and the world.
using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Drives a scripted session. StartRun creates a Run if none exists, spawns the survivor's body
    /// under a new player master, and gives the first local user that master and body. It then
    /// applies the loadout and builds a HUD chain and a camera rig targeting the body. Press,
    /// Release and Aim write that body's InputBankTest, Step advances the world, and Clear drops
    /// the scene and these references.
    /// </summary>
    public static class Host
    {
        public static string GameDirectory = Directory.GetCurrentDirectory();
        public static HUD hud;
        public static CameraRigController cameraRig;

        public static GameObject LoadPlugin(Type pluginType)
        {
            var go = new GameObject(pluginType.Name);
            Object.DontDestroyOnLoad(go);
            go.AddComponent(pluginType);
            return go;
        }

        // A launch: the profile signs in after the game has loaded.
        public static void LoadGame()
        {
            LocalUserManager.SetSignedIn(false);
            GameContent.LoadGame();
            LocalUserManager.SetSignedIn(true);
        }

        public static CharacterBody StartRun(SurvivorDef survivor, Vector3 position, params SkillDef[] loadout)
        {
            if (!Run.instance) Run.instance = new GameObject("Run").AddComponent<Run>();
            var body = Spawn(survivor.bodyPrefab, position, TeamIndex.Player, out var master);
            var user = LocalUserManager.firstLocalUser;
            user.cachedMaster = master;
            user.cachedBody = body;
            user.cachedBodyObject = body.gameObject;
            user.userProfile = user.userProfile ?? new UserProfile();

            foreach (var def in loadout ?? Array.Empty<SkillDef>())
            {
                // A def that no slot's family offers throws ArgumentException; the first matching
                // slot takes it.
                var slot = body.GetComponents<GenericSkill>().FirstOrDefault(s => s._skillFamily && s._skillFamily.variants != null
                    && s._skillFamily.variants.Any(v => v.skillDef == def));
                if (slot) slot.SetBaseSkill(def);
                else throw new ArgumentException("no skill slot of " + body.name + " holds " + (def ? def.name : "null"));
            }

            var hudObject = new GameObject("HUD");
            hud = hudObject.AddComponent<HUD>();
            var parent = hudObject.transform;
            foreach (var name in new[] { "MainContainer", "MainUIArea", "SpringCanvas", "BottomCenterCluster" })
            {
                var child = new GameObject(name, typeof(RectTransform)).transform;
                child.SetParent(parent, false);
                parent = child;
            }
            hud.targetMaster = master;
            hud.targetBodyObject = body.gameObject;
            if (body._defaultCrosshairPrefab)
            {
                var crosshair = Object.Instantiate(body._defaultCrosshairPrefab, hud.transform);
                var element = crosshair.GetComponent<HudElement>();
                if (element)
                {
                    element.hud = hud;
                    element.targetBodyObject = body.gameObject;
                    element.targetCharacterBody = body;
                }
            }

            var rigObject = new GameObject("CameraRig");
            cameraRig = rigObject.AddComponent<CameraRigController>();
            var camObject = new GameObject("SceneCamera");
            camObject.transform.SetParent(rigObject.transform, false);
            cameraRig.sceneCam = camObject.AddComponent<Camera>();
            cameraRig.target = body.gameObject;
            return body;
        }

        public static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, TeamIndex team) => Spawn(bodyPrefab, position, team, out _);

        static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, TeamIndex team, out CharacterMaster master)
        {
            var masterObject = new GameObject(bodyPrefab.name.Replace("Body", "") + "Master");
            masterObject.AddComponent<Inventory>();
            master = masterObject.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            var body = master.SpawnBody(position, Quaternion.identity);
            return body;
        }

        static InputBankTest Bank()
        {
            var body = LocalUserManager.firstLocalUser.cachedBody;
            return body ? body.GetComponent<InputBankTest>() : null;
        }

        public static void Press(SkillSlot slot) => SetButton(slot, true);
        public static void Release(SkillSlot slot) => SetButton(slot, false);

        static void SetButton(SkillSlot slot, bool down)
        {
            var bank = Bank();
            if (!bank) return;
            switch (slot)
            {
                case SkillSlot.Primary: bank.skill1.down = down; break;
                case SkillSlot.Secondary: bank.skill2.down = down; break;
                case SkillSlot.Utility: bank.skill3.down = down; break;
                case SkillSlot.Special: bank.skill4.down = down; break;
            }
        }

        public static void Aim(Vector3 direction)
        {
            var bank = Bank();
            if (bank) bank.aimDirection = direction.normalized;
        }

        public static void Step(float seconds) => World.Run(seconds);

        public static void EndRun(bool win, DifficultyIndex difficulty)
        {
            var run = Run.instance;
            if (!run) return;
            run.selectedDifficulty = difficulty;
            var ending = ScriptableObject.CreateInstance<GameEndingDef>();
            ending.name = win ? "MainEnding" : "StandardLoss";
            ending.isWin = win;
            run.GameOver(new RunReport { gameEnding = ending });
        }

        public static void Clear()
        {
            World.ClearScene();
            var user = LocalUserManager.firstLocalUser;
            user.cachedBody = null;
            user.cachedBodyObject = null;
            user.cachedMaster = null;
            Run.instance = null;
            hud = null;
            cameraRig = null;
        }
    }
}
