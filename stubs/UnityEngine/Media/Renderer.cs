// Stand-in for UnityEngine.Renderer and Material (headless): plain state, nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        public int renderQueue = 2000;
    }

    public class Renderer : Component
    {
        Material own;
        public bool enabled = true;

        /// <summary>This renderer's own material, made on first use.</summary>
        public Material material
        {
            get { return own ??= new Material { name = "Material (Instance)" }; }
            set { own = value; }
        }
    }
}
