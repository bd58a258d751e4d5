/*
 * Holds the map's background texture and its stage spot references.
 */
using UnityEngine;

public class MapAssetScript : MonoBehaviour {
	public UITexture MapBGTexture;
	public StageSpotScript[] m_StageData;
}
