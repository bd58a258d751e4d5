/*
 * Runs five item effects, ids ef001 to ef005, which fire either when their button is tapped or
 * when the player walks into the item. After Awake the object is in button mode; SetUpData
 * switches it into pickup mode by recording the id, clearing m_bCanTouch and hiding the button, so
 * the tap handlers return early and only OnTriggerEnter fires effects. Each effect finds its
 * target by scene object name (GameWorld, TimeBar or Omi) and silently does nothing if that object
 * or component is absent. Tap handlers also record their id in DataManager's used-tools list and
 * dim the button.
 */
using UnityEngine;

public class EffectScript : MonoBehaviour
{
    public GameObject Button;
    private BoxCollider m_BoxCollider;
    private UISprite m_Sprite;
    private UIButton m_Button;
    /// <summary>
    /// True means button mode (taps work, triggers are ignored); false means pickup mode (triggers
    /// work, taps are ignored). The two paths never both run.
    /// </summary>
    private bool m_bCanTouch;
    /// <summary>
    /// Read only in OnTriggerEnter, which acts only when m_bCanTouch is false; only SetUpData
    /// clears that flag, and it sets this id at the same time.
    /// </summary>
    private string m_strId;
    private AudioSource m_AudioSource;

    /// <summary>
    /// These statics are shared by every instance, so changing one alters all items. Pause and
    /// costume values are seconds; the transport, poison and jump values are path cells.
    /// </summary>
    public static float m_fPauseTime = 5f;			// 道具時間暫停5秒 [倒數5秒]
    public static float m_fFakeTime = 5f;			// 道具換裝扮演5秒 [倒數5秒]
    public static int m_iTransPortPath = 5;			// 道具瞬間移動行經5格 [倒數5格]
    public static int m_iPoisonPath = 5;			// 道具毒霧行經5格 [倒數5格]
    public static int m_iJumpPath = 2;				// 道具跳躍2格 [倒數2格]

    private void Awake()
    {
        m_bCanTouch = true;
        m_Button = Button.GetComponent<UIButton>();
        m_BoxCollider = GetComponent<BoxCollider>();
        m_Sprite = GetComponent<UISprite>();
        m_AudioSource = GetComponent<AudioSource>();
    }

    public void SetUpData(string id, bool sizeNeedAdjust)
    {
        m_strId = id;
        // Enlarges the sprite to 600x600 for pickups that need it; this is skipped when there is
        // no UISprite.
        if (sizeNeedAdjust && m_Sprite != null)
        {
            m_Sprite.width = 600;
            m_Sprite.height = 600;
        }
        m_bCanTouch = false;

        // Hides the tap button because in pickup mode the effect comes from walking into the item.
        Button.SetActive(false);
    }

    public void SetCanClick(bool canClick)
    {
        // The collider is turned off whether or not clicking is allowed, so an item set up this
        // way no longer receives trigger contacts; UIButton.isEnabled alone decides whether taps
        // work.
        m_BoxCollider.enabled = false;
        m_Button.isEnabled = canClick;
        if (!canClick)
        {
            // Uses the same 0.7 alpha that marks a spent item, so the item looks unavailable.
            m_Sprite.alpha = 0.7f;
        }
    }

    // 點選效果-暫停時間
    public void Ef001OnClick()
    {
        // Taps count only while the game state is GAME_START and only in button mode.
        if (!GameController.m_eGameState.Equals(GameController.GameState.GAME_START)) return;
        if (!m_bCanTouch) return;
        // The Contains check keeps each id listed once, even when the same tool is used again.
        if (!DataManager.GetInstance().m_UseTools.Contains("ef001"))
        {
            DataManager.GetInstance().m_UseTools.Add("ef001");
        }
        Effect01();

        // Dims and disables the button so each button fires its effect only once.
        if (m_Button != null)
        {
            m_Sprite.alpha = 0.7f;
            m_Button.isEnabled = false;
        }

        // Only the tap path of ef001 also calls GameController.EffectStopTime; walking into an
        // ef001 pickup calls Effect01 alone.
        GameObject obj = GameObject.Find("GameWorld");
        if (obj != null)
        {
            GameController mGameController = obj.GetComponent<GameController>();
            if (mGameController != null)
            {
                mGameController.EffectStopTime();
            }
        }
    }

    private void Effect01()
    {
        GameObject obj = GameObject.Find("TimeBar");
        if (obj != null)
        {
            TimeController mTimeController = obj.GetComponent<TimeController>();
            if (mTimeController != null)
            {
                // The sound plays only when a clip source exists and sound is on; the timer is
                // stopped either way.
                if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
                {
                    m_AudioSource.Play();
                }
                // With the default m_fPauseTime, the time bar stops for 5 seconds.
                mTimeController.TimeStop(m_fPauseTime);
            }
        }
    }

    // 點選效果-換裝扮演
    public void Ef002OnClick()
    {
        if (!GameController.m_eGameState.Equals(GameController.GameState.GAME_START)) return;
        if (!m_bCanTouch) return;
        if (!DataManager.GetInstance().m_UseTools.Contains("ef002"))
        {
            DataManager.GetInstance().m_UseTools.Add("ef002");
        }
        Effect02();

        if (m_Button != null)
        {
            m_Sprite.alpha = 0.7f;
            m_Button.isEnabled = false;
        }
    }

    private void Effect02()
    {
        GameObject obj = GameObject.Find("Omi");
        if (obj != null)
        {
            OMIController mOMIController = obj.GetComponent<OMIController>();
            if (mOMIController != null)
            {
                // Takes one object tagged EnemyImage and passes its name as the outfit to wear for
                // m_fFakeTime seconds; if no such object exists, no outfit change happens.
                GameObject enemyObj = GameObject.FindGameObjectWithTag("EnemyImage");
                if (enemyObj != null)
                {
                    mOMIController.ChangeOutfit(enemyObj.name, m_fFakeTime);
                }
            }
        }
    }

    // 點選效果-瞬間移動
    public void Ef003OnClick()
    {
        if (!GameController.m_eGameState.Equals(GameController.GameState.GAME_START)) return;
        if (!m_bCanTouch) return;
        if (!DataManager.GetInstance().m_UseTools.Contains("ef003"))
        {
            DataManager.GetInstance().m_UseTools.Add("ef003");
        }
        Effect03();

        if (m_Button != null)
        {
            m_Sprite.alpha = 0.7f;
            m_Button.isEnabled = false;
        }
    }

    private void Effect03()
    {
        GameObject obj = GameObject.Find("GameWorld");
        if (obj != null)
        {
            GameController mGameController = obj.GetComponent<GameController>();
            if (mGameController != null)
            {
                // By default the player is transported along 5 path cells.
                mGameController.TransPort(m_iTransPortPath);
            }
        }
    }

    // 點選效果-毒藥
    public void Ef004OnClick()
    {
        if (!GameController.m_eGameState.Equals(GameController.GameState.GAME_START)) return;
        if (!m_bCanTouch) return;
        if (!DataManager.GetInstance().m_UseTools.Contains("ef004"))
        {
            DataManager.GetInstance().m_UseTools.Add("ef004");
        }
        Effect04();

        if (m_Button != null)
        {
            m_Sprite.alpha = 0.7f;
            m_Button.isEnabled = false;
        }
    }

    private void Effect04()
    {
        GameObject obj = GameObject.Find("GameWorld");
        if (obj != null)
        {
            GameController mGameController = obj.GetComponent<GameController>();
            if (mGameController != null)
            {
                // Plays the sound before poison is applied; the poison covers m_iPoisonPath cells,
                // 5 by default.
                if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
                {
                    m_AudioSource.Play();
                }
                mGameController.Poison(m_iPoisonPath);
            }
        }
    }

    // 點選效果-跳到下一站
    public void Ef005OnClick()
    {
        if (!GameController.m_eGameState.Equals(GameController.GameState.GAME_START)) return;
        if (!m_bCanTouch) return;
        if (!DataManager.GetInstance().m_UseTools.Contains("ef005"))
        {
            DataManager.GetInstance().m_UseTools.Add("ef005");
        }
        Effect05();

        if (m_Button != null)
        {
            m_Sprite.alpha = 0.7f;
            m_Button.isEnabled = false;
        }
    }

    private void Effect05()
    {
        GameObject obj = GameObject.Find("GameWorld");
        if (obj != null)
        {
            GameController mGameController = obj.GetComponent<GameController>();
            if (mGameController != null)
            {
                // By default the jump covers 2 cells.
                mGameController.Jump(m_iJumpPath);
            }
        }
    }

    // 自動觸發
    private void OnTriggerEnter(Collider other)
    {
        // Reacts only to the Player and only in pickup mode; in button mode a contact does
        // nothing.
        if (other.gameObject.CompareTag("Player"))
        {
            if (!m_bCanTouch)
            {
                OMIController mOMIController = other.gameObject.GetComponent<OMIController>();
                if (mOMIController != null)
                {
                    // A jumping player passes over the item, and the method returns before any
                    // effect or removal, so the item stays and can still fire on a later contact.
                    if (mOMIController.IsJump) return;
                }

                // An id that matches none of the five branches fires no effect, but the item is
                // still hidden and destroyed below.
                if (m_strId.Equals("ef001"))
                {
                    Effect01();
                }
                else if (m_strId.Equals("ef002"))
                {
                    Effect02();
                }
                else if (m_strId.Equals("ef003"))
                {
                    Effect03();
                }
                else if (m_strId.Equals("ef004"))
                {
                    Effect04();
                }
                else if (m_strId.Equals("ef005"))
                {
                    if (m_Sprite != null)
                    {
                        // The jump item swaps to its pressed sprite and stays in the scene; every
                        // other item is removed below.
                        m_Sprite.spriteName = "ingame_item_03_pressed";
                    }
                    Effect05();
                }

                // Hides the sprite at once but delays Destroy by the clip length, since destroying
                // the object would cut off its AudioSource. For example, a 1.2 s clip means
                // removal 1.2 s later; with no clip the delay is 0.
                if (m_Sprite != null && !"ef005".Equals(m_strId))
                {
                    m_Sprite.enabled = false;
                    float fPlayTime = 0f;
                    if (m_AudioSource != null && m_AudioSource.clip != null)
                    {
                        fPlayTime = m_AudioSource.clip.length;
                    }
                    Invoke("TriggerDestroyObject", fPlayTime);
                }
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming this method breaks the delayed removal.
    /// </summary>
    private void TriggerDestroyObject()
    {
        Destroy(gameObject);
    }
}
