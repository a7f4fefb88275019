/*
 * Creates the Sniper's materials on the shader taken from Commando's renderers and assigns them to
 * the model by renderer name. Build must run first: it finds the shader and makes the seven fixed
 * materials, each starting from Make's defaults and then adjusted. Create reuses the same shader
 * for extra materials, and Apply reads the fixed ones.
 */
using System;
using RoR2;
using UnityEngine;
using SniperRevived.Assets;

namespace SniperRevived.Content
{
    /// <summary>
    /// Sniper's materials, built on the shader taken from Commando's materials.
    /// </summary>
    internal static class SniperMaterials
    {
        /// <summary>
        /// Emission tint shared by the armor, emissive and railgun materials.
        /// </summary>
        private static readonly Color DefaultEmission = new Color(0f, 1f, 0.48f, 1f);

        /// <summary>
        /// Set by Build and read by Create, so Build has to run first.
        /// </summary>
        private static Shader standard;
        private static Material armor, body, cloak, ammo, emissive, rail, knife;

        /// <summary>
        /// Null until Build has run.
        /// </summary>
        internal static Material KnifeMaterial => knife;

        internal static void Build()
        {
            // Throws if no Commando material has a shader, which ends Build before any material is
            // made.
            standard = FindStandardShader();

            // The armor, body, cloak, ammo and emissive materials share these three textures; rail
            // and knife load their own.
            var diffuse = SniperAssets.Texture("UrbanCamo_D");
            var normal = SniperAssets.Texture("RedBlack_N");
            var emission = SniperAssets.Texture("BodyWhite_E");

            armor = Make(standard, "matSniperRevivedArmor", diffuse, normal, emission);
            // Overrides Make's _Cull of 2 with 0, which Unity's CullMode numbering reads as Off,
            // drawing both faces; the cloak does the same.
            armor.SetFloat("_Cull", 0);
            armor.SetColor("_EmColor", DefaultEmission);
            armor.SetFloat("_EmPower", 1.5f);
            armor.SetFloat("_SpecularStrength", 0.2f);
            armor.SetFloat("_NormalStrength", 0.4f);

            body = Make(standard, "matSniperRevivedBody", diffuse, normal, emission);
            body.SetColor("_Color", new Color(0.4f, 0.4f, 0.4f, 1f));
            // Emission power 0 keeps the shared emission texture dark on this material, as on the
            // cloak.
            body.SetFloat("_EmPower", 0);
            body.SetFloat("_NormalStrength", 0.4f);
            body.SetFloat("_Smoothness", 0.1f);
            body.SetFloat("_SpecularStrength", 0.35f);

            cloak = Make(standard, "matSniperRevivedCloak", diffuse, normal, emission);
            cloak.SetFloat("_Cull", 0);
            cloak.SetFloat("_EmPower", 0);
            cloak.SetFloat("_SpecularStrength", 0.05f);
            cloak.SetFloat("_NormalStrength", 0.1f);

            ammo = Make(standard, "matSniperRevivedAmmo", diffuse, normal, emission);
            ammo.SetFloat("_Smoothness", 0.5f);
            ammo.SetFloat("_NormalStrength", 0.05f);
            // Pure green emission at power 5, much stronger than the armor's 1.5.
            ammo.SetColor("_EmColor", new Color(0f, 1f, 0f, 1f));
            ammo.SetFloat("_EmPower", 5f);
            ammo.SetFloat("_SpecularStrength", 0.75f);

            emissive = Make(standard, "matSniperRevivedEmissive", diffuse, normal, emission);
            // The base tint is transparent black instead of the white Make sets, while the shared
            // emission colour stays on.
            emissive.SetColor("_Color", Color.clear);
            emissive.SetFloat("_RampInfo", 3);
            emissive.SetFloat("_NormalStrength", 0);
            emissive.SetColor("_EmColor", DefaultEmission);

            rail = Make(standard, "matSniperRevivedRailgun",
                SniperAssets.Texture("RailGun_Stealth_D"), SniperAssets.Texture("GreenGoldUrban_N"),
                SniperAssets.Texture("Railgun_White_E 1"));
            rail.SetColor("_Color", new Color(0.6f, 0.6f, 0.6f, 1f));
            rail.SetFloat("_NormalStrength", 1);
            rail.SetColor("_EmColor", DefaultEmission);
            rail.SetFloat("_Smoothness", 0.5f);
            rail.SetFloat("_SpecularStrength", 0.15f);

            knife = Make(standard, "matSniperRevivedKnife",
                SniperAssets.Texture("ThrowingKnife_D 1"), SniperAssets.Texture("ThrowingKnife_Normal"),
                SniperAssets.Texture("ThrowingKnife_White_E 1"));
            knife.SetColor("_EmColor", new Color(0f, 1f, 0.5938f, 1f));
            knife.SetFloat("_EmPower", 1.5f);
            knife.SetFloat("_NormalStrength", 0.25f);
            knife.SetFloat("_SpecularStrength", 0.2f);
            knife.SetFloat("_SpecularExponent", 3);
        }

        /// <summary>
        /// Takes the shader from the first renderer entry, in baseRendererInfos order, that has a
        /// material with a shader.
        /// </summary>
        private static Shader FindStandardShader()
        {
            var body = GameAssets.Load<GameObject>(GameAssets.CommandoBody);
            var model = body.GetComponentInChildren<CharacterModel>();
            foreach (var info in model.baseRendererInfos)
                if (info.defaultMaterial && info.defaultMaterial.shader)
                    return info.defaultMaterial.shader;
            throw new InvalidOperationException("Could not find HGStandard on Commando's materials");
        }

        /// <summary>
        /// Base settings every material starts from: white tint, full emission and normal strength,
        /// no smoothness or specular, and _Cull 2. Build and Create then override them per
        /// material.
        /// </summary>
        private static Material Make(Shader shader, string name, Texture main, Texture normal, Texture emission)
        {
            var mat = new Material(shader);
            mat.name = name;
            mat.SetColor("_Color", Color.white);
            mat.SetTexture("_MainTex", main);
            mat.SetTexture("_NormalTex", normal);
            mat.SetTexture("_EmTex", emission);
            mat.SetColor("_EmColor", Color.white);
            mat.SetFloat("_EmPower", 1);
            mat.SetFloat("_Cull", 2);
            mat.SetFloat("_SpecularExponent", 2);
            mat.SetFloat("_SpecularStrength", 0);
            mat.SetFloat("_Smoothness", 0);
            mat.SetFloat("_NormalStrength", 1);
            return mat;
        }

        /// <summary>
        /// A fresh material on the same shader, for parts with their own look.
        /// </summary>
        internal static Material Create(string name, string diffuse, string normal, string emission,
            Color color, Color emColor, float emPower, float smoothness, float specular, float specularExponent,
            float normalStrength, float cull, float ramp = 0)
        {
            // Unlike Make, this also sets _RampInfo, which defaults to 0; texture names are
            // resolved through SniperAssets.Texture.
            var mat = Make(standard, name,
                SniperAssets.Texture(diffuse), SniperAssets.Texture(normal), SniperAssets.Texture(emission));
            mat.SetColor("_Color", color);
            mat.SetColor("_EmColor", emColor);
            mat.SetFloat("_EmPower", emPower);
            mat.SetFloat("_Smoothness", smoothness);
            mat.SetFloat("_SpecularStrength", specular);
            mat.SetFloat("_SpecularExponent", specularExponent);
            mat.SetFloat("_NormalStrength", normalStrength);
            mat.SetFloat("_Cull", cull);
            mat.SetFloat("_RampInfo", ramp);
            return mat;
        }

        /// <summary>
        /// Matches each renderer by its GameObject name. Names not listed get the body material,
        /// and entries without a renderer keep their material.
        /// </summary>
        internal static void Apply(CharacterModel model)
        {
            var renders = model.baseRendererInfos;
            for (var i = 0; i < renders.Length; i++)
            {
                var renderer = renders[i].renderer;
                if (!renderer) continue;
                Material material;
                switch (renderer.name)
                {
                    case "ArmorMesh": material = armor; break;
                    case "BodyMesh": material = body; break;
                    case "CloakMesh": material = cloak; break;
                    case "AmmoMesh": material = ammo; break;
                    case "EmissionMesh": material = emissive; break;
                    case "RailGun": material = rail; break;
                    case "ThrowKnife": case "Knife": material = knife; break;
                    // classic meshes are hidden
                    case "ClassicRifle": case "ClassicMesh":
                        material = body;
                        // Hidden by deactivating its GameObject, though it still gets the body
                        // material.
                        renderer.gameObject.SetActive(false);
                        break;
                    default: material = body; break;
                }
                renders[i].defaultMaterial = material;
                // sharedMaterial sets the material without making a per-renderer instance, so the
                // renderer uses the same object Build made.
                renderer.sharedMaterial = material;
            }
            model.baseRendererInfos = renders;
        }
    }
}
