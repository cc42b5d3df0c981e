/*
 * Keeps the health background of the off-screen marker upright while the marker itself rotates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerIndicatorInfo : MonoBehaviour
{
    [Header("On Screen")]
    public GameObject onScreenIndicator;
    public Image onScreenMarker;
    public Image onScreenHealthBG;
    public TextMeshProUGUI onScreenPlayerNameText;
    public TextMeshProUGUI onScreenPlayerHealthText;

    [Header("Off Screen")]
    public GameObject offScreenIndicator;
    public Image offScreenMarker;
    public Image offScreenHealthBG;
    public TextMeshProUGUI offScreenPlayerHealthText;


    private Vector3 euler;

    private void Update()
    {
        euler = offScreenIndicator.transform.localRotation.eulerAngles;


        // Cancels the marker's z rotation. Example: a marker at 90° gives the background -90°, so
        // the net rotation is 0°.
        offScreenHealthBG.transform.localRotation = Quaternion.Euler(0f, 0f, -euler.z);
    }
}
