// Stand-in of the game's own content: Commando, its master and item displays, items, equipment, effects, buffs, shaders and textures by addressable key, and the content load.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Builds the content that catalog code reads, creating each asset lazily from its key. Load
    /// caches by key and hands off to Build, which makes the Commando body, its monster master and
    /// a healing ward for fixed keys, makes shaders, textures, buffs and effect prefabs from the
    /// Named table, and makes an empty object of the requested type for any other key. LoadGame
    /// builds the catalogs once, with built-in entries ahead of those from ContentAddition, then
    /// preloads shaders and marks the application loaded on every call.
    /// </summary>
    public static class GameContent
    {
        internal const string CommandoBody = "64ee0a4463fdfdc41ac7a06c8f5f2f0f", CommandoMaster = "f146e1c7699e35b43b70e119b46875e8",
            HealingWard = "56427f82dbb83bc4d9a5e7954537cfea", StandardShader = "4c1b9e07d2a35f8e6b90c3d1a7e25f48", CloudShader = "bbffe49749c91724d819563daf91445d";

        static readonly Dictionary<string, string> Named = new Dictionary<string, string>
        {
            ["254de120d1a10e5499c6817e988b5cf8"] = "TracerHuntressSnipe", ["4836b67226c3a234a8f96903c75c7918"] = "HitsparkCommando",
            ["54876d97bd8f1c746876857be428158c"] = "GenericFootstepDust", ["fd7357124a27a1e43ba8841748ae380b"] = "OmniExplosionVFX",
            ["563b2c87385ef6549b44d727cebd7aa3"] = "OmniExplosionVFXCommandoGrenade", ["32d422991ab4bd1479b80aed53b2bfdb"] = "LightningOrbEffect",
            ["8afce31ca3044da4fbfd73e3eb1f7996"] = "HuntressBlinkEffect", ["466472f41b222f0449819418a23e7d78"] = "MercSwordSlashWhirlwind",
            ["f690b264f0a47f640b26f0b8ce3788d9"] = "ImpactLightning",
            ["8f5d12967029d144886233580cedf9a2"] = "texDustMask", ["42ea5cbbc759c92429feccc696a02545"] = "texAlphaGradient",
            ["b339c67df7afbf243ba7b1b4f607f37b"] = "texCloudDifference", ["0ef8ea51633caa44ebe030e5c8dd689d"] = "texCloudIce",
            ["78f4faa12b9d1cf458632248002f492b"] = "texMatrixMask", ["b5d21f410fb4d5e4ea8b97cb85dd9ff5"] = "texWaterRipples",
            ["f8ae3093de860bd4a84d1987b1a41b3d"] = "bdCloak", ["241e8b3bc7780a84c80f09f9e4e057e0"] = "bdCloakSpeed",
            [StandardShader] = "Hopoo Games/Deferred/Standard", [CloudShader] = "Hopoo Games/FX/Cloud Remap",
        };

        static readonly string[] Equipment = { "AffixRed", "AffixBlue", "AffixWhite", "AffixPoison", "AffixHaunted", "Meteor", "Blackhole", "BFG", "GoldGat", "Jetpack", "TeamWarCry" };
        static readonly string[] EquipmentChild = { "Head", "Head", "Head", "Head", "Head", "Base", "Base", "GunR", "Base", "Chest", "Chest" };

        static readonly (string name, string child, bool hidden, ItemTag[] tags)[] Items =
        {
            ("Icicle", "Base", false, new[] { ItemTag.Damage }), ("Talisman", "Base", false, new[] { ItemTag.Utility }),
            ("FocusConvergence", "Base", false, new[] { ItemTag.Utility, ItemTag.WorldUnique }), ("IceRing", "HandR", false, new[] { ItemTag.Damage }),
            ("FireRing", "HandR", false, new[] { ItemTag.Damage }), ("Syringe", "GunL", false, new[] { ItemTag.Damage }),
            ("Hoof", "CalfL", false, new[] { ItemTag.Utility, ItemTag.SprintRelated }), ("Medkit", "Pelvis", false, new[] { ItemTag.Healing }),
            ("Bear", "Chest", false, new[] { ItemTag.Utility }), ("ArmorPlate", "Chest", false, new[] { ItemTag.Utility }),
            ("Crowbar", "MuzzleRight", false, new[] { ItemTag.Damage }), ("BoostHp", null, true, new ItemTag[0]),
        };

        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly List<SkillDef> skills = new List<SkillDef>();
        static readonly List<SkillFamily> families = new List<SkillFamily>();
        static ItemDef[] items;
        static EquipmentDef[] equipment;
        static ItemDisplayRuleSet commandoRules;
        static bool loaded;

        public static void LoadGame()
        {
            if (!loaded) BuildCatalogs();
            LegacyShaderAPI.Preload();
            RoR2Application.Loaded();
        }

        static void BuildCatalogs()
        {
            loaded = true;
            // Loading the body first matters: Commando() calls Rules(), which fills items,
            // equipment and commandoRules, and it calls Skill(), which fills the skills and
            // families that SkillCatalog reads below.
            var body = (GameObject)Load(CommandoBody, typeof(GameObject));
            var master = (GameObject)Load(CommandoMaster, typeof(GameObject));
            // This query is lazy, so effects are only built when EffectCatalog is filled below; it
            // keeps the Named entries that are neither textures, buffs nor shaders.
            var effects = Named.Where(n => !n.Value.StartsWith("tex") && !n.Value.StartsWith("bd") && !n.Value.Contains('/')).Select(n => (GameObject)Load(n.Key, typeof(GameObject)));
            var commando = ScriptableObject.CreateInstance<SurvivorDef>();
            commando.name = commando.cachedName = "Commando";
            commando.bodyPrefab = commando.displayPrefab = body;
            commando.displayNameToken = "COMMANDO_BODY_NAME";
            commando.descriptionToken = "COMMANDO_DESCRIPTION";
            commando.primaryColor = new Color(0.93f, 0.78f, 0.35f);
            commando.desiredSortPosition = 1f;

            // Built-in entries come first, so Commando's body, master and survivor get index 0 and
            // added content follows in its ContentAddition order.
            var bodies = BodyCatalog.bodyPrefabs = new[] { body }.Concat(ContentAddition.bodies).ToArray();
            for (int i = 0; i < bodies.Length; i++) bodies[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            var masters = MasterCatalog.masterPrefabs = new[] { master }.Concat(ContentAddition.masters).ToArray();
            for (int i = 0; i < masters.Length; i++) masters[i].GetComponent<CharacterMaster>().masterIndex = (MasterCatalog.MasterIndex)i;
            var survivors = SurvivorCatalog.survivorDefs = new[] { commando }.Concat(ContentAddition.survivors).ToArray();
            for (int i = 0; i < survivors.Length; i++) survivors[i].survivorIndex = (SurvivorIndex)i;
            var skillDefs = SkillCatalog.skillDefs = skills.Concat(ContentAddition.skillDefs).ToArray();
            for (int i = 0; i < skillDefs.Length; i++) skillDefs[i].skillIndex = (SkillIndex)i;
            SkillCatalog.skillFamilies = families.Concat(ContentAddition.skillFamilies).ToArray();
            var buffs = BuffCatalog.buffDefs = Named.Where(n => n.Value.StartsWith("bd")).Select(n => (BuffDef)Load(n.Key, typeof(BuffDef))).Concat(ContentAddition.buffDefs).ToArray();
            for (int i = 0; i < buffs.Length; i++) buffs[i].buffIndex = (BuffIndex)i;
            EntityStateCatalog.stateIndexToType = new[] { typeof(Idle), typeof(GenericCharacterMain), typeof(GenericCharacterDeath), typeof(StunState) }.Concat(ContentAddition.entityStates).ToArray();
            EffectCatalog.effectPrefabs = effects.Concat(ContentAddition.effects).ToArray();
            ProjectileCatalog.projectilePrefabs = ContentAddition.projectiles.ToArray();
            ItemCatalog.allItemDefs = items;
            for (int i = 0; i < items.Length; i++) items[i].itemIndex = (ItemIndex)i;
            EquipmentCatalog.equipmentDefs = equipment;
            for (int i = 0; i < equipment.Length; i++)
            {
                equipment[i].equipmentIndex = (EquipmentIndex)i;
                // Fills the RoR2Content.Equipment static field that shares the def's name; a name
                // with no such field is skipped.
                typeof(RoR2Content.Equipment).GetField(equipment[i].name)?.SetValue(null, equipment[i]);
            }
            commandoRules.GenerateRuntimeValues();
        }

        internal static Object Load(string key, Type type)
        {
            // A null key is treated as the empty key. Assets are cached by key alone, so a later
            // request for the same key with an incompatible type returns null rather than a new
            // asset.
            key = key ?? "";
            if (!cache.TryGetValue(key, out var asset)) cache[key] = asset = Build(key, type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object Build(string key, Type type)
        {
            if (key == CommandoBody) return Commando();
            if (key == CommandoMaster) return Master();
            if (key == HealingWard) return Ward();
            if (!Named.TryGetValue(key, out var name))
            {
                // Keys outside the tables yield a fresh empty asset of the requested type, built
                // once and then served from the cache.
                if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
                if (type == typeof(GameObject) || type == typeof(Object)) return Prefab(new GameObject(key));
                return (Object)Activator.CreateInstance(type, true);
            }
            if (name.Contains('/')) return new Shader { name = name };
            if (name.StartsWith("tex")) return new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name };
            if (name.StartsWith("bd"))
            {
                var buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = name;
                buff.buffColor = new Color(0.35f, 0.6f, 1f);
                return buff;
            }
            var effect = Prefab(new GameObject(name));
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<VFXAttributes>();
            if (name.StartsWith("Tracer"))
            {
                var tracer = effect.AddComponent<Tracer>();
                tracer.headTransform = Child(effect.transform, "TracerHead", 0, 0, 0);
                tracer.tailTransform = Child(effect.transform, "TracerTail", 0, 0, 0);
            }
            else effect.AddComponent<DestroyOnTimer>().duration = 2f;
            Child(effect.transform, "Particles", 0, 0, 0).gameObject.AddComponent<ParticleSystem>();
            return effect;
        }

        static GameObject Prefab(GameObject go)
        {
            go.MarkAsPrefab();
            return go;
        }

        static Transform Child(Transform parent, string name, float x, float y, float z)
        {
            var t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = new Vector3(x, y, z);
            return t;
        }

        static GameObject Commando()
        {
            var go = new GameObject("CommandoBody");
            var prefab = Prefab(go);
            var body = go.AddComponent<CharacterBody>();
            var health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<InputBankTest>();
            var direction = go.AddComponent<CharacterDirection>();
            var camera = go.AddComponent<CameraTargetParams>();
            camera.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            camera.cameraParams.name = "ccpStandard";
            body.baseNameToken = "COMMANDO_BODY_NAME";
            body.subtitleNameToken = "COMMANDO_BODY_SUBTITLE";
            body.bodyColor = new Color(0.93f, 0.78f, 0.35f);
            body.baseMaxHealth = 110f; body.levelMaxHealth = 33f;
            body.baseRegen = 1f; body.levelRegen = 0.2f;
            body.baseMoveSpeed = 7f; body.baseAcceleration = 80f;
            body.baseJumpPower = 15f; body.baseJumpCount = 1;
            body.baseDamage = 12f; body.levelDamage = 2.4f;
            body.baseAttackSpeed = 1f; body.baseCrit = 1f; body.baseArmor = 0f;
            body.sprintingSpeedMultiplier = 1.45f;
            body.hullClassification = HullClassification.Human;
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));

            var bodyMachine = Machine(go, "Body", typeof(GenericCharacterMain));
            var weapon = Machine(go, "Weapon", typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };
            var locator = go.AddComponent<SkillLocator>();
            // Each entry is slot:name:recharge seconds. For example, "Secondary:FireFMJ:3" yields
            // skill CommandoFireFMJ, token COMMANDO_SECONDARY_NAME, a 3 second recharge and a
            // one-variant family named CommandoSecondaryFamily.
            locator.allSkills = new[] { "Primary:FirePistol:0", "Secondary:FireFMJ:3", "Utility:Roll:4", "Special:Barrage:9" }.Select(s => Skill(go, s.Split(':'))).ToArray();
            locator.primary = locator.allSkills[0]; locator.secondary = locator.allSkills[1];
            locator.utility = locator.allSkills[2]; locator.special = locator.allSkills[3];
            var hurt = go.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weapon };
            hurt.canBeStunned = true;
            var death = go.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            death.idleStateMachine = new[] { weapon };

            Child(go.transform, "CameraPivot", 0, 1.6f, 0);
            body.aimOriginTransform = Child(go.transform, "AimOrigin", 0, 1.4f, 0);
            var modelBase = Child(go.transform, "ModelBase", 0, -0.9f, 0);
            var model = Child(modelBase, "mdlCommandoDualies", 0, 0, 0);
            direction.targetTransform = modelBase;
            var modelLocator = go.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelBase;
            modelLocator.modelTransform = model;

            var pairs = new List<ChildLocator.NameTransformPair>();
            Transform Bone(Transform parent, string name, float x, float y, float z, float yaw = 0)
            {
                var t = Child(parent, name, x, y, z);
                t.localRotation = Quaternion.Euler(0, yaw, 0);
                pairs.Add(new ChildLocator.NameTransformPair { name = name, transform = t });
                return t;
            }
            var root = Bone(model, "Base", 0, 0, 0);
            var pelvis = Bone(root, "Pelvis", 0, 0.85f, 0);
            var chest = Bone(Bone(pelvis, "Stomach", 0, 0.15f, 0), "Chest", 0, 0.2f, 0);
            Bone(chest, "Head", 0, 0.3f, 0);
            foreach (var (side, x) in new[] { ("L", -1f), ("R", 1f) })
            {
                var hand = Bone(Bone(chest, "UpperArm" + side, 0.2f * x, 0.05f, 0), "Hand" + side, 0.1f * x, -0.45f, 0.15f, 10 * x);
                Bone(Bone(hand, "Gun" + side, 0, -0.05f, 0.1f), x < 0 ? "MuzzleLeft" : "MuzzleRight", 0, 0, 0.3f);
                Bone(Bone(pelvis, "Thigh" + side, 0.12f * x, -0.05f, 0), "Calf" + side, 0, -0.4f, 0);
            }
            model.gameObject.AddComponent<ChildLocator>().transformPairs = pairs.ToArray();

            var mesh = Child(model, "CommandoMesh", 0, 0, 0).gameObject.AddComponent<SkinnedMeshRenderer>();
            mesh.sharedMaterial = new Material((Shader)Load(StandardShader, typeof(Shader))) { name = "matCommandoDualies" };
            var characterModel = model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = body;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = mesh, defaultMaterial = mesh.sharedMaterial } };
            characterModel.itemDisplayRuleSet = commandoRules = Rules();

            var group = model.gameObject.AddComponent<HurtBoxGroup>();
            var box = Child(pelvis, "HurtBox", 0, 0.2f, 0).gameObject;
            box.layer = LayerIndex.entityPrecise.intVal;
            box.AddComponent<SphereCollider>().radius = 0.8f;
            var hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            return prefab;
        }

        static EntityStateMachine Machine(GameObject go, string name, Type main)
        {
            var m = go.AddComponent<EntityStateMachine>();
            m.customName = name;
            m.initialStateType = m.mainStateType = new SerializableEntityStateType(main);
            return m;
        }

        static GenericSkill Skill(GameObject go, string[] s)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = "Commando" + s[1];
            def.skillNameToken = "COMMANDO_" + s[0].ToUpperInvariant() + "_NAME";
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.activationStateMachineName = "Weapon";
            def.baseRechargeInterval = float.Parse(s[2]);
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = "Commando" + s[0] + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = def, viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false) } };
            skills.Add(def);
            families.Add(family);
            var skill = go.AddComponent<GenericSkill>();
            skill.skillName = s[0];
            skill._skillFamily = family;
            return skill;
        }

        static ItemDisplayRuleSet Rules()
        {
            var rules = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            rules.name = "idrsCommando";
            var groups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            void Add(Object key, params string[] children)
            {
                // With two children the x offsets are -0.05 and +0.05; with one child the x offset
                // is 0. The group index n varies height, tilt and scale, so n = 7 gives y 0.04,
                // tilt 30 degrees and scale 0.25.
                int n = groups.Count;
                var follower = Prefab(new GameObject("Display" + key.name));
                follower.AddComponent<MeshRenderer>();
                groups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = key,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = children.Select((c, i) => new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = follower, childName = c,
                            localPos = new Vector3(0.05f * (i * 2 - 1) * (children.Length - 1), 0.02f * (n % 5), -0.1f),
                            localAngles = new Vector3(n % 3 * 30f, i * 180f, 0), localScale = Vector3.one * (0.1f + 0.05f * (n % 4)),
                        }).ToArray()
                    }
                });
            }
            equipment = Equipment.Select((name, i) =>
            {
                var def = ScriptableObject.CreateInstance<EquipmentDef>();
                def.name = name;
                // AffixRed and AffixBlue, the first two, get two Head rules each; the rest get
                // one.
                Add(def, i < 2 ? new[] { EquipmentChild[i], EquipmentChild[i] } : new[] { EquipmentChild[i] });
                return def;
            }).ToArray();
            items = Items.Select(d =>
            {
                var def = ScriptableObject.CreateInstance<ItemDef>();
                def.name = d.name;
                def.hidden = d.hidden;
                def.tags = d.tags;
                if (d.child != null) Add(def, d.child);
                return def;
            }).ToArray();
            rules.keyAssetRuleGroups = groups.ToArray();
            return rules;
        }

        static GameObject Master()
        {
            var go = Prefab(new GameObject("CommandoMonsterMaster"));
            var master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = (GameObject)Load(CommandoBody, typeof(GameObject));
            master.teamIndex = TeamIndex.Monster;
            go.AddComponent<Inventory>();
            var shoot = go.AddComponent<AISkillDriver>();
            shoot.customName = "StrafeAndShoot";
            shoot.skillSlot = SkillSlot.Primary;
            shoot.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            shoot.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            shoot.aimType = AISkillDriver.AimType.AtCurrentEnemy;
            shoot.maxDistance = 40f;
            var chase = go.AddComponent<AISkillDriver>();
            chase.customName = "Chase";
            chase.skillSlot = SkillSlot.None;
            chase.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chase.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chase.aimType = AISkillDriver.AimType.AtMoveTarget;
            chase.maxDistance = float.PositiveInfinity;
            return go;
        }

        static GameObject Ward()
        {
            var go = Prefab(new GameObject("CaptainHealingWard"));
            go.AddComponent<TeamFilter>();
            go.AddComponent<SphereCollider>().radius = 1f;
            var indicator = Child(go.transform, "Indicator", 0, 0, 0);
            var sphere = Child(indicator, "IndicatorSphere", 0, 0, 0).gameObject;
            sphere.AddComponent<MeshFilter>();
            sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)Load(CloudShader, typeof(Shader))) { name = "matCaptainHealingWardSphere" };
            sphere.AddComponent<SphereCollider>().radius = 0.5f;
            sphere.SetActive(false);
            Child(indicator, "IndicatorRing", 0, 0, 0).gameObject.AddComponent<ParticleSystem>();
            return go;
        }
    }
}
