/*
 * Copies the parent's Text string into this object's Text every LateUpdate, after the Update
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyParentText : MonoBehaviour {
    Text parentText;
    Text myText;
    void Awake()
    {
        parentText = transform.parent.GetComponent<Text>();
        myText = GetComponent<Text>();
    }
    void LateUpdate()
    {
        myText.text = parentText.text;
    }
}
