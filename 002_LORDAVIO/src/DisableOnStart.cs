using UnityEngine;

/// <summary>
/// Lets an object be set up in the editor yet hidden from the first frame.
/// </summary>
public class DisableOnStart : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        gameObject.SetActive(false);
    }
}
