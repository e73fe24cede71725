/*
 * Gives each building a random material from BuildingMaterials on Awake; the list must not be
 * empty.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class Building : MonoBehaviour
{
    public List<Material> BuildingMaterials = new List<Material>();
    void Awake()
    {
        GetComponent<Renderer>().material = BuildingMaterials[Random.Range(0, BuildingMaterials.Count)];
    }
}
