/*
 * Each late frame, sphere-casts from the target toward the camera and gives a transparent material
 * to renderers hit on the Obstacles and NonObs layers. Before that, it puts back the shared
 * materials it saved on the previous frame. prevRenderers and prevMats are parallel lists, so
 * index i of one pairs with index i of the other. Both are restored and cleared together when the
 * cast hits nothing or the target is null.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraObstacleHider : MonoBehaviour 
{
	public float checkRadius = 0.125f;
	public Transform target;
	public Material transparentMat;

	RaycastHit[] hitInfos;

	[SerializeField] private List<MeshRenderer> prevRenderers;
	[SerializeField] private List<MeshRenderer> curRenderers;
	[SerializeField] private List<Material> prevMats;

	Transform myTransform;
	[SerializeField] int count;
	void Awake()
	{
		prevMats = new List<Material>();
		prevRenderers = new List<MeshRenderer>();
		curRenderers = new List<MeshRenderer>();
		hitInfos = new RaycastHit[10];
		myTransform = transform;
	}

	void LateUpdate () 
	{
		if(target != null)
		{
			// Finds at most 10 hits, the buffer size, within a distance of 10 units.
			count = Physics.SphereCastNonAlloc(target.position,checkRadius, LevelManager.CustomNormalize(myTransform.position - target.position),hitInfos, 10, LayerMask.GetMask("Obstacles","NonObs"));
			if(count > 0)
			{
				curRenderers.Clear();
				for (int i = 0; i < prevRenderers.Count; i++) {
					prevRenderers[i].sharedMaterial = prevMats[i];
				}
				prevRenderers.Clear();
				prevMats.Clear();
				for (int i = 0; i < count; i++) {
					// Looks for the renderer on the collider, then on its parents, then upward
					// from its parent. This lets colliders on child objects still find their mesh.
					MeshRenderer mesh = hitInfos[i].collider.GetComponent<MeshRenderer>();
					if(mesh == null)
						mesh = hitInfos[i].collider.GetComponentInParent<MeshRenderer>();
					if(mesh == null && hitInfos[i].collider.transform.parent != null)
						mesh = hitInfos[i].collider.transform.parent.GetComponentInParent<MeshRenderer>();
					// The Contains check stops a renderer hit twice from having the transparent
					// material saved as its original.
					if(mesh != null && !curRenderers.Contains(mesh))
					{
						curRenderers.Add(mesh);
						prevMats.Add(curRenderers[curRenderers.Count - 1].sharedMaterial);
						prevRenderers.Add (curRenderers [curRenderers.Count-1]);
						// The saved shared material is put back on the next frame, either before
						// new hits are handled or in the no-hit branch.
						curRenderers[curRenderers.Count - 1].material = transparentMat;
					}
				}
			}
			else
			{
				for (int i = 0; i < prevRenderers.Count; i++) {
					prevRenderers[i].sharedMaterial = prevMats[i];
				}
				prevRenderers.Clear();
				prevMats.Clear();
			}
			
		}
		else
		{
			for (int i = 0; i < prevRenderers.Count; i++) {
				prevRenderers[i].sharedMaterial = prevMats[i];
			}
			prevRenderers.Clear();
			prevMats.Clear();
		}
	}
}
