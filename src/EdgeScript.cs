/*
 * Carries a single public IsTarget flag and has no behaviour of its own.
 */
using UnityEngine;

public class EdgeScript : MonoBehaviour
{
    public bool IsTarget;
}
