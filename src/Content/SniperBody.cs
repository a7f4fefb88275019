/*
 * Builds the playable survivor prefab and holds the setup helpers that other content setup reuses.
 * Create gets a cloned prefab from CloneWithSniperModel, which swaps in the rigged model and
 * rewires direction, aiming, hurtbox, rendering and footsteps to it. Create then sets stats, turns
 * off stunning, adds a networked Scope state machine that is idled on hurt and on death, and
 * attaches the controller, skills and skins before registering the body. AddStateMachine,
 * RemoveSkills and AddSkill are the building blocks for extra state machines and rebuilt skill
 * slots; the decoy setup calls RemoveSkills on its own clone.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using SniperRevived.Assets;
using SniperRevived.Components;
using SniperRevived.States;
using SniperRevived.UI;
using System.Linq;
using UnityEngine;

namespace SniperRevived.Content {
    internal static class SniperBody {
        internal const string BodyName = "SniperRevivedBody";
        internal static readonly Color BodyColor = new Color(0f, 0.30f, 0.10f);

        internal static GameObject bodyPrefab;

        /// <summary>
        /// Reads SniperCrosshair.prefab, SniperItemDisplays.ruleSet and the bundle assets as they
        /// stand at call time, so those must already be set up for the body to pick them up.
        /// </summary>
        internal static void Create() {
            // The animated, fully rigged Sniper model (shipped in our bundle). It carries its own
            // Animator, HurtBoxGroup and renderers, so the prefab gets a complete model pipeline.
            bodyPrefab = CloneWithSniperModel(BodyName);
            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "SNIPERREVIVED_NAME";
            body.subtitleNameToken = "SNIPERREVIVED_SUBTITLE";
            body.bodyColor = BodyColor;
            body.portraitIcon = SniperAssets.Texture("portraitIcon");
            body.bodyFlags |= CharacterBody.BodyFlags.ImmuneToExecutes;

            // Health grows linearly with level: at level 5 the body has 130 + 4 × 39 = 286 max
            // health.
            body.baseMaxHealth = 130f;
            body.levelMaxHealth = 39f;
            body.baseRegen = 2f;
            body.levelRegen = 0.4f;
            body.baseMaxShield = 0f;
            body.levelMaxShield = 0f;

            body.baseMoveSpeed = 7f;
            // Move speed, jump power and attack speed have zero level growth, so they stay flat
            // for the whole run unless items change them.
            body.levelMoveSpeed = 0f;
            body.baseAcceleration = 60f;

            body.baseJumpPower = 15f;
            body.levelJumpPower = 0f;

            body.baseDamage = 12f;
            body.levelDamage = 3.6f;
            body.baseAttackSpeed = 1f;
            body.levelAttackSpeed = 0f;
            body.baseCrit = 1f;
            // Crit starts at 1% and gains 1% per level, so level 10 gives 10%.
            body.levelCrit = 1f;

            body.baseArmor = 0f;
            body.levelArmor = 0f;
            body.baseJumpCount = 1;

            body.sprintingSpeedMultiplier = 1.45f;
            body.spreadBloomDecayTime = 1f;
            // EaseInOut from (0,0) to (1,1) maps spread bloom onto an S-shaped curve; together
            // with a decay time of 1, bloom returns to zero one second after it stops growing.
            body.spreadBloomCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            body._defaultCrosshairPrefab = SniperCrosshair.prefab;

            // No stun and no hit-stun.
            SetStateOnHurt setState = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setState) {
                setState.canBeStunned = false;
                setState.canBeHitStunned = false;
            }

            // Scope is the precision stance; it is returned to idle together with the other
            // machines on hurt and on death.
            EntityStateMachine scope = AddStateMachine(bodyPrefab, "Scope");
            // Append returns a new sequence, so the array is rebuilt with scope at the end;
            // without this a hurt reaction would leave Scope in whatever state it was in.
            if (setState) setState.idleStateMachine = setState.idleStateMachine.Append(scope).ToArray();
            CharacterDeathBehavior deathBehaviour = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Same treatment on death, so the scope stance is dropped when the body dies.
            if (deathBehaviour) deathBehaviour.idleStateMachine = deathBehaviour.idleStateMachine.Append(scope).ToArray();

            bodyPrefab.AddComponent<SniperController>();
            SniperSkills.Assign(bodyPrefab);
            // The skins get the model object that CloneWithSniperModel put on the locator, plus an
            // empty array of extra objects.
            SniperSkins.Create(bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject, System.Array.Empty<GameObject>());

            ContentAddition.AddBody(bodyPrefab);
        }

        // Rebuild a survivor prefab around the Sniper model: destroy the donor model, parent the new
        // model onto the modelBaseTransform, and wire the rig the model carries (Animator, hurtboxes,
        // renderers) back up to the prefab.
        internal static GameObject CloneWithSniperModel(string name) {
            // Works on a clone, so changes here never touch the loaded prefab itself.
            GameObject prefab = PrefabAPI.InstantiateClone(GameAssets.Load<GameObject>(GameAssets.CommandoBody), name);

            ModelLocator locator = prefab.GetComponent<ModelLocator>();
            // The base transform must be found before the old model is destroyed on the next line,
            // because the fallback reads the old model's parent.
            Transform baseTransform = locator.modelBaseTransform ? locator.modelBaseTransform : locator.modelTransform.parent;
            Object.DestroyImmediate(locator.modelTransform.gameObject);
            // The base is reset before the new model is parented to it, so the model inherits this
            // offset, rotation and scale.
            baseTransform.localPosition = new Vector3(0f, -0.81f, 0f);
            baseTransform.localRotation = Quaternion.identity;
            baseTransform.localScale = Vector3.one;
            GameObject model = Object.Instantiate(SniperAssets.modelPrefab, baseTransform);
            model.name = "mdlSniper";
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one;
            // From here on the locator points at the new model; all later lookups on model use
            // this instance.
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = baseTransform;
            locator.autoUpdateModelTransform = true;
            locator.dontDetatchFromParent = false;
            locator.normalizeToFloor = false;
            locator.preserveModel = false;
            locator.noCorpse = false;
            locator.dontReleaseModelOnDeath = false;
            // The pivot is searched under the model base first and, if absent there, anywhere
            // under the prefab root; if neither has it, nothing is moved.
            if (!SetChildPosition(baseTransform, "CameraPivot", new Vector3(0f, 1.6f, 0f))) SetChildPosition(prefab.transform, "CameraPivot", new Vector3(0f, 1.6f, 0f));
            if (!SetChildPosition(baseTransform, "AimOrigin", new Vector3(0f, 1.4f, 0f))) SetChildPosition(prefab.transform, "AimOrigin", new Vector3(0f, 1.4f, 0f));

            CharacterBody body = prefab.GetComponent<CharacterBody>();
            body.rootMotionInMainState = false;
            body.hullClassification = HullClassification.Human;
            // Same two-step search as above, so the aim origin set on the body is the transform
            // that was just positioned.
            Transform aimOrigin = FindDescendant(baseTransform, "AimOrigin") ?? FindDescendant(prefab.transform, "AimOrigin");
            if (aimOrigin) body.aimOriginTransform = aimOrigin;

            Animator animator = model.GetComponent<Animator>();
            CharacterDirection characterDirection = prefab.GetComponent<CharacterDirection>();
            if (characterDirection) {
                characterDirection.modelAnimator = animator;
                // Turning rotates the model base, not the prefab root, and driveFromRootRotation
                // off means the turn speed of 720 degrees per second drives it instead of
                // animation.
                characterDirection.targetTransform = baseTransform;
                characterDirection.turnSpeed = 720f;
                characterDirection.driveFromRootRotation = false;
            }

            AimAnimator aimAnimator = model.GetComponent<AimAnimator>();
            if (aimAnimator) {
                aimAnimator.inputBank = prefab.GetComponent<InputBankTest>();
                aimAnimator.directionComponent = characterDirection;
                aimAnimator.pitchRangeMin = -50f;
                aimAnimator.pitchRangeMax = 55f;
                aimAnimator.yawRangeMin = -40f;
                aimAnimator.yawRangeMax = 45f;
                aimAnimator.pitchGiveupRange = 30f;
                aimAnimator.yawGiveupRange = 10f;
                // Aim stays within -50..55 pitch and -40..45 yaw; beyond the give-up ranges the
                // aim pose is dropped after 8 seconds.
                aimAnimator.giveupDuration = 8f;
            }

            HealthComponent healthComponent = prefab.GetComponent<HealthComponent>();
            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            // The search includes inactive children and takes the first HurtBox found; any further
            // hurtboxes on the model are left out of the group below.
            HurtBox mainHurtBox = model.GetComponentInChildren<HurtBox>(true);
            if (mainHurtBox) {
                mainHurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
                mainHurtBox.healthComponent = healthComponent;
                mainHurtBox.isBullseye = true;
                mainHurtBox.damageModifier = HurtBox.DamageModifier.Normal;
                mainHurtBox.hurtBoxGroup = hurtBoxGroup;
                mainHurtBox.indexInGroup = 0;
            }
            if (hurtBoxGroup) {
                // The group holds exactly the one hurtbox: with one found it gets a one-element
                // array and a bullseye count of 1, with none an empty array and 0.
                hurtBoxGroup.hurtBoxes = mainHurtBox ? new[] { mainHurtBox } : new HurtBox[0];
                hurtBoxGroup.mainHurtBox = mainHurtBox;
                hurtBoxGroup.bullseyeCount = mainHurtBox ? 1 : 0;
            }

            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            characterModel.body = body;
            // Item displays on this body follow SniperItemDisplays.ruleSet, read at clone time.
            characterModel.itemDisplayRuleSet = SniperItemDisplays.ruleSet;
            SniperMaterials.Apply(characterModel);

            FootstepHandler footsteps = model.GetComponent<FootstepHandler>();
            // A handler is added only when the model lacks one, so an existing handler keeps its
            // other settings and only these fields are overwritten.
            if (!footsteps) footsteps = model.AddComponent<FootstepHandler>();
            footsteps.baseFootstepString = "Play_player_footstep";
            footsteps.sprintFootstepOverrideString = "";
            footsteps.enableFootstepDust = true;
            footsteps.footstepDustPrefab = GameAssets.Load<GameObject>(GameAssets.FootstepDust);

            return prefab;
        }

        /// <summary>
        /// Both the initial and main state are Idle, so the machine starts idle and falls back to
        /// idle whenever a state ends.
        /// </summary>
        internal static EntityStateMachine AddStateMachine(GameObject prefab, string name) {
            EntityStateMachine machine = prefab.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            machine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            NetworkStateMachine networking = prefab.GetComponent<NetworkStateMachine>();
            // Registering with NetworkStateMachine makes the new machine take part in network
            // sync; a prefab without that component gets a local-only machine.
            if (networking) networking.stateMachines = networking.stateMachines.Append(machine).ToArray();
            return machine;
        }

        private static bool SetChildPosition(Transform root, string childName, Vector3 localPosition) {
            Transform child = FindDescendant(root, childName);
            if (!child) return false;
            child.localPosition = localPosition;
            return true;
        }

        /// <summary>
        /// Checks direct children first at each level, then recurses depth-first, so a shallow
        /// match wins over a deeper one in an earlier branch.
        /// </summary>
        private static Transform FindDescendant(Transform root, string childName) {
            if (!root) return null;
            Transform child = root.Find(childName);
            if (child) return child;
            for (int index = 0; index < root.childCount; index++) {
                Transform found = FindDescendant(root.GetChild(index), childName);
                if (found) return found;
            }
            return null;
        }

        // Removes the donor's skill slots and clears the skill locator.
        internal static void RemoveSkills(GameObject prefab) {
            // DestroyImmediate removes the components at once, so slots added later in the same
            // setup do not coexist with the old ones.
            foreach (GenericSkill existing in prefab.GetComponents<GenericSkill>()) Object.DestroyImmediate(existing);
            SkillLocator locator = prefab.GetComponent<SkillLocator>();
            if (locator) {
                locator.primary = null;
                locator.secondary = null;
                locator.utility = null;
                locator.special = null;
                // The passive slot is reset to its default value, dropping the inherited passive.
                locator.passiveSkill = default;
            }
        }

        // Builds a skill family from the given variants and attaches it as a new skill slot.
        internal static GenericSkill AddSkill(GameObject prefab, string slotName, params SkillDef[] variants) {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // For a prefab named "SniperRevivedBody" and slot "Primary" the family is named
            // "SniperRevivedBodyPrimaryFamily".
            family.name = prefab.name + slotName + "Family";
            // Variants keep the order they were passed in, each with a loadout node built from its
            // skill's name token.
            family.variants = variants.Select(def => new SkillFamily.Variant {
                skillDef = def,
                viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false, null)
            }).ToArray();
            ContentAddition.AddSkillFamily(family);

            GenericSkill skill = prefab.AddComponent<GenericSkill>();
            skill.skillName = slotName;
            // The slot uses the family built above, which is registered as content before the slot
            // is created.
            skill._skillFamily = family;
            return skill;
        }
    }
}
