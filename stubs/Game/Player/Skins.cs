// Stand-in of the game's skins: ModelSkinController, SkinDef, SkinDefParams.
using System;
using UnityEngine;

namespace RoR2
{
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;
        public RuntimeAnimatorController _animatorController;
        public Avatar _avatar;

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDefParams skinDefParams;

        /// <summary>
        /// Only renderer materials and object activations are applied. minionSkinReplacements is
        /// never read, and there is nothing for mesh swaps, both of which the game's skins apply.
        /// </summary>
        public void Apply(GameObject modelObject)
        {
            if (!modelObject || !skinDefParams) return;
            var model = modelObject.GetComponent<CharacterModel>();
            foreach (var info in skinDefParams.rendererInfos ?? Array.Empty<CharacterModel.RendererInfo>())
            {
                var target = Map(info.renderer ? info.renderer.transform : null, modelObject);
                var renderer = target ? target.GetComponent<Renderer>() : null;
                if (!renderer) continue;
                renderer.sharedMaterial = info.defaultMaterial;
                if (model == null || model.baseRendererInfos == null) continue;
                for (int i = 0; i < model.baseRendererInfos.Length; i++)
                {
                    if (model.baseRendererInfos[i].renderer != renderer) continue;
                    var entry = info;
                    entry.renderer = renderer;
                    model.baseRendererInfos[i] = entry;
                }
            }
            foreach (var activation in skinDefParams.gameObjectActivations ?? Array.Empty<SkinDefParams.GameObjectActivation>())
            {
                var target = Map(activation.gameObject ? activation.gameObject.transform : null, modelObject);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
        }

        Transform Map(Transform t, GameObject modelObject)
        {
            if (!t || !rootObject) return t;
            string path = "";
            for (var c = t; c != rootObject.transform; c = c.parent)
            {
                if (!c) return t;
                path = path.Length == 0 ? c.name : c.name + "/" + path;
            }
            return path.Length == 0 ? modelObject.transform : modelObject.transform.Find(path);
        }
    }

    public class SkinDefParams : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public MinionSkinReplacement[] minionSkinReplacements = Array.Empty<MinionSkinReplacement>();
    }
}
