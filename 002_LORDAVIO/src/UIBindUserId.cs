/*
 * Mirrors CloudManager's user id into the attached Text each frame; an empty id clears the text,
 * and with no manager the text is left untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBindUserId : MonoBehaviour
{
    CloudManager cm;
    Text txt;

    void Start()
    {
        cm = FindObjectOfType<CloudManager>();
        txt = GetComponent<Text>();
    }

    void Update()
    {	
        if (cm != null)
		{
			if(string.IsNullOrEmpty(cm.userId))
			{
				txt.text = string.Empty;
			}
			else
			{
				txt.text = cm.userId;
			}
		}
    }
}
