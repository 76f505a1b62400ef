// Stand-in for UnityEngine.ParticleSystem (headless): emission settings kept as plain state, no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public float startLifetime = 5f;

        /// <summary>Headless: an immediate burst has nothing to show.</summary>
        public void Emit(int count) { }
    }
}
