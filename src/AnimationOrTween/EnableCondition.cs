/*
 * Two enable conditions: DoNothing is zero and EnableThenPlay is one.
 */
namespace AnimationOrTween
{
public enum EnableCondition
{
    DoNothing,
	EnableThenPlay,
}
}
