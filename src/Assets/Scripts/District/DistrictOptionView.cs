/*
 * Exposes public UI references for a district option, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistrictOptionView : MonoBehaviour
{
    public Button districtButton;
    public GameObject notification;
    public Image selectedImage;
    public Image iconImage;
}
