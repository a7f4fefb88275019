/*
 * Builds eight skins for the survivor's body model and shares them with any other model that gets
 * a ModelSkinController. The default skin copies the model's base renderer infos unchanged. Each
 * of the seven recoloured skins copies them and swaps materials by renderer name, with mesh
 * activations that show the standard meshes or, for Classic only, the classic meshes. Create fills
 * the static skin array; Attach and LinkDecoy only act on what Create built, so both depend on
 * Create running first.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SniperRevived.Assets;
using UnityEngine;

namespace SniperRevived.Content;

/// <summary>The skin set, built on the bundled recolour textures.</summary>
internal static class SniperSkins
{
    /// <summary>
    /// Assigned by DefaultSkin as the name token of skin index 0; the alternate skins take their
    /// tokens as literals in Create.
    /// </summary>
    internal const string DefaultSkinToken = "SNIPERREVIVED_SKIN_DEFAULT_NAME";

    /// <summary>
    /// Texture names shared by Throw and by the Classic throwing-knife material built directly in
    /// ClassicMaterials.
    /// </summary>
    private const string KnifeD = "ThrowingKnife_D 1";
    private const string KnifeN = "ThrowingKnife_Normal";
    private const string KnifeE = "ThrowingKnife_White_E 1";

    /// <summary>
    /// Per-skin colours, each passed to AltSkin as the fill colour of that skin's selection chip;
    /// most skins also reuse theirs as emission on the rail and throwing knife.
    /// </summary>
    private static readonly Color SpriteEm = new(0.8f, 0.5f, 1f, 1f);
    private static readonly Color ScorchedEm = new(0.88f, 0.31f, 0.11f, 1f);
    private static readonly Color WetlandEm = new(0.4f, 1f, 0f, 1f);
    private static readonly Color AbyssEm = new(1f, 0f, 0f, 1f);
    private static readonly Color DesertEm = new(1f, 1f, 0f, 1f);
    private static readonly Color ArcticEm = new(0.4f, 0.78f, 1f, 1f);
    private static readonly Color ClassicEm = new(0.9f, 0.6f, 0.8f, 1f);

    /// <summary>
    /// Stays null until Create runs, then refers to the same object as skins[0].
    /// </summary>
    internal static SkinDef defaultSkin;
    /// <summary>
    /// Starts empty rather than null, so Attach called before Create returns early instead of
    /// failing.
    /// </summary>
    private static SkinDef[] skins = System.Array.Empty<SkinDef>();

    /// <summary>Builds every skin and wires them onto the ModelSkinController of the body model and any other models.</summary>
    internal static void Create(GameObject bodyModel, params GameObject[] otherModels)
    {
        // Its baseRendererInfos are the template that every skin copies and edits.
        CharacterModel model = bodyModel.GetComponent<CharacterModel>();

        // Order matters: index 0 must be the default skin because it becomes defaultSkin, and only
        // Classic passes true, which swaps which meshes are visible.
        skins = new List<SkinDef>
        {
            DefaultSkin(bodyModel, model),
            AltSkin(bodyModel, model, "Sprite", "SNIPERREVIVED_SKIN_SPRITE_NAME", SpriteMaterials(), SpriteEm, false),
            AltSkin(bodyModel, model, "Scorched", "SNIPERREVIVED_SKIN_SCORCHED_NAME", ScorchedMaterials(), ScorchedEm, false),
            AltSkin(bodyModel, model, "Wetland", "SNIPERREVIVED_SKIN_WETLAND_NAME", WetlandMaterials(), WetlandEm, false),
            AltSkin(bodyModel, model, "Abyss", "SNIPERREVIVED_SKIN_ABYSS_NAME", AbyssMaterials(), AbyssEm, false),
            AltSkin(bodyModel, model, "Desert", "SNIPERREVIVED_SKIN_DESERT_NAME", DesertMaterials(), DesertEm, false),
            AltSkin(bodyModel, model, "Arctic", "SNIPERREVIVED_SKIN_ARCTIC_NAME", ArcticMaterials(), ArcticEm, false),
            AltSkin(bodyModel, model, "Classic", "SNIPERREVIVED_SKIN_CLASSIC_NAME", ClassicMaterials(), ClassicEm, true)
        }.ToArray();
        // The field is exposed so other code can point at the plain skin without indexing the
        // array.
        defaultSkin = skins[0];

        // Prints the asset names, for example "SniperRevivedDefaultSkin, SniperRevivedSpriteSkin,
        // …", one per built skin.
        SniperRevivedPlugin.Log.LogInfo("Skins: " + string.Join(", ", skins.Select(skin => skin.name)));

        // Every attached model receives the same array instance, so later edits to a skin, such as
        // LinkDecoy's, apply to all of them.
        Attach(bodyModel);
        foreach (GameObject other in otherModels) Attach(other);
    }

    internal static void Attach(GameObject model)
    {
        // Unity's bool conversion treats destroyed objects as false; an empty array means Create
        // has not built anything yet.
        if (!model || skins.Length == 0) return;
        ModelSkinController controller = model.GetComponent<ModelSkinController>();
        // Reuses an existing controller when the model already has one, so calling Attach again
        // overwrites its skins instead of stacking components.
        if (!controller) controller = model.AddComponent<ModelSkinController>();
        Animator animator = model.GetComponent<Animator>();
        // Copies the animator's controller and avatar into the skin controller; without an
        // Animator those fields are left as they were.
        if (animator)
        {
            controller._animatorController = animator.runtimeAnimatorController;
            controller._avatar = animator.avatar;
        }
        controller.skins = skins;
    }

    /// <summary>Keeps every skin's minion (decoy) replacement pointed at the decoy body.</summary>
    internal static void LinkDecoy(GameObject decoyBody)
    {
        // Replaces, not appends, each skin's replacement list with one entry mapping the decoy
        // body to that same skin, so a decoy wears its owner's skin and repeated calls do not pile
        // up entries.
        foreach (SkinDef skin in skins)
        {
            // Skips skins or params that are missing or destroyed.
            if (!skin || !skin.skinDefParams) continue;
            skin.skinDefParams.minionSkinReplacements = new[]
            {
                new SkinDefParams.MinionSkinReplacement { minionBodyPrefab = decoyBody, minionSkin = skin }
            };
        }
    }

    private static SkinDef DefaultSkin(GameObject bodyModel, CharacterModel characterModel)
    {
        // ToArray gives the default skin its own array, so later edits to the model's list do not
        // reach this skin.
        SkinDefParams parms = ScriptableObject.CreateInstance<SkinDefParams>();
        parms.name = "SniperRevivedDefaultSkinParams";
        parms.rendererInfos = characterModel.baseRendererInfos.ToArray();
        // False keeps the standard meshes on and the classic meshes off.
        parms.gameObjectActivations = Activations(characterModel, false);

        SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = "SniperRevivedDefaultSkin";
        skin.nameToken = DefaultSkinToken;
        // Uses the bundled portrait, while the alternate skins get generated colour chips.
        skin.icon = SniperAssets.Icon("other/portraiticon.png");
        skin.rootObject = bodyModel;
        skin.skinDefParams = parms;
        return skin;
    }

    private static SkinDef AltSkin(GameObject bodyModel, CharacterModel model, string name, string token, Materials mats, Color iconColor, bool classic)
    {
        // Works on a fresh array from ToArray, so writing defaultMaterial below edits this skin's
        // list.
        CharacterModel.RendererInfo[] infos = model.baseRendererInfos.ToArray();
        for (int i = 0; i < infos.Length; i++)
        {
            Renderer renderer = infos[i].renderer;
            if (!renderer) continue;
            // Each renderer is matched by its GameObject name. For example, under Scorched the
            // "RailGun" renderer gets matSniperRevivedScorchedRail. Names not listed keep their
            // default material. The classic meshes only take the armor and rail materials when
            // classic is true; otherwise they keep their default, and Activations hides them
            // anyway.
            Material mat = renderer.name switch
            {
                "ArmorMesh" => mats.armor,
                "BodyMesh" => mats.body,
                "CloakMesh" => mats.cloak,
                "AmmoMesh" => mats.ammo,
                "EmissionMesh" => mats.emissive,
                "RailGun" => mats.rail,
                "ThrowKnife" => mats.throwKnife,
                "Knife" => mats.knife,
                "ClassicMesh" => classic ? mats.armor : infos[i].defaultMaterial,
                "ClassicRifle" => classic ? mats.rail : infos[i].defaultMaterial,
                _ => infos[i].defaultMaterial
            };
            infos[i].defaultMaterial = mat;
        }

        SkinDefParams parms = ScriptableObject.CreateInstance<SkinDefParams>();
        // For example, name "Abyss" yields "SniperRevivedAbyssSkinParams" here and
        // "SniperRevivedAbyssSkin" below.
        parms.name = "SniperRevived" + name + "SkinParams";
        parms.rendererInfos = infos;
        parms.gameObjectActivations = Activations(model, classic);

        SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = "SniperRevived" + name + "Skin";
        skin.nameToken = token;
        // A 16×16 solid chip of the skin's emission colour built by Chip.
        skin.icon = Chip(name, iconColor);
        skin.rootObject = bodyModel;
        skin.skinDefParams = parms;
        return skin;
    }

    /// <summary>
    /// Sprite uses the classic sniper textures with the RedBlack normal map for every slot except
    /// the rail and throwing knife. Its knife passes an explicit ramp of 0, the same as the
    /// default.
    /// </summary>
    private static Materials SpriteMaterials() => new()
    {
        armor = M("Sprite", "Armor", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", new Color(0.2f, 0.4f, 0.53f, 1f), Color.white, 2f, 0.5f, 0.3f, 2f, 1f, 0f),
        ammo = Ammo("Sprite", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", Color.white),
        cloak = M("Sprite", "Cloak", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", new Color(0.2f, 0.4f, 0.4f, 1f), Color.clear, 0f, 0.2f, 0.2f, 2f, 0.05f, 0f),
        body = M("Sprite", "Body", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", Color.black, Color.clear, 0f, 0.5f, 0.2f, 2f, 0.3f, 2f),
        emissive = M("Sprite", "Emissive", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", Color.white, Color.white, 3.5f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Sprite", "Rail", "Classic_RailGun_D 1", "GreenGoldUrban_N", "Railgun_White_E 1", new Color(0.55f, 0.55f, 0.55f, 1f), SpriteEm, 3f, 0.3f, 0.3f, 2f, 1f, 2f),
        throwKnife = Throw("Sprite", SpriteEm, 0.35f),
        knife = M("Sprite", "Knife", "_ClassicSniper_D 1", "RedBlack_N", "_ClassicSniper_E 1", new Color(0.55f, 0.55f, 0.55f, 1f), Color.clear, 1f, 1f, 0.35f, 2f, 1f, 2f, 0f)
    };

    /// <summary>
    /// Scorched, like the skins below, fills the same eight slots with the same call shapes; only
    /// the texture set and the numeric parameters differ.
    /// </summary>
    private static Materials ScorchedMaterials() => new()
    {
        armor = M("Scorched", "Armor", "RedBlack_D", "RedBlack_N", "RedBlack_E", new Color(0.6f, 0.6f, 0.6f, 1f), Color.white, 5f, 0f, 0.1f, 1f, 1f, 0f),
        ammo = Ammo("Scorched", "RedBlack_D", "RedBlack_N", "RedBlack_E", Color.white),
        cloak = M("Scorched", "Cloak", "RedBlack_D", "RedBlack_N", "RedBlack_E", new Color(0.6f, 0.6f, 0.6f, 1f), Color.clear, 0f, 0.15f, 0f, 2f, 0.1f, 0f),
        body = M("Scorched", "Body", "RedBlack_D", "RedBlack_N", "RedBlack_E", new Color(0.6f, 0.6f, 0.6f, 1f), Color.clear, 0f, 0.1f, 0.1f, 3f, 0.35f, 2f),
        emissive = M("Scorched", "Emissive", "RedBlack_D", "RedBlack_N", "RedBlack_E", Color.white, Color.white, 10f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Scorched", "Rail", "BlackGold_RailGun_D", "GreenGoldUrban_N", "Railgun_White_E 1", Color.white, ScorchedEm, 2f, 0f, 0.3f, 2f, 1f, 2f),
        throwKnife = Throw("Scorched", ScorchedEm, 0.5f),
        knife = M("Scorched", "Knife", "RedBlack_D", "RedBlack_N", "RedBlack_E", Color.black, Color.clear, 1f, 1f, 0.5f, 2f, 1f, 2f)
    };

    private static Materials WetlandMaterials() => new()
    {
        armor = M("Wetland", "Armor", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", Color.white, WetlandEm, 4f, 0f, 0.2f, 2f, 1f, 0f),
        ammo = Ammo("Wetland", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", Color.white),
        cloak = M("Wetland", "Cloak", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", Color.white, Color.clear, 0f, 0f, 0.1f, 2f, 0.05f, 0f),
        body = M("Wetland", "Body", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", new Color(1f, 0.7f, 0.46f, 1f), Color.clear, 0f, 0.1f, 0.1f, 2f, 1f, 2f),
        emissive = M("Wetland", "Emissive", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", Color.white, WetlandEm, 4f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Wetland", "Rail", "GreenGoldUrban_D", "GreenGoldUrban_N", "Railgun_White_E 1", Color.white, WetlandEm, 4f, 0.2f, 0.2f, 2f, 1f, 2f),
        throwKnife = Throw("Wetland", WetlandEm, 0.5f),
        knife = M("Wetland", "Knife", "GreenCamo_D", "RedBlack_N", "BodyWhite_E", Color.white, Color.clear, 1f, 1f, 0.3f, 2f, 1f, 2f)
    };

    private static Materials AbyssMaterials() => new()
    {
        armor = M("Abyss", "Armor", "Red_D", "RedBlack_N", "Red_E", new Color(0.6f, 0.32f, 0.32f, 1f), Color.white, 2f, 0f, 0.1f, 1f, 1f, 0f),
        ammo = Ammo("Abyss", "Red_D", "RedBlack_N", "Red_E", Color.white),
        cloak = M("Abyss", "Cloak", "Red_D", "RedBlack_N", "Red_E", new Color(0.6f, 0.32f, 0.32f, 1f), Color.clear, 0f, 0f, 0.1f, 2f, 0.05f, 0f),
        body = M("Abyss", "Body", "Red_D", "RedBlack_N", "Red_E", new Color(1f, 0f, 0f, 1f), Color.clear, 0f, 0f, 0.1f, 2f, 0.2f, 2f),
        emissive = M("Abyss", "Emissive", "Red_D", "RedBlack_N", "Red_E", Color.white, Color.white, 10f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Abyss", "Rail", "BlackGold_RailGun_D", "GreenGoldUrban_N", "Railgun_White_E 1", new Color(0.8f, 0.8f, 0.8f, 1f), AbyssEm, 2f, 0.5f, 0.2f, 2f, 1f, 2f),
        throwKnife = Throw("Abyss", AbyssEm, 0.5f),
        knife = M("Abyss", "Knife", "Red_D", "RedBlack_N", "Red_E", new Color(0.4f, 0.4f, 0.4f, 1f), Color.clear, 1f, 1f, 0.1f, 2f, 1f, 2f)
    };

    private static Materials DesertMaterials() => new()
    {
        armor = M("Desert", "Armor", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", Color.white, DesertEm, 3f, 0f, 0.1f, 2f, 1f, 0f),
        ammo = Ammo("Desert", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", Color.white),
        cloak = M("Desert", "Cloak", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", Color.white, Color.clear, 0f, 0f, 0.2f, 1.5f, 0.05f, 0f),
        body = M("Desert", "Body", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", new Color(0.6f, 0.6f, 0.6f, 1f), Color.clear, 0f, 0f, 0.2f, 2f, 0.1f, 2f),
        emissive = M("Desert", "Emissive", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", Color.white, DesertEm, 4f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Desert", "Rail", "RailGunJungle_D 1", "GreenGoldUrban_N", "Railgun_White_E 1", Color.white, DesertEm, 2f, 0.3f, 0.2f, 2f, 1f, 2f),
        throwKnife = Throw("Desert", DesertEm, 0.5f),
        knife = M("Desert", "Knife", "Jungle_D 1", "RedBlack_N", "BodyWhite_E", Color.white, Color.clear, 1f, 1f, 0.35f, 2f, 1f, 2f)
    };

    private static Materials ArcticMaterials() => new()
    {
        armor = M("Arctic", "Armor", "Snow_D 1", "Snow_N 1", "Snow_E 1", new Color(0.86f, 0.9f, 1f, 1f), Color.white, 2.5f, 0f, 0.15f, 2f, 1f, 0f),
        ammo = Ammo("Arctic", "Snow_D 1", "Snow_N 1", "Snow_E 1", Color.white),
        cloak = M("Arctic", "Cloak", "Snow_D 1", "Snow_N 1", "Snow_E 1", new Color(0.86f, 0.9f, 1f, 1f), Color.clear, 0f, 0f, 0.15f, 2f, 1f, 0f),
        body = M("Arctic", "Body", "Snow_D 1", "Snow_N 1", "Snow_E 1", Color.white, Color.clear, 0f, 0f, 0.1f, 1.25f, 0.5f, 2f),
        emissive = M("Arctic", "Emissive", "Snow_D 1", "Snow_N 1", "Snow_E 1", Color.white, Color.white, 4f, 0f, 0f, 1f, 0f, 2f, 3f),
        rail = M("Arctic", "Rail", "RailGun_Snow_D 1", "GreenGoldUrban_N", "RailGun_Snow_E 1", Color.white, Color.white, 2f, 0.2f, 0.4f, 2f, 1f, 2f),
        throwKnife = Throw("Arctic", ArcticEm, 0.5f),
        knife = M("Arctic", "Knife", "Snow_D 1", "Snow_N 1", "Snow_E 1", Color.white, Color.clear, 1f, 1f, 0.9f, 2f, 1f, 2f)
    };

    /// <summary>
    /// Classic reuses one armor material for armor, ammo, cloak, body, emissive and knife. The rail
    /// has its own material. Its throwing knife is built with M instead of Throw, with emission
    /// power 2 and normal strength 0.5 where Throw uses 5 and 1. In AltSkin, Classic's ClassicMesh
    /// and ClassicRifle renderers receive the armor and rail materials.
    /// </summary>
    private static Materials ClassicMaterials()
    {
        Material armor = M("Classic", "Armor", "_ClassicSniper_D 1", "_ClassicSniper_N 1", "_ClassicSniper_E 1", new Color(0.8352941f, 0.7607843f, 0.5372549f, 1f), new Color(0.92f, 0.9f, 0.92f, 1f), 3f, 0.6f, 0.075f, 0.1f, 1f, 0f);
        Material rail = M("Classic", "Rail", "_ClassicRifle_D 1", "_ClassicRifle_N 1", "_ClassicRifle_E 1", new Color(0.69411767f, 0.69411767f, 0.50980395f, 1f), new Color(0.6509804f, 1f, 0.9647059f, 1f), 3f, 0.3f, 0.15f, 0.3f, 1f, 0f);
        return new Materials
        {
            armor = armor,
            ammo = armor,
            cloak = armor,
            body = armor,
            emissive = armor,
            rail = rail,
            throwKnife = M("Classic", "ThrowKnife", KnifeD, KnifeN, KnifeE, Color.white, Color.white, 2f, 1f, 0.35f, 2f, 0.5f, 2f),
            knife = armor
        };
    }

    /// <summary>
    /// Fixes every parameter except textures and emission colour: white base, emission power 5,
    /// smoothness 0.5, specular 0.75, exponent 2, normal strength 0.05, cull 2.
    /// </summary>
    private static Material Ammo(string skin, string d, string n, string e, Color emission)
        => M(skin, "Ammo", d, n, e, Color.white, emission, 5f, 0.5f, 0.75f, 2f, 0.05f, 2f);

    /// <summary>
    /// Always uses the shared knife textures and white base; only emission colour and specular vary
    /// per skin.
    /// </summary>
    private static Material Throw(string skin, Color emission, float specular)
        => M(skin, "ThrowKnife", KnifeD, KnifeN, KnifeE, Color.white, emission, 5f, 1f, specular, 2f, 1f, 2f);

    /// <summary>
    /// Names each material "matSniperRevived" + skin + slot, for example
    /// "matSniperRevivedArcticRail", and forwards all values to SniperMaterials.Create; ramp
    /// defaults to 0 and only the emissive slots pass 3.
    /// </summary>
    private static Material M(string skin, string slot, string d, string n, string e,
        Color color, Color emColor, float emPower, float smoothness, float specular, float specularExponent, float normalStrength, float cull, float ramp = 0f)
        => SniperMaterials.Create("matSniperRevived" + skin + slot, d, n, e, color, emColor, emPower, smoothness, specular, specularExponent, normalStrength, cull, ramp);

    // body renderer activations per skin (shows/hides meshes by renderer name)
    private static SkinDefParams.GameObjectActivation[] Activations(CharacterModel model, bool classic)
    {
        // With classic false the seven standard renderers are activated and the two classic ones
        // deactivated; with true it is the reverse. "ThrowKnife" is in neither list, so skins
        // never toggle it.
        var list = new List<SkinDefParams.GameObjectActivation>();
        string[] visible = { "ArmorMesh", "AmmoMesh", "BodyMesh", "CloakMesh", "EmissionMesh", "RailGun", "Knife" };
        string[] classicOn = { "ClassicMesh", "ClassicRifle" };

        foreach (string name in visible) Add(list, model, name, !classic);
        foreach (string name in classicOn) Add(list, model, name, classic);

        return list.ToArray();
    }

    private static void Add(List<SkinDefParams.GameObjectActivation> list, CharacterModel model, string rendererName, bool active)
    {
        // Stops at the first renderer with a matching name, so each name adds at most one
        // activation; a name absent from the model adds none.
        foreach (CharacterModel.RendererInfo info in model.baseRendererInfos)
        {
            if (!info.renderer || info.renderer.name != rendererName) continue;
            list.Add(new SkinDefParams.GameObjectActivation { gameObject = info.renderer.gameObject, shouldActivate = active });
            return;
        }
    }

    // the skin-pick button colour chip
    private static Sprite Chip(string name, Color color)
    {
        // A 16×16 RGBA32 texture without mipmaps, with every pixel set to the colour. Apply pushes
        // the pixel changes to the GPU before the sprite is cut from the full rect with a centred
        // pivot.
        var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = name + "SkinIcon" };
        var pixels = new Color[16 * 16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// One material per renderer slot, read by AltSkin's name switch; a slot left unset is null and
    /// would be assigned as is.
    /// </summary>
    private struct Materials
    {
        public Material armor, body, cloak, ammo, emissive, rail, knife, throwKnife;
    }
}
