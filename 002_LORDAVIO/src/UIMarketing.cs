/*
 * MonoBehaviour whose Start and Update hooks are both empty.
 */
using UnityEngine;

public class UIMarketing : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        
    }
}
