/*
 * Instantiates the given object at this object's current position and rotation.
 */
using UnityEngine;

public class Jet : MonoBehaviour
{
    void AnimJetSpawn(GameObject obj)
    {
        Instantiate(obj, transform.position, transform.rotation);
    }
}
