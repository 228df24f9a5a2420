/*
 * Shows a six-page how-to-play window that slides pages between the left, centre and right
 * anchors. Init must run first: it centres page 0, hides the other pages at the right anchor and
 * stores three optional callbacks. ButtonNext and ButtonPrev start coroutines that slide the
 * current page out, change current and slide the new page in. touchGardCollider stays enabled
 * during a slide, and a flag for each direction drops repeat presses until that slide ends. Open
 * and Close play Popup_In and Popup_Out and call a callback when they end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HowToPlay : MonoBehaviour
{
    [SerializeField]
    private GameObject[] win = new GameObject[PAGE_MAX];
    [SerializeField]
    private Animation[] anim = new Animation[PAGE_MAX];
    [SerializeField]
    private Transform Anchor_L;
    [SerializeField]
    private Transform Anchor_C;
    [SerializeField]
    private Transform Anchor_R;

    [SerializeField]
    private GameObject arrow_L;
    [SerializeField]
    private GameObject arrow_R;

    [SerializeField]
    private UISprite[] pageSprites = new UISprite[PAGE_MAX];

    [SerializeField]
    private BoxCollider touchGardCollider;

    /// <summary>
    /// Index of the page shown, from 0 to PAGE_MAX - 1, used with win, anim and pageSprites.
    /// </summary>
    private int current;

    /// <summary>
    /// Init and the page coroutines index win and pageSprites up to this count, so each serialized
    /// array needs at least six entries.
    /// </summary>
    private const int PAGE_MAX = 6;
    /// <summary>
    /// speed and thresh are passed unchanged to JalveTo.MoveActionCoroutine for every slide.
    /// </summary>
    private const float speed = 3f;
    private const float thresh = 1f;

    /// <summary>
    /// lastPageCallBack runs on reaching the last page, noneLastPageCallBack on leaving it
    /// backwards, and backButtonCallBack on the close button.
    /// </summary>
    private System.Action lastPageCallBack;
    private System.Action noneLastPageCallBack;
    private System.Action backButtonCallBack;

    public void Init(System.Action lastPage = null, System.Action noneLastPage = null, System.Action backButton = null)
    {
        lastPageCallBack = lastPage;
        noneLastPageCallBack = noneLastPage;
        backButtonCallBack = backButton;

        current = 0;
        win[0].transform.localPosition = Anchor_C.localPosition;
        pageSprites[0].alpha = 1f;
        win[0].SetActive(true);
        for (int i = 1; i < PAGE_MAX; i++)
        {
            win[i].transform.localPosition = Anchor_R.localPosition;
            // Resets the children of each hidden page's first child to unit scale and makes them
            // active.
            foreach (Transform trChild in win[i].transform.GetChild(0))
            {
                trChild.localScale = new Vector3( 1f, 1f, 1f);
                trChild.gameObject.SetActive(true);
            }
            pageSprites[i].alpha = 0f;
            win[i].SetActive(false);
        }
        arrow_L.SetActive(false);
        arrow_R.SetActive(true);

        // The guard collider stays enabled after Init until OpenAnime or a page change finishes
        // and turns it off.
        touchGardCollider.enabled = true;
    }

    IEnumerator ChangeNext()
    {
        touchGardCollider.enabled = true;
        yield return StartCoroutine(JalveTo.MoveActionCoroutine(win[current], Anchor_L.localPosition, speed, thresh));
        pageSprites[current].alpha = 0f;
        win[current].SetActive(false);
        ++current;
        // 5 is the last index when PAGE_MAX is 6. Moving from page 4 to page 5 hides the right
        // arrow and calls lastPageCallBack before the new page slides in.
        if (current == 5)
        {
            arrow_R.SetActive(false);
            if (lastPageCallBack != null){
                lastPageCallBack();
            }
        }
        arrow_L.SetActive(true);
        win[current].SetActive(true);
        pageSprites[current].alpha = 1f;

        // isPushedButtonNext is cleared only after the new page is centred, so ButtonNext cannot
        // start a second slide that overlaps this one.
        yield return StartCoroutine(JalveTo.MoveActionCoroutine(win[current], Anchor_C.localPosition, speed, thresh));
        touchGardCollider.enabled = false;
        isPushedButtonNext = false;
    }

    IEnumerator ChangePrev()
    {
        touchGardCollider.enabled = true;
        yield return StartCoroutine(JalveTo.MoveActionCoroutine(win[current], Anchor_R.localPosition, speed, thresh));
        pageSprites[current].alpha = 0f;
        win[current].SetActive(false);
        // This is checked before current drops, so it fires only when leaving page 5.
        if (current == 5 && noneLastPageCallBack != null)
        {
            noneLastPageCallBack();
        }
        --current;
        // Reaching page 0 hides the left arrow. The right arrow is always shown, since a later
        // page exists.
        if (0 >= current)
        {
            arrow_L.SetActive(false);
        }
        arrow_R.SetActive(true);
        win[current].SetActive(true);
        pageSprites[current].alpha = 1f;

        yield return StartCoroutine(JalveTo.MoveActionCoroutine(win[current], Anchor_C.localPosition, speed, thresh));
        touchGardCollider.enabled = false;
        isPushedButtonPrev = false;
    }

    private bool isPushedButtonNext = false;
    private void ButtonNext()
    {
        if(isPushedButtonNext){
            return;
        }

        isPushedButtonNext = true;

        SoundManager.PlaySE(SoundManager.eSeResource.Select);
        // A change starts only when the current page's Popup_Out is not playing, so it does not
        // overlap a Close.
        if (!anim[current].IsPlaying("Popup_Out"))
        {
            StartCoroutine("ChangeNext");
        }
    }

    private bool isPushedButtonPrev = false;
    private void ButtonPrev()
    {
        if(isPushedButtonPrev){
            return;
        }

        isPushedButtonPrev = true;

        SoundManager.PlaySE(SoundManager.eSeResource.Select);
        if (!anim[current].IsPlaying("Popup_Out"))
        {
            StartCoroutine("ChangePrev");
        }
    }

    private void ButtonClose()
    {
        if (backButtonCallBack != null)
        {
            backButtonCallBack();
        }
    }

    // ポップアップ出現
    public YieldInstruction Open(System.Action callBack = null)
    {
        // Returns the coroutine so a caller can yield on it and wait for the opening animation to
        // end.
        return StartCoroutine(OpenAnime(callBack));
    }

    // ポップアップ出現
    private IEnumerator OpenAnime(System.Action callBack = null)
    {
        touchGardCollider.enabled = true;

        // ポップアップ出現
        anim[0].Play("Popup_In");
        // Polls once per frame until the animation ends, with the guard collider enabled the whole
        // time.
        while (anim[0].isPlaying)
        {
            yield return null;
        }

        touchGardCollider.enabled = false;

        if (callBack != null)
        {
            callBack();
        }
    }

    // ポップアップ退場
    public YieldInstruction Close(System.Action callBack = null)
    {
        return StartCoroutine(CloseAnime(callBack));
    }

    // ポップアップ退場
    private IEnumerator CloseAnime(System.Action callBack = null)
    {
        touchGardCollider.enabled = true;

        // ポップアップ退場
        anim[current].Play("Popup_Out");
        // Close animates the page shown now, while Open always animates page 0.
        while (anim[current].isPlaying)
        {
            yield return null;
        }

        touchGardCollider.enabled = false;

        if (callBack != null)
        {
            callBack();
        }
    }
}
