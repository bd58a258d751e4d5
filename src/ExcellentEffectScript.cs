/*
 * Starts the red, yellow and white particle systems together when StartBlinging is called.
 */
using UnityEngine;

public class ExcellentEffectScript : MonoBehaviour
{
    public ParticleSystem Red;
    public ParticleSystem Yellow;
    public ParticleSystem White;

    public void StartBlinging()
    {
        Red.Play();
        Yellow.Play();
        White.Play();
    }
}
