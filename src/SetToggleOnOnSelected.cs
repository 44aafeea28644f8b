/*
 * Turns the sibling Toggle on in every frame where the EventSystem has this object selected; this
 * code never turns it off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Toggle))]
public class SetToggleOnOnSelected : MonoBehaviour
{
	Toggle toggle;
	
	GameObject go;
	
	void Awake ()
	{
		go=gameObject;
		toggle=GetComponent<Toggle>();
	}
	
	void Update()
	{
		if (EventSystem.current && EventSystem.current.currentSelectedGameObject==go)
		{
			toggle.isOn=true;
		}
	}
}
