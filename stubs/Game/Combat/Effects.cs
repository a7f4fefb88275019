// Stand-in of the game's API: EffectManager, EffectData, effect components, VFXAttributes, DestroyOnTimer, RotateObject, TeamFilter.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public static class EffectManager
    {
        public static readonly List<GameObject> spawnedPrefabs = new List<GameObject>();

        /// <summary>
        /// This stub instantiates any prefab and ignores transmit. The game's EffectManager only
        /// spawns prefabs registered in EffectCatalog and, when transmit is true, sends the effect
        /// to the other clients. spawnedPrefabs exists only in this stub.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            spawnedPrefabs.Add(effectPrefab);
            GameObject effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
                GameObject reference = effectData.ResolveHurtBoxReference();
                if (component.parentToReferencedTransform && reference) effect.transform.SetParent(reference.transform, true);
            }
            effect.SetActive(true);
        }
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        GameObject hurtBoxObject;

        public void SetHurtBoxReference(HurtBox hurtBox) => hurtBoxObject = hurtBox ? hurtBox.gameObject : null;
        public GameObject ResolveHurtBoxReference() => hurtBoxObject ? hurtBoxObject : null;
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool parentToReferencedTransform = true, applyScale;
    }

    public class Tracer : MonoBehaviour
    {
        public Transform headTransform, tailTransform;
        public float speed = 1f, length = 1f, distanceTraveled, totalDistance;
        public UnityEvent onTailReachedDestination;
        Vector3 from, direction;

        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            EffectData data = effect ? effect.effectData : null;
            if (data == null) { enabled = false; return; }
            from = data.start;
            totalDistance = Vector3.Distance(data.start, data.origin);
            direction = (data.origin - data.start).normalized;
        }

        void Update()
        {
            distanceTraveled += speed * Time.deltaTime;
            if (headTransform) headTransform.position = from + direction * Mathf.Min(distanceTraveled, totalDistance);
            if (tailTransform) tailTransform.position = from + direction * Mathf.Clamp(distanceTraveled - length, 0f, totalDistance);
            if (distanceTraveled - length < totalDistance) return;
            onTailReachedDestination?.Invoke();
            Destroy(gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class RotateObject : MonoBehaviour
    {
        public Vector3 rotationSpeed;

        void Update() => transform.localRotation *= Quaternion.Euler(rotationSpeed * Time.deltaTime);
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
