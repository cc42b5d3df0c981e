/*
 * Raises or lowers a blur amount on this object's renderer material while the "Up" or "Down"
 * button is held, keeps it between 0 and 20, and shows the current value on screen.
 */
using UnityEngine;

public class BlurControl : MonoBehaviour
{

	private float value;

	// Use this for initialization
	private void Start ()
	{
		value = 0.0f;
		transform.GetComponent<Renderer> ().material.SetFloat ("_blurSizeXY", value);
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (Input.GetButton ("Up")) {
			
			 
			
			// The value rises by one unit per second held, so going from 0 to the cap of 20 takes
			// 20 seconds.
			value += Time.deltaTime;
			
			if (value > 20.0f) {
				value = 20.0f;
			}
			
			transform.GetComponent<Renderer> ().material.SetFloat ("_blurSizeXY", value);
		} else if (Input.GetButton ("Down")) {

			 
			
			value = (value - Time.deltaTime) % 20.0f;
			
			if (value < 0.0f) {
				value = 0.0f;
			}			
			
			transform.GetComponent<Renderer> ().material.SetFloat ("_blurSizeXY", value);
			
		}
		

		
		
		
	}
	
	private void OnGUI ()
	{
		GUI.TextArea(new Rect(10,10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\nCurrent value: " + value);
	}
	
}
