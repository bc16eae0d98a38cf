/*
 * Turns off emission on this object's particle system once, when it starts.
 */
using UnityEngine;

public class Asada : MonoBehaviour
{	
    void Start()
    {
        GetComponent<ParticleSystem>().enableEmission = false;
    }
}
