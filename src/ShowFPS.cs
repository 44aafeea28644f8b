/*
 * In debug builds, draws a smoothed frames-per-second figure in the top-left corner; in other
 * builds the object is destroyed.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
	private float deltaTime = 0.0f;

	GUIStyle style=new GUIStyle();

	void Awake ()
	{
		style.alignment=TextAnchor.UpperLeft;
		style.normal.textColor=Color.white;

		if (!Debug.isDebugBuild)
		{
			Destroy(gameObject);
		}
	}
	
	void Update ()
	{
		// The average moves 10% toward each frame's time: from 0.020 with a 0.030 frame it becomes
		// 0.021, shown as 48 fps.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}
	
	void OnGUI ()
	{
		Rect r=new Rect(0f,0f,Screen.width,20);

		float fps = 1.0f / deltaTime;

		string text;

		text=string.Format("{0:0.} fps", fps);

		GUI.Label(r, text,style);
	}
}
