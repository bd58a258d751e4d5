/*
 * Walks an enemy around a closed loop of route points by reusing one TweenPosition for each
 * segment in turn. Each segment gets a Spine animation chosen by its direction. InitialDone reads
 * grid keys from the route objects' names, looks up brick positions in PathController, precomputes
 * the duration of each segment, and starts the first one. TweenOnFinished moves to the next point,
 * wraps around at the end and counts laps, and stops after Frequency laps unless Frequency is 0.
 * While the tween is enabled, PathLighting drops fading light copies along the path. A trigger
 * tagged "Poison" kills the enemy. InitialDone must run before NextAnim or TweenOnFinished, which
 * depend on LocalPosition and Duration.
 */
using UnityEngine;
using System.Collections;

public class EnemyScript : MonoBehaviour
{
    // Animation Key
    private const string Anim_Stand = "stand";
    private const string Anim_Dead = "dead";
    private const string Anim_Back = "walk_back";
    private const string Anim_Front = "walk_front";
    private const string Anim_Right = "walk_right";

    public float Speed;
    public int Frequency;
    public RouteData[] Routes;
    public GameObject PathLight;

    public SkeletonAnimation m_SkeletonAnim;

    private GameObject m_ParentObj;
    private PathController PathController;
    private TweenPosition m_TweenPosition;
    private int m_iRouteIdx;
    private Vector3[] LocalPosition;
    private float[] Duration;
    private BoxCollider m_BoxCollider;
    private Vector3 m_LastPosition;
    private int m_iWalkPathCount;

    private void Awake()
    {
        m_ParentObj = GameObject.Find("PathCollector");
        // Both fields refer to the same PathCollector object, one as the parent for light copies
        // and one for brick lookups.
        PathController = GameObject.Find("PathCollector").GetComponent<PathController>();
        m_TweenPosition = this.GetComponent<TweenPosition>();
        m_iRouteIdx = 0;
        m_iWalkPathCount = 0;
        m_BoxCollider = GetComponent<BoxCollider>();

        if (PathLight != null)
        {
            UITexture mUITexture = PathLight.GetComponent<UITexture>();
            if (mUITexture != null)
            {
                mUITexture.mainTexture = Resources.Load("ingame_enemy_light", typeof(Texture)) as Texture;
            }
        }
    }

    private void InitialDone()
    {
        LocalPosition = new Vector3[Routes.Length];
        Duration = new float[Routes.Length];
        for (int i = 0; i < Routes.Length; i++)
        {
            RouteData route = Routes[i];

            // The key comes from the name after its first four characters: the next character is x
            // and the rest is y, so a remainder of "312" gives x 3 and y 12. A part that fails to
            // parse becomes 0.
            string strPositionName = route.Position.name;
            strPositionName = strPositionName.Substring(4);
            string big = strPositionName.Substring(0, 1);
            string small = strPositionName.Substring(1);
            int x = 0;
            int y = 0;
            int.TryParse(big, out x);
            int.TryParse(small, out y);
            Vector2 key = new Vector2(x, y);
            // If the brick is missing, this point stays at Vector3.zero.
            if (PathController.OMIBrickScript.ContainsKey(key))
            {
                BrickScript mBrickScript = PathController.OMIBrickScript[key];
                LocalPosition[i] = mBrickScript.GetLocalPosition();
            }
            if (i > 0)
            {
                // Duration[i-1] covers the move from point i-1 to point i. It is the distance in
                // brick units times Speed, so Speed is seconds per unit: 2 units at Speed 0.5 take
                // 1 second.
                Duration[i - 1] = Vector3.Distance(LocalPosition[i], LocalPosition[i - 1]) / BrickScript.fUnitLength * Speed;
            }
        }
        if (Routes.Length > 1)
        {
            // This closing segment runs from the last point back to the first. With a single
            // point, Duration[0] stays 0.
            Duration[Routes.Length - 1] = Vector3.Distance(LocalPosition[0], LocalPosition[Routes.Length - 1]) / BrickScript.fUnitLength * Speed;
        }
        if (LocalPosition.Length > 0)
        {
            //初始化
            gameObject.transform.localPosition = LocalPosition[m_iRouteIdx];
            m_TweenPosition.from = LocalPosition[m_iRouteIdx];
            m_TweenPosition.delay = Routes[m_iRouteIdx].WaitTime;
            if (m_iRouteIdx + 1 < LocalPosition.Length)
            {
                m_TweenPosition.to = LocalPosition[m_iRouteIdx + 1];
            }
            else
            {
                m_TweenPosition.to = LocalPosition[0];
            }
            m_TweenPosition.duration = Duration[m_iRouteIdx];

            AnimCanPlayStart mAnimCanPlayStart = GetComponent<AnimCanPlayStart>();
            // If an AnimCanPlayStart component blocks the start, the walk begins only when
            // something calls the public NextAnim.
            if (mAnimCanPlayStart == null || mAnimCanPlayStart.CanPlayStart)
            {
                NextAnim();
            }

            // The trail repeats only while the tween stays enabled.
            if (m_TweenPosition.enabled)
            {
                Invoke("PathLighting", Speed / 3f);
            }
        }
    }

    public void NextAnim()
    {
        m_TweenPosition.from = LocalPosition[m_iRouteIdx];
        m_TweenPosition.delay = Routes[m_iRouteIdx].WaitTime;
        if (m_iRouteIdx + 1 < LocalPosition.Length)
            m_TweenPosition.to = LocalPosition[m_iRouteIdx + 1];
        else
            m_TweenPosition.to = LocalPosition[0];
        m_TweenPosition.duration = Duration[m_iRouteIdx];

        // The direction is captured here, because the facing is chosen only after the wait delay
        // has passed.
        float dx = m_TweenPosition.to.x - m_TweenPosition.from.x;
        float dy = m_TweenPosition.to.y - m_TweenPosition.from.y;

        // The tween is reset so that it restarts from the new from value instead of continuing
        // from its last factor.
        m_TweenPosition.ResetToBeginning();
        m_TweenPosition.PlayForward();

        StartCoroutine(SkeletonAnimationInitial(m_TweenPosition.delay, dx, dy));
    }

    private IEnumerator SkeletonAnimationInitial(float delay, float dx, float dy)
    {
        // The stand pose is shown during the wait only while the enemy is alive, meaning its
        // collider is enabled.
        if (delay > 0f && m_BoxCollider.enabled)
        {
            if (!Anim_Stand.Equals(m_SkeletonAnim.AnimationName))
            {
                m_SkeletonAnim.AnimationName = Anim_Stand;
                m_SkeletonAnim.Reset();
            }
        }

        yield return new WaitForSeconds(delay);

        // The collider check stops a pending walk animation from replacing the dead animation. If
        // |dx| equals |dy|, the vertical branch is used, so a zero-length move plays walk_back.
        if (m_BoxCollider.enabled && Routes.Length > 1 && Speed > 0f)
        {
            if (Mathf.Abs(dx) > Mathf.Abs(dy))
            {
                if (dx < 0f)
                {
                    // Moving left reuses walk_right, mirrored by a -180 degree Y rotation.
                    gameObject.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, -180f, transform.localEulerAngles.z);
                }
                else
                {
                    gameObject.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0f, transform.localEulerAngles.z);
                }

                if (!Anim_Right.Equals(m_SkeletonAnim.AnimationName))
                {
                    m_SkeletonAnim.AnimationName = Anim_Right;
                    m_SkeletonAnim.Reset();
                }
            }
            else
            {
                gameObject.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0f, transform.localEulerAngles.z);
                if (dy < 0f)
                {
                    if (!Anim_Front.Equals(m_SkeletonAnim.AnimationName))
                    {
                        m_SkeletonAnim.AnimationName = Anim_Front;
                        m_SkeletonAnim.Reset();
                    }
                }
                else
                {
                    if (!Anim_Back.Equals(m_SkeletonAnim.AnimationName))
                    {
                        m_SkeletonAnim.AnimationName = Anim_Back;
                        m_SkeletonAnim.Reset();
                    }
                }
            }
        }
    }

    public void TweenOnFinished()
    {
        m_TweenPosition.enabled = true;
        m_iRouteIdx++;
        // After the last point, the index wraps to 0 and one lap is counted. With Frequency 2, the
        // enemy stops on its second return to the first point.
        if (m_iRouteIdx >= LocalPosition.Length)
        {
            m_iRouteIdx = 0;
            m_iWalkPathCount++;
            if (Frequency != 0 && m_iWalkPathCount >= Frequency)
            {
                // Disabling the tween also ends the PathLighting repeat, which checks this flag.
                m_TweenPosition.enabled = false;
                if (!Anim_Stand.Equals(m_SkeletonAnim.AnimationName))
                {
                    m_SkeletonAnim.AnimationName = Anim_Stand;
                    m_SkeletonAnim.Reset();
                }
                return;
            }
        }
        NextAnim();
    }

    public void PathLighting()
    {
        // A light is spawned only once the tween has moved off its start. Each copy takes
        // PathLight's world position under PathCollector and fades over Speed seconds.
        if (m_TweenPosition.tweenFactor > 0f)
        {
            GameObject obj = NGUITools.AddChild(m_ParentObj, PathLight);
            obj.transform.position = PathLight.transform.position;
            TweenAlpha mTweenAlpha = obj.GetComponent<TweenAlpha>();
            if (mTweenAlpha != null)
            {
                mTweenAlpha.duration = Speed;
                mTweenAlpha.enabled = true;
            }
        }

        if (m_TweenPosition.enabled)
        {
            // The light repeats every Speed/3 seconds, so about three lights appear per brick unit
            // travelled.
            Invoke("PathLighting", Speed / 3f);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Poison"))
        {
            // Disabling the tween and collider stops movement and lap handling, and it blocks
            // pending walk animations. Because loop is set to false, dead plays once.
            m_TweenPosition.enabled = false;
            m_BoxCollider.enabled = false;
            gameObject.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0f, transform.localEulerAngles.z);
            if (!Anim_Dead.Equals(m_SkeletonAnim.AnimationName))
            {
                m_SkeletonAnim.AnimationName = Anim_Dead;
                m_SkeletonAnim.loop = false;
                m_SkeletonAnim.Reset();
            }
            CancelInvoke("PathLighting");
        }
    }

    public void LightDisappear(GameObject obj)
    {
        Destroy(obj);
    }

    /// <summary>
    /// Each route point's Position name encodes its grid key, and WaitTime is the delay before the
    /// enemy leaves that point.
    /// </summary>
    [System.Serializable]
    public class RouteData
    {
        public GameObject Position;
        public float WaitTime;
    }
}
