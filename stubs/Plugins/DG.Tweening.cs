// Stand-in for DOTween's namespace DG.Tweening, which the game imports but uses nothing of; a type makes the namespace exist.
namespace DG.Tweening
{
    internal static class Placeholder { }
}
