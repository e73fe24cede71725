using UnityEngine;

public class Prop : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Registers on Start, so GameManager.instance must already exist.
        GameManager.instance.AllProps.Add(this);
    }
}
