// Stand-in for Unity's assets and rendering components (ScriptableObject, Texture2D, Sprite, Shader, Material,
// Mesh, MeshFilter, renderers, MeshCollider, Canvas, ScreenCapture): they hold their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        // as Unity: the new asset gets Awake and OnEnable
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            MonoBehaviour.FindMethod(type, "Awake")?.Invoke(so, null);
            MonoBehaviour.FindMethod(type, "OnEnable")?.Invoke(so, null);
            return so;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }
        // rows run bottom-up, as in Unity
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture2D.GetPixels: the block is outside the texture");
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(m_Pixels, (y + j) * width + x, r, j * blockWidth, blockWidth);
            return r;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void Apply() { }
        // PNG data (read by BigGustave); other formats are not decoded: false, as Unity answers for data it can't read
        public bool LoadImage(byte[] data)
        {
            BigGustave.Png png;
            // Unity also decodes JPG data and, on data it can't read, swaps in a placeholder
            // image. Here JPG gives false and the texture is left unchanged.
            try { png = BigGustave.Png.Open(data); }
            catch (Exception) { return false; }
            width = png.Width; height = png.Height;
            m_Pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    m_Pixels[y * width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, png.HasAlphaChannel ? p.A / 255f : 1f);
                }
            return true;
        }
        public byte[] EncodeToPNG()
        {
            var b = BigGustave.PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = m_Pixels[y * width + x];
                    b.SetPixel(new BigGustave.Pixel(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a), false), x, height - 1 - y);
                }
            using (var ms = new System.IO.MemoryStream()) { b.Save(ms); return ms.ToArray(); }
        }
        static byte Byte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }

    // the screen draws nothing: a capture is a black image of the screen's size, written as PNG
    public static class ScreenCapture
    {
        /// <summary>
        /// The file is written at once here; Unity writes it at the end of the frame.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            var t = new Texture2D(Screen.width, Screen.height);
            var black = new Color[Screen.width * Screen.height];
            for (int i = 0; i < black.Length; i++) black[i] = Color.black;
            t.SetPixels(black);
            var path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            System.IO.File.WriteAllBytes(path, t.EncodeToPNG());
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // pivot and pixelsPerUnit are dropped here; Unity keeps them on the sprite.
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for an unknown name; here every name gives a new Shader.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Shader m_Shader;
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader; color = source.color; name = source.name;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
        }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These getters return the stored arrays. Unity's return copies, so changing an element
        /// does not change the mesh there.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        /// <summary>
        /// Unity computes normals from the triangles here; this stub leaves normals as they were
        /// set.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// mesh and sharedMesh are the same here. Unity's mesh getter first gives this filter its
        /// own copy of the shared mesh.
        /// </summary>
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_OwnsMaterial;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { m_Materials = new[] { value }; m_OwnsMaterial = false; } }
        public Material[] sharedMaterials { get { return m_Materials; } set { m_Materials = value; m_OwnsMaterial = false; } }
        // as Unity: reading .material gives this renderer its own copy of the shared material
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && sharedMaterial != null) { m_Materials = (Material[])m_Materials.Clone(); m_Materials[0] = new Material(m_Materials[0]); m_OwnsMaterial = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Canvas : Behaviour { }
}
