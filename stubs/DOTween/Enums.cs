// Stand-in for DOTween's enums (DG.Tweening.Ease, LoopType, RotateMode, LogBehaviour) (headless).
namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutQuad, OutExpo }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, LocalAxisAdd }
    public enum LogBehaviour { Default, ErrorsOnly }
    public delegate void TweenCallback();
}
