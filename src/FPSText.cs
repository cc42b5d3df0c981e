/*
 * Shows the frame rate once per real second from a single frame's unscaled delta; for example,
 * 0.016 seconds displays 62 after truncation, and the display still updates while timeScale is
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FPSText : MonoBehaviour
{
    private float fps;
    public TextMeshProUGUI fpsText;
    void Awake()
    {
    }
    void Start()
    {
        StartCoroutine(CalcFPS());
    }

    private IEnumerator CalcFPS()
    {
        while(true)
        {
            fps = (1f / Time.unscaledDeltaTime);
            fpsText.text = "FPS : " + (int)fps;
            yield return new WaitForSecondsRealtime(1f);
        }
    }
}
