// Stand-in of Unity's rendering data: materials, textures, meshes, renderers, cameras, compute shaders, animators.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        public Dictionary<string, float> floats = new();
        public Dictionary<string, Color> colors = new();
        public Dictionary<string, Vector4> vectors = new();
        public Dictionary<string, Texture> textures = new();
        public Dictionary<string, Vector2> textureScales = new();
        public List<string> keywords = new();
        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetTextureScale(string name, Vector2 value) => textureScales[name] = value;
        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format = TextureFormat.RGBA32;
        public int applied;
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { this.format = format; }
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Math.Min(Math.Max(x, 0), width - 1); y = Math.Min(Math.Max(y, 0), height - 1); }
            else { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            return y * width + x;
        }
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels needs width * height colors");
            colors.CopyTo(pixels, 0);
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) => applied++;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public float pixelsPerUnit = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material[] sharedMaterials = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        /// <summary>
        /// Reads and writes the shared material itself, unlike Unity, whose material getter first
        /// gives the renderer its own copy of the material.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Camera : Behaviour { }

    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class RenderTexture : Texture
    {
        public int depth;
        public RenderTextureFormat format;
        public RenderTextureReadWrite readWrite;
        public bool enableRandomWrite;
        bool created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        { this.width = width; this.height = height; this.depth = depth; this.format = format; this.readWrite = readWrite; }
        /// <summary>
        /// Only sets a flag: no GPU surface is made, unlike Unity.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
    }

    public class ComputeShader : Object
    {
        public List<string> kernels = new();
        public Dictionary<(int kernel, string name), Texture> textures = new();
        public List<(int kernel, int x, int y, int z)> dispatches = new();
        public int FindKernel(string name) => kernels.IndexOf(name);
        public void SetTexture(int kernelIndex, string name, Texture texture) => textures[(kernelIndex, name)] = texture;
        /// <summary>
        /// Only records the call; no kernel runs, unlike Unity, which runs it on the GPU.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
            => dispatches.Add((kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ));
    }

    public static class Graphics
    {
        public static readonly List<(Texture source, RenderTexture dest)> blits = new();
        /// <summary>
        /// Only records the pair; no pixels are copied, unlike Unity.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => blits.Add((source, dest));
    }

    public class RuntimeAnimatorController : Object { public string[] layers = new string[0]; }
    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public List<(string state, int layer, float time)> plays = new();
        public int GetLayerIndex(string layerName) => runtimeAnimatorController ? Array.IndexOf(runtimeAnimatorController.layers, layerName) : -1;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => plays.Add((stateName, layer, normalizedTime));
    }
}
