/*
 * Scrolls a background root left by moveWidth over moveTime on each StartMove call, while
 * Initialize stops any scroll still running and puts the root back at the origin.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ステージ背景（食べ物が替わるたびに横へ流れる）
/// </summary>
public class DralaVanBackGround : MonoBehaviour
{
    [SerializeField]
    private Transform scrollRoot;
    [SerializeField]
    private float moveWidth = 640f;
    [SerializeField]
    private float moveTime = 1.0f;

    public void Initialize()
    {
        StopAllCoroutines();
        scrollRoot.localPosition = Vector3.zero;
    }

    public void StartMove()
    {
        StartCoroutine(MoveCoroutine());
    }

    IEnumerator MoveCoroutine()
    {
        // Example: from x 0 with moveWidth 640, end is x -640, and the modulo after the lerp
        // brings it back to 0.
        Vector3 start = scrollRoot.localPosition;
        Vector3 end = start - new Vector3(moveWidth, 0f, 0f);
        yield return StartCoroutine(Piyo.Coroutine.RateTime<int>(0, moveTime, (rate) =>
        {
            scrollRoot.localPosition = Vector3.Lerp(start, end, rate);
        }));
        // 背景は2枚続きなので1枚分流れたら戻す
        scrollRoot.localPosition = new Vector3(end.x % moveWidth, end.y, end.z);
    }
}
