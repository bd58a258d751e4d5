/*
 * Tracks up to three mission items, each shown as a hat sprite. iMissionCount is static, so it
 * keeps its value across scene loads; Awake resets it only when DataManager's m_SubStageName is
 * null or empty. Start paints collected hats "hat01" and the rest "hat02", GetItemPosition hands
 * out item positions in order, and CollectItem raises the count and plays a sound chosen by it.
 */
using UnityEngine;

public class EventItemController : MonoBehaviour
{
    public static int iMissionCount = 0;
    public GameObject[] m_CItem;
    public UISprite[] m_Sprite;
    public AudioClip AudioClipGetItem1;
    public AudioClip AudioClipGetItem2;
    public AudioClip AudioClipGetItem3;
    private AudioSource m_AudioSource;
    private int m_iCollectItemIdxBuffer;

    private void Awake()
    {
        if (string.IsNullOrEmpty(DataManager.GetInstance().m_SubStageName))
        {
            iMissionCount = 0;
        }
        // The buffer starts at the saved count so items already collected are skipped; with a
        // count of 1, the first call returns m_CItem[1].
        m_iCollectItemIdxBuffer = iMissionCount;
        m_AudioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        if (m_Sprite != null && m_Sprite.Length > 0)
        {
            for (int i = 0; i < m_Sprite.Length; i++)
            {
                if (i < iMissionCount)
                {
                    m_Sprite[i].spriteName = "hat01";
                }
                else
                {
                    m_Sprite[i].spriteName = "hat02";
                }
            }
        }
    }

    public Vector3 GetItemPosition()
    {
        Vector3 itemPos = Vector3.zero;
        // After three positions have been handed out, later calls return Vector3.zero. m_CItem
        // needs at least three entries.
        if (m_iCollectItemIdxBuffer < 3)
        {
            itemPos = m_CItem[m_iCollectItemIdxBuffer].transform.position;
            m_iCollectItemIdxBuffer++;
        }
        return itemPos;
    }

    public void CollectItem()
    {
        iMissionCount++;
        if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
        {
            // A count of 3 or more plays the third clip.
            if (iMissionCount == 1)
            {
                m_AudioSource.PlayOneShot(AudioClipGetItem1);
            }
            else if (iMissionCount == 2)
            {
                m_AudioSource.PlayOneShot(AudioClipGetItem2);
            }
            else
            {
                m_AudioSource.PlayOneShot(AudioClipGetItem3);
            }
        }
    }

    public void ShowItem(int idx)
    {
        // The check guards only the upper bound of idx.
        if (idx < m_Sprite.Length && m_Sprite[idx] != null)
        {
            m_Sprite[idx].spriteName = "hat01";
        }
    }
}
