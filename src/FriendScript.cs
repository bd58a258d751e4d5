/*
 * Drives a friend that counts as a collected mission item when the player touches it and then
 * trails the player along the path. m_iFollowCount is static and shared by all friends, so each
 * friend that starts following sits one more brick behind the player. StartFollow tweens to that
 * brick; each call to FollowOnFinished then moves the tween one brick further along OMIPathList
 * and stops at the list's end.
 */
using UnityEngine;

public class FriendScript : MonoBehaviour
{
    private BoxCollider m_BoxCollider;
    private TweenPosition m_TweenPosition;
    private int m_iIdx;
    private GameController m_GameController;
    private PathController m_PathController;
    public UISprite ItemTagSprite;
    private static int m_iFollowCount;

    private void Awake()
    {
        m_GameController = GameObject.Find("GameWorld").GetComponent<GameController>();
        m_PathController = GameObject.Find("PathCollector").GetComponent<PathController>();
        m_BoxCollider = GetComponent<BoxCollider>();
        m_TweenPosition = GetComponent<TweenPosition>();
        // Every friend's Awake resets the shared count, so following starts at 0 for each scene.
        m_iFollowCount = 0;
    }

    private void HitAndShow()
    {
        GameObject eventItemObj = GameObject.Find("EventItemController");
        if (eventItemObj != null)
        {
            EventItemController mEventItemController = eventItemObj.GetComponent<EventItemController>();
            if (mEventItemController != null)
            {
                mEventItemController.CollectItem();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            // Turns the collider off first so each friend triggers only once.
            m_BoxCollider.enabled = false;
            HitAndShow();
            // Following starts 0.3 s later and is skipped if the game has ended by then.
            Invoke("StartFollow", 0.3f);
        }
    }

    private void StartFollow()
    {
        if (GameController.GameState.GAME_END.Equals(GameController.m_eGameState)) return;

        m_iFollowCount++;
        // For example, with the player at path index 10, the second friend to follow gets count 2
        // and targets brick 8; a negative result is clamped to 0.
        m_iIdx = m_GameController.OMIPathListIdx - m_iFollowCount;

        if (m_iIdx < 0) m_iIdx = 0;

        BrickScript mBrickScript = m_PathController.OMIBrickScript[m_PathController.OMIPathList[m_iIdx]];

        m_TweenPosition.from = gameObject.transform.localPosition;
        m_TweenPosition.to = mBrickScript.GetLocalPosition();

        m_TweenPosition.ResetToBeginning();
        m_TweenPosition.PlayForward();
    }

    public void FollowOnFinished()
    {
        // The start brick is the current index, read before the increment moves it forward.
        BrickScript mFromBrickScript = m_PathController.OMIBrickScript[m_PathController.OMIPathList[m_iIdx]];

        m_iIdx++;
        if (m_iIdx < m_PathController.OMIPathList.Count)
        {
            BrickScript mToBrickScript = m_PathController.OMIBrickScript[m_PathController.OMIPathList[m_iIdx]];

            m_TweenPosition.from = mFromBrickScript.GetLocalPosition();
            m_TweenPosition.to = mToBrickScript.GetLocalPosition();

            m_TweenPosition.ResetToBeginning();
            m_TweenPosition.PlayForward();
        }
    }

    private void GameOver()
    {
        m_TweenPosition.enabled = false;
    }
}
