/*
 * Builds and animates one dialogue entry: a speech balloon with text, plus a face icon and speaker
 * name unless the balloon is an Etc kind. Create lays out and sizes the entry from one master row,
 * and Close hides it. Show later activates it, plays a sound and queues a short chain of
 * animations, which the component's Update plays one after another. The geometry getters let the
 * scene stack entries and work out how far to scroll, and OnSkipAnim jumps the current animation
 * to its end. The animations are nested types, driven either by a rate from 0 to 1 or, for shout
 * balloons, by a damped swing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class StoryTalkIconAndBalloon : TalkLineBase
{
    /// <summary>
    /// Height added to an Etc balloon for each text row beyond two.
    /// </summary>
    private const float CONST_LINE_SIZE = 32f;

    /// <summary>
    /// Values match balloon_cd in master data; each of the four styles has an S and an L variant,
    /// and the size used depends on the row count, not on which variant the data names.
    /// </summary>
    private enum eBalloonKind
    {
        NormalS = 0,
        HeartlineS = 1,
        ShoutS = 2,
        EtcS = 3,
        NormalL = 4,
        HeartlineL = 5,
        ShoutL = 6,
        EtcL = 7,
    }

    [SerializeField]
    private GameObject m_FaceIconRoot;

    [SerializeField]
    private UISprite m_FaceIconImage;

    [SerializeField]
    private GameObject m_BalloonRoot;

    [SerializeField]
    private UISprite m_BalloonImage;

    [SerializeField]
    private UILabel m_TextLabel;

    [SerializeField]
    private UILabel m_CharNameLabel;

    private eBalloonKind m_Kind;

    /// <summary>
    /// Seconds the scene waits before showing this entry, taken from next_appear_time.
    /// </summary>
    private float m_DispTime;

    /// <summary>
    /// Animation now playing, or null when idle.
    /// </summary>
    private IAnimation m_Animation;

    /// <summary>
    /// Pending animations, started in order by NextAnimation.
    /// </summary>
    private Queue<IAnimation> m_AnimationQueue = new Queue<IAnimation>();

    public void Create(Data_story_getList_main data, UIAtlas faceIconAtlas)
    {
        m_DispTime = data.next_appear_time;

        SetText(data.talk_text);

        Vector2 textSize = m_TextLabel.relativeSize;

        // The label's relative height is used as a row count: two rows or fewer pick the S
        // variant, three or more pick L. A balloon_cd outside 0–7 matches no case and leaves
        // m_Kind at its default, NormalS.
        int row = (int)textSize.y;
        switch ((eBalloonKind)data.balloon_cd)
        {
            case eBalloonKind.NormalS:
            case eBalloonKind.NormalL:
                m_Kind = row <= 2 ? eBalloonKind.NormalS : eBalloonKind.NormalL;
                break;
            case eBalloonKind.HeartlineS:
            case eBalloonKind.HeartlineL:
                m_Kind = row <= 2 ? eBalloonKind.HeartlineS : eBalloonKind.HeartlineL;
                break;
            case eBalloonKind.ShoutS:
            case eBalloonKind.ShoutL:
                m_Kind = row <= 2 ? eBalloonKind.ShoutS : eBalloonKind.ShoutL;
                break;
            case eBalloonKind.EtcS:
            case eBalloonKind.EtcL:
                m_Kind = row <= 2 ? eBalloonKind.EtcS : eBalloonKind.EtcL;
                break;
        }
        m_BalloonImage.spriteName = GetBalloonBGSpriteName();

        // The layout below reads the balloon sprite's localScale as its size.
        m_BalloonImage.MakePixelPerfect();
        if (m_Kind == eBalloonKind.EtcS || m_Kind == eBalloonKind.EtcL)
        {
            m_BalloonImage.type = UISprite.Type.Sliced;
            Vector3 localScale = m_BalloonImage.transform.localScale;
            // The sliced Etc sprite grows by 32 for each row beyond two, so 5 rows add 96.
            if (row >= 3)
            {
                localScale.y += (row - 2) * CONST_LINE_SIZE;
                m_BalloonImage.transform.localScale = localScale;
            }
            // The scale vector is reused as an offset: x and z become 0 and y becomes minus half
            // the height, which hangs the balloon root below the entry origin, centered.
            localScale.y = -localScale.y / 2;
            localScale.x = localScale.z = 0;

            m_TextLabel.pivot = UIWidget.Pivot.Center;
            m_TextLabel.transform.localPosition = new Vector3(0, m_TextLabel.transform.localPosition.y, m_TextLabel.transform.localPosition.z);

            m_BalloonRoot.transform.localPosition = localScale;

            m_CharNameLabel.gameObject.SetActive(false);
            m_CharNameLabel.transform.localScale = Vector3.zero;
            // The hidden name label lands a full balloon height below the origin with zero scale,
            // so GetBottom resolves to the balloon's lower edge.
            m_CharNameLabel.transform.localPosition = m_BalloonRoot.transform.localPosition + localScale;

            m_FaceIconRoot.SetActive(false);
            SetupTextBalloonColor(data.face_cd);
        }
        else
        {
            m_FaceIconImage.atlas = faceIconAtlas;
            // The face sprite name is built from char_id and face_cd.
            m_FaceIconImage.spriteName = "char" + data.char_id + "_500" + (int)data.face_cd;

            // pos_cd 0 puts the icon on the left at -250 and shifts the balloon 45 to the right;
            // any other value mirrors both with a 180° turn about Y.
            int side = data.pos_cd;
            m_BalloonRoot.transform.localPosition = new Vector3(side == 0 ? 45 : -45, -m_BalloonImage.transform.localScale.y / 2, 0);
            m_BalloonImage.transform.localRotation = Quaternion.Euler(0, side == 0 ? 0 : 180, 0);

            float xyOffset = 80;
            Vector3 textPos = m_TextLabel.transform.localPosition;
            if (side == 0)
            {
                // Text starts 80 in from the balloon's left edge, or on the mirrored side ends 80
                // in from its right edge. Example: balloon width 500 on side 0 gives x -170.
                textPos.x = xyOffset - m_BalloonImage.transform.localScale.x / 2;
            }
            else
            {
                textPos.x = m_BalloonImage.transform.localScale.x / 2 - xyOffset - m_TextLabel.lineWidth;
            }
            m_TextLabel.transform.localPosition = textPos;
            SetupTextBalloonColor(data.face_cd);

            Vector3 localPos = m_FaceIconRoot.transform.localPosition;
            localPos.x = side == 0 ? -250 : 250;
            // Needs m_Kind to be set already, because the offset depends on the balloon kind.
            localPos.y = -GetFaceIconOffsetY();
            m_FaceIconRoot.transform.localPosition = localPos;
            m_FaceIconRoot.transform.localRotation = Quaternion.Euler(0, side == 0 ? 0 : 180, 0);

            m_CharNameLabel.text = data.char_name;
            // The name label sits half an icon height plus 8 below the icon's center; its position
            // and scale define GetBottom.
            localPos.y -= m_FaceIconImage.transform.localScale.y / 2 + 8;
            m_CharNameLabel.transform.localPosition = localPos;
        }
    }

    private string GetBalloonBGSpriteName()
    {
        switch (m_Kind)
        {
            case eBalloonKind.NormalS:
                return "story010_0001";
            case eBalloonKind.NormalL:
                return "story010_0002";
            case eBalloonKind.HeartlineS:
                return "story012_0001";
            case eBalloonKind.HeartlineL:
                return "story012_0002";
            case eBalloonKind.ShoutS:
                return "story011_0001";
            case eBalloonKind.ShoutL:
                return "story011_0002";
            default:
                return "story050_0001";
        }
    }

    /// <summary>
    /// For Normal and Heartline, the icon's bottom lines up with the balloon's bottom; for Shout,
    /// the icon centers on the balloon. Example: balloon 120 and icon 100 give 70, which puts the
    /// icon's bottom at -120.
    /// </summary>
    private float GetFaceIconOffsetY()
    {
        switch (m_Kind)
        {
            case eBalloonKind.NormalS:
            case eBalloonKind.HeartlineS:
            case eBalloonKind.NormalL:
            case eBalloonKind.HeartlineL:
                return m_BalloonImage.transform.localScale.y - m_FaceIconImage.transform.localScale.y / 2;
            case eBalloonKind.ShoutS:
            case eBalloonKind.ShoutL:
                return m_BalloonImage.transform.localScale.y / 2;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Etc text is white with an outline; other kinds are colored by face, and unlisted faces use
    /// the Normal color.
    /// </summary>
    private void SetupTextBalloonColor(Data_story_getList_main.eFace face)
    {
        if (m_Kind == eBalloonKind.EtcS || m_Kind == eBalloonKind.EtcL)
        {
            m_TextLabel.effectStyle = UILabel.Effect.Outline;
            m_TextLabel.color = Color.white;
            m_TextLabel.effectColor = new Color32(47, 97, 159, 255);
        }
        else
        {
            switch (face)
            {
                case Data_story_getList_main.eFace.Ikari:
                    m_TextLabel.color = new Color32(238, 71, 110, 255);
                    break;
                case Data_story_getList_main.eFace.Kanashimi:
                    m_TextLabel.color = new Color32(27, 144, 205, 255);
                    break;
                case Data_story_getList_main.eFace.Normal:
                default:
                    m_TextLabel.color = new Color32(90, 93, 107, 255);
                    break;
            }
        }
    }

    private void SetText(string text)
    {
        m_TextLabel.text = text;
    }

    /// <summary>
    /// The entry's origin is its top, and all its content is laid out below it.
    /// </summary>
    public override float GetTop()
    {
        return this.transform.localPosition.y;
    }

    /// <summary>
    /// The origin plus the name label's lower edge, which is its center minus half its scale
    /// height.
    /// </summary>
    public override float GetBottom()
    {
        return this.transform.localPosition.y + (m_CharNameLabel.transform.localPosition.y - m_CharNameLabel.transform.localScale.y / 2);
    }

    public override float GetDispTime()
    {
        return m_DispTime;
    }

    public override float GetHeight()
    {
        return GetTop() - GetBottom();
    }

    /// <summary>
    /// Non-Etc kinds first wait 0.4 s with the icon and name already visible, so the balloon
    /// appears after the face; then one entrance animation runs per style, and each entrance
    /// activates the balloon root when it starts.
    /// </summary>
    public override void Show()
    {
        gameObject.SetActive(true);

        SoundManager.PlaySE(SoundManager.eSeResource.Talk);
        switch (m_Kind)
        {
            case eBalloonKind.EtcS:
            case eBalloonKind.EtcL:
                m_FaceIconRoot.SetActive(false);
                m_CharNameLabel.gameObject.SetActive(false);
                break;
            default:
                m_AnimationQueue.Enqueue(new AnimWait(0.4f));
                m_FaceIconRoot.SetActive(true);
                m_CharNameLabel.gameObject.SetActive(true);
                break;
        }
        switch (m_Kind)
        {
            case eBalloonKind.HeartlineS:
            case eBalloonKind.HeartlineL:
                m_AnimationQueue.Enqueue(new AnimAlpha(this, 0.5f));
                break;
            case eBalloonKind.ShoutS:
            case eBalloonKind.ShoutL:
                m_AnimationQueue.Enqueue(new AnimRotation(this));
                break;
            case eBalloonKind.NormalS:
            case eBalloonKind.NormalL:
                m_AnimationQueue.Enqueue(new AnimScaleY(this, 0.125f));
                break;
            default:
                m_AnimationQueue.Enqueue(new AnimScaleX(this, 0.2f));
                break;
        }

        NextAnimation();
    }

    /// <summary>
    /// Called when the current animation ends or is skipped; an empty queue leaves m_Animation
    /// null, so Update does nothing.
    /// </summary>
    private void NextAnimation()
    {
        if (m_AnimationQueue.Count > 0)
        {
            m_Animation = m_AnimationQueue.Dequeue();
            m_Animation.Play();
        }
        else
        {
            m_Animation = null;
        }
    }

    /// <summary>
    /// Clears pending animations so a closed entry cannot continue its chain.
    /// </summary>
    public override void Close()
    {
        m_AnimationQueue.Clear();
        m_Animation = null;
        m_FaceIconRoot.SetActive(false);
        m_BalloonRoot.SetActive(false);
        m_CharNameLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finishes only the current animation and starts the next queued one at once, so a skip during
    /// the 0.4 s wait begins the entrance rather than finishing it.
    /// </summary>
    public override void OnSkipAnim()
    {
        if (m_Animation != null)
        {
            m_Animation.Skip();
            NextAnimation();
        }
    }

    /// <summary>
    /// A finished animation is replaced in the same frame it ends.
    /// </summary>
    private void Update()
    {
        if (m_Animation != null)
        {
            m_Animation.Update(Time.deltaTime);
            if (!m_Animation.isPlaying)
            {
                NextAnimation();
            }
        }
    }

    private interface IAnimation
    {
        bool isPlaying { get; }

        void Play();

        void Update(float deltaTime);

        void Skip();
    }

    /// <summary>
    /// Turns elapsed time into a rate rising from 0 to 1 over execSeconds and passes it to
    /// UpdateRate; a duration of zero or less applies the final state at once and never counts as
    /// playing.
    /// </summary>
    private abstract class TimeBaseAnimation : IAnimation
    {
        public TimeBaseAnimation(float execSeconds)
        {
            isPlaying = false;
            m_InitSeconds = execSeconds;
        }

        public bool isPlaying { get; private set; }

        public virtual void Play()
        {
            if (m_InitSeconds <= 0)
            {
                UpdateRate(1);
            }
            else
            {
                isPlaying = true;
                m_CountDownSeconds = m_InitSeconds;
                UpdateRate(0);
            }
        }

        public void Update(float deltaSeconds)
        {
            if (isPlaying)
            {
                m_CountDownSeconds -= deltaSeconds;
                if (m_CountDownSeconds <= 0)
                {
                    isPlaying = false;
                    UpdateRate(1);
                }
                else
                {
                    // Example: a 0.5 s animation with 0.2 s left gives rate 0.6.
                    UpdateRate(1 - (m_CountDownSeconds / m_InitSeconds));
                }
            }
        }

        public virtual void Skip()
        {
            if (isPlaying)
            {
                isPlaying = false;
                m_CountDownSeconds = 0;
                UpdateRate(1);
            }
        }

        protected abstract void UpdateRate(float rate);

        private float m_CountDownSeconds;

        private float m_InitSeconds;
    }

    /// <summary>
    /// An animation that is never playing and changes nothing.
    /// </summary>
    private class AnimNone : IAnimation
    {
        public bool isPlaying { get { return false; } }

        public void Play() { }

        public void Update(float deltaSeconds) { }

        public void Skip() { }
    }

    /// <summary>
    /// Fades the balloon sprite and the text from transparent to opaque.
    /// </summary>
    private class AnimAlpha : TimeBaseAnimation
    {
        public AnimAlpha(StoryTalkIconAndBalloon iconAndBalloon, float dispSeconds)
            : base(dispSeconds)
        {
            m_BalloonRoot = iconAndBalloon.m_BalloonRoot;
            m_Widgets = new UIWidget[] { iconAndBalloon.m_BalloonImage, iconAndBalloon.m_TextLabel };
        }

        public override void Play()
        {
            m_BalloonRoot.SetActive(true);
            base.Play();
        }

        protected override void UpdateRate(float rate)
        {
            foreach (var widget in m_Widgets)
            {
                widget.alpha = rate;
            }
        }

        private GameObject m_BalloonRoot;

        private UIWidget[] m_Widgets;
    }

    private class AnimScaleY : TimeBaseAnimation
    {
        public AnimScaleY(StoryTalkIconAndBalloon iconAndBalloon, float dispSeconds)
            : base(dispSeconds)
        {
            m_BalloonRoot = iconAndBalloon.m_BalloonRoot;
            m_Transform = iconAndBalloon.m_BalloonRoot.transform;
        }

        public override void Play()
        {
            m_BalloonRoot.SetActive(true);
            base.Play();
        }

        /// <summary>
        /// Grows the balloon root vertically from 0 to 1, setting x and z to 1 as it goes.
        /// </summary>
        protected override void UpdateRate(float rate)
        {
            m_Transform.localScale = new Vector3(1, rate, 1);
        }

        private GameObject m_BalloonRoot;

        private Transform m_Transform;
    }

    private class AnimScaleX : TimeBaseAnimation
    {
        public AnimScaleX(StoryTalkIconAndBalloon iconAndBalloon, float dispSeconds)
            : base(dispSeconds)
        {
            m_BalloonRoot = iconAndBalloon.m_BalloonRoot;
            m_Transform = iconAndBalloon.m_BalloonRoot.transform;
        }

        public override void Play()
        {
            m_BalloonRoot.SetActive(true);
            base.Play();
        }

        /// <summary>
        /// Grows the balloon root horizontally from 0 to 1, setting y and z to 1 as it goes.
        /// </summary>
        protected override void UpdateRate(float rate)
        {
            m_Transform.localScale = new Vector3(rate, 1, 1);
        }

        private GameObject m_BalloonRoot;

        private Transform m_Transform;
    }

    /// <summary>
    /// Frame-based rather than time-based, and it tilts the balloon image rather than the root. The
    /// angle starts at 7°, and each Update flips its sign and scales it by 0.9 (7, -6.3, 5.67 and
    /// so on) until it is within 0.1 of zero, which takes about 41 updates.
    /// </summary>
    private class AnimRotation : IAnimation
    {
        public AnimRotation(StoryTalkIconAndBalloon iconAndBalloon)
        {
            isPlaying = false;
            m_BalloonRoot = iconAndBalloon.m_BalloonRoot;
            m_Transform = iconAndBalloon.m_BalloonImage.transform;
        }

        public bool isPlaying { get; private set; }

        public virtual void Play()
        {
            m_BalloonRoot.SetActive(true);
            m_RotationZ = 7;
            UpdateView();
            isPlaying = true;
        }

        public void Update(float deltaTime)
        {
            if (isPlaying)
            {
                m_RotationZ *= -0.9f;
                if (m_RotationZ <= 0.1f && m_RotationZ >= -0.1f)
                {
                    m_RotationZ = 0;
                    isPlaying = false;
                }
                UpdateView();
            }
        }

        public void Skip()
        {
            if (isPlaying)
            {
                m_RotationZ = 0;
                UpdateView();
                isPlaying = false;
            }
        }

        private void UpdateView()
        {
            Vector3 euler = m_Transform.localEulerAngles;
            euler.z = m_RotationZ;
            m_Transform.localEulerAngles = euler;
        }

        private GameObject m_BalloonRoot;

        private Transform m_Transform;

        private float m_RotationZ;
    }

    /// <summary>
    /// A pure delay: the rate is ignored, so only the duration matters.
    /// </summary>
    private class AnimWait : TimeBaseAnimation
    {
        public AnimWait(float waitSeconds)
            : base(waitSeconds) { }

        protected override void UpdateRate(float rate) { }
    }
}
