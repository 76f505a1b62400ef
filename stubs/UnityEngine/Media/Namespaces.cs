// Stand-in for UnityEngine.SceneManagement, UnityEngine.EventSystems and UnityEngine.SocialPlatforms: the game only imports these
// namespaces (using directives) and calls none of their members; one empty type each makes the namespace exist in the stubs assembly.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.EventSystems { public static class EventSystem { } }
namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
