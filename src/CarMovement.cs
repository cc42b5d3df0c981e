/*
 * Every two seconds, for 14 waves, spawns a random car prefab at each path start. Each car tweens
 * to its path end over 30 seconds and loops 20 times.
 */
using UnityEngine;
using System.Collections;

public class CarMovement : MonoBehaviour 
{
	public Transform[] carPathStartingTrans;

	Transform[] carPathEndingTrans;

	public GameObject[] carPrefabs;

	void Start () 
	{
		carPathEndingTrans = new Transform[carPathStartingTrans.Length];
		for (int i = 0; i < carPathEndingTrans.Length; i++) {
			// Each start transform must have at least one child, and that child is the path's end
			// point.
			carPathEndingTrans [i] = carPathStartingTrans [i].GetChild (0);
		}
		StartCoroutine (StartCarMovement ());
	}

	IEnumerator StartCarMovement() 
	{
		for (int j = 0; j < 14; j++) {
		
			for (int i = 0; i < carPathStartingTrans.Length; i++) {
				GameObject obj = Instantiate(carPrefabs[Random.Range(0,carPrefabs.Length)], carPathStartingTrans[i]);
				obj.transform.position = carPathStartingTrans[i].position;
				LeanTween.move(obj, carPathEndingTrans[i].position, 30).setLoopCount(20).setEaseInOutQuad();
			}
			yield return new WaitForSeconds(2f);
		}
	}
}
