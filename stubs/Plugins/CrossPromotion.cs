// Stand-in for the cross-promotion ad plug-in (CrossPromotionSettings, crossPromotionController): an
// overlay that only prints "[promo] ..." when shown or hidden. isActive stays false unless a test sets it.
using UnityEngine;

public static class CrossPromotionSettings
{
    /// <summary>True while the ad overlay takes the input; no ad is ever shown here.</summary>
    public static bool isActive;
}

public class crossPromotionController : MonoBehaviour
{
    static crossPromotionController instance;

    public static crossPromotionController Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("crossPromotionController").AddComponent<crossPromotionController>();
            return instance;
        }
    }

    void Awake() { instance = this; }

    public void show() { Engine.Write("[promo] show"); }
    public void hide(bool leaving) { Engine.Write("[promo] hide" + (leaving ? " (leaving)" : "")); }
}
