// Stand-in for DG.Tweening.Core.TweenerCore, DOGetter/DOSetter and DG.Tweening.Plugins.Options.VectorOptions (headless).
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The typed tweener DOTween.To returns; it runs like any Tweener.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct { }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}
