/*
 * Captures a share image through a dedicated camera, writes it as a PNG into persistent storage
 * and, outside the editor, opens the native share sheet with it. The button that triggers it in
 * the editor is hidden in builds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ScreenshotManager : MonoBehaviour
{
	public Camera screenshotCamera;
	public TextMeshProUGUI scoreText;
	public GameObject editorScreenshotButtonGO;
	public int[] editorScreenSizeIndices;
	internal static ScreenshotManager Instance { get; set; }


	void Awake()
	{
		Instance = this;

		if (!Application.isEditor)
		{
			editorScreenshotButtonGO.SetActive(false);
		}
	}

	public void TakeScreenshot()
	{
		print("----------- taking Screenshot");
		StartCoroutine(TakeScreenshotRoutine());
	}

	IEnumerator TakeScreenshotRoutine()
	{
		screenshotCamera.enabled = true;
		// Waits until the end of the frame so the newly enabled camera has been set up before it
		// is read.
		yield return new WaitForEndOfFrame();

		// The score shown is the health of the first entry in LevelManager.parents.
		scoreText.text = LevelManager.Instance.parents[0].curHealth.ToString();

		// ReadPixels copies from the active render texture, so the camera's target is made active
		// for the read and the previous one is restored afterwards.
		RenderTexture activeRenderTexture = RenderTexture.active;
		RenderTexture.active = screenshotCamera.targetTexture;
		screenshotCamera.Render();

		Texture2D image = new Texture2D(screenshotCamera.targetTexture.width, screenshotCamera.targetTexture.height);
		image.ReadPixels(new Rect(0, 0, screenshotCamera.targetTexture.width, screenshotCamera.targetTexture.height), 0, 0);
		image.Apply();
		RenderTexture.active = activeRenderTexture;

		byte[] bytes = image.EncodeToPNG();
		Destroy(image);
		string screenshotPath = Application.persistentDataPath + "/screenshot.png";
		// The path is fixed, so each capture replaces the previous file.
		if (System.IO.File.Exists(screenshotPath))
		{
			System.IO.File.Delete(screenshotPath);
		}
		System.IO.File.WriteAllBytes(screenshotPath, bytes);
		print("----------- screenshot stored");
		yield return new WaitForEndOfFrame();

		screenshotCamera.enabled = false;

		// In the editor the file is saved but not shared.
		if (Application.isEditor)
			yield break;

		print("----------- screenshot shared");
		UnityNativeShareKit.NativeWrapper.ShareScreenshotAndText("https://play.google.com/store/apps/details?id=com.fenmelia.dragonwarsislands", screenshotPath, true, "Select App To Share With");
	}

}
