// Stand-in for UnityEngine.Behaviour (headless): a component that can be enabled or disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set { if (enabledFlag == value) return; enabledFlag = value; if (gameObject != null) Player.Refresh(gameObject); }
        }
    }
}
