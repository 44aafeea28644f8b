/*
 * Sets the filter mode of the font texture behind a Text or TextMesh on this object, either on
 * enable or from the Set context menu. The texture belongs to the font, so every text using that
 * font is affected.
 */
using UnityEngine;
using UnityEngine.UI;
using FilterMode=UnityEngine.FilterMode;

[ExecuteInEditMode]
public class SetFontFilterMode : MonoBehaviour {

	public FilterMode mode;

	[ContextMenu("Set")]
	void OnEnable () {
		var text=GetComponent<Text>();

		if (text)
		{
			text.font.material.mainTexture.filterMode=mode;
		}
		
		var textMesh=GetComponent<TextMesh>();

		if (textMesh)
		{
			textMesh.font.material.mainTexture.filterMode=mode;
		}
	}
}
