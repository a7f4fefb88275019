// Stand-in of the game's API: model parts (ModelLocator, CharacterModel, ChildLocator, HurtBox, HurtBoxGroup, AimAnimator, footsteps, ragdoll, print).
using System;
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool autoUpdateModelTransform = true, dontDetatchFromParent, normalizeToFloor, preserveModel, noCorpse, dontReleaseModelOnDeath;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(string childName)
        {
            int i = FindChildIndex(childName);
            return i < 0 ? null : transformPairs[i].transform;
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;
        public bool isBullseye;
        public DamageModifier damageModifier;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMin, pitchRangeMax, yawRangeMin, yawRangeMax, pitchGiveupRange, yawGiveupRange, giveupDuration;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    /// <summary>
    /// Both classes are empty in this stub, so adding them to a model does nothing; the game's
    /// versions drive ragdoll physics and the print effect.
    /// </summary>
    public class RagdollController : MonoBehaviour { }
    public class PrintController : MonoBehaviour { }
}
