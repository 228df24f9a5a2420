/*
 * Drives one character sprite on the board. Callers set its atlas image, facing, depth and Z
 * rotation, choose a clip name and then loop that clip. The pause interface passes pause in and
 * pause out to a PauseableAnimation, built around the same Animation the first time either is
 * called.
 */
using UnityEngine;

/// <summary>
/// 盤の背景で動くキャラクター
/// </summary>
public class DralaVanCharacter : MonoBehaviour, DralaVanPaz.IPauseable
{
    [SerializeField]
    private UISprite sprite;
    [SerializeField]
    private Animation anim;

    /// <summary>
    /// Clip played when SetAnim has never been called.
    /// </summary>
    private string animName = "Stay";
    private DralaVanPaz.PauseableAnimation pauseable;

    /// <summary>
    /// Unity's overloaded == makes a destroyed component compare equal to null, so this turns true
    /// once the character is destroyed.
    /// </summary>
    public bool IsRemoveEvent()
    {
        return (this == null);
    }

    public void OnPauseIn()
    {
        Pauseable().OnPauseIn();
    }

    public void OnPauseOut()
    {
        Pauseable().OnPauseOut();
    }

    /// <summary>
    /// Built on first use and reused after that, so pause in and pause out always act on one
    /// wrapper.
    /// </summary>
    DralaVanPaz.PauseableAnimation Pauseable()
    {
        if (pauseable == null)
        {
            pauseable = new DralaVanPaz.PauseableAnimation(anim);
        }
        return pauseable;
    }

    public void SetImage(UIAtlas atlas, string imageName, bool xReverse, int depth)
    {
        sprite.atlas = atlas;
        sprite.spriteName = imageName;
        sprite.depth = depth;
        Vector3 scale = sprite.transform.localScale;
        // Only the sign of x changes and its size is kept, so repeated calls never flip twice:
        // xReverse true gives a negative x scale, false a positive one.
        scale.x = Mathf.Abs(scale.x) * (xReverse ? -1f : 1f);
        sprite.transform.localScale = scale;
    }

    public void SetRotZ(float rotZ)
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, rotZ);
    }

    /// <summary>
    /// PlayAnimで再生するアニメーションを決める
    /// </summary>
    public void SetAnim(string name)
    {
        animName = name;
    }

    public void PlayAnim()
    {
        // Looping is forced on each play, whatever the clip's own wrap mode is.
        anim.wrapMode = WrapMode.Loop;
        anim.Play(animName);
    }

    public void EndAnim()
    {
        anim.Stop();
    }
}
