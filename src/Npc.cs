/*
 * On Start, colors the renderer's first four material slots as pants, skin, shirt and shoes.
 * SetColors carries the InspectorButton marker attribute.
 */
using UnityEngine;
using GarreVo;

public class Npc : MonoBehaviour {
	public Color SkinColor;
	public Color ShirtColor;
	public Color PantsColor;
	public Color ShoesColor;

	public Renderer ManRenderer;
	public Transform Arm;
	public string Name;
	
	// Use this for initialization
	void Start () {
		SetColors();
	}
	
	[InspectorButton]
	public void SetColors()
	{
		ManRenderer.materials[0].color = PantsColor;
		ManRenderer.materials[1].color = SkinColor;
		ManRenderer.materials[2].color = ShirtColor;
		ManRenderer.materials[3].color = ShoesColor;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
