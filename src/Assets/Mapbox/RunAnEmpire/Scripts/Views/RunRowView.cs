/*
 * Field holder for one run row: its button plus its date, hex, distance and coin texts.
 */
#pragma warning disable 0649
using UnityEngine;

using UnityEngine.UI;
using TMPro;

public class RunRowView : MonoBehaviour {
    public Button button;
    public TMP_Text dateText;
    public TMP_Text hexText;
    public TMP_Text distanceText;
    public TMP_Text coinText;
}
