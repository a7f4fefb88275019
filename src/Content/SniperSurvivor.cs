/*
 * Makes a character-select copy of the model prefab, strips its hurtboxes, aim, ragdoll and body
 * link, adds the display animation player, and applies materials and skins. It then registers a
 * SurvivorDef pointing at the body prefab and this display. SniperBody and SniperSkins.Create must
 * run first, or the def gets a null body or the display gets no skins.
 */
using R2API;
using RoR2;
using SniperRevived.Assets;
using SniperRevived.Components;
using UnityEngine;

namespace SniperRevived.Content;

/// <summary>Builds the survivor def and its character-select display prefab.</summary>
internal static class SniperSurvivor
{
    internal static SurvivorDef survivorDef;
    internal static GameObject displayPrefab;

    internal static void Create()
    {
        // The false argument keeps this clone unregistered for networking; it is only shown in
        // menus.
        displayPrefab = PrefabAPI.InstantiateClone(SniperAssets.modelPrefab, "SniperRevivedDisplay", false);
        // True includes inactive children, so hidden hurtboxes are removed as well.
        foreach (HurtBox hurtBox in displayPrefab.GetComponentsInChildren<HurtBox>(true))
            Object.DestroyImmediate(hurtBox);
        DestroyIfPresent<HurtBoxGroup>(displayPrefab);
        DestroyIfPresent<AimAnimator>(displayPrefab);
        DestroyIfPresent<RagdollController>(displayPrefab);
        displayPrefab.AddComponent<DisplayAnimationPlayer>();

        CharacterModel characterModel = displayPrefab.GetComponent<CharacterModel>();
        // The display has no body, and an empty rule set means no item displays appear on it.
        characterModel.body = null;
        characterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();

        SniperMaterials.Apply(characterModel);
        SniperSkins.Attach(displayPrefab);

        survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
        survivorDef.name = "SniperRevived";
        // cachedName mirrors name so lookups by cached name find the same identifier.
        survivorDef.cachedName = survivorDef.name;
        survivorDef.bodyPrefab = SniperBody.bodyPrefab;
        survivorDef.displayPrefab = displayPrefab;
        survivorDef.displayNameToken = "SNIPERREVIVED_NAME";
        survivorDef.descriptionToken = "SNIPERREVIVED_DESC";
        survivorDef.outroFlavorToken = "SNIPERREVIVED_OUTRO_FLAVOR";
        survivorDef.mainEndingEscapeFailureFlavorToken = "SNIPERREVIVED_OUTRO_FAILURE";
        survivorDef.primaryColor = SniperBody.BodyColor;
        // Places this survivor at position 11 in the select-screen order.
        survivorDef.desiredSortPosition = 11f;

        ContentAddition.AddSurvivorDef(survivorDef);
    }

    /// <summary>
    /// Removes the component immediately if the object has one; missing components are skipped.
    /// </summary>
    private static void DestroyIfPresent<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component) Object.DestroyImmediate(component);
    }
}
