/// <summary>
/// Fades a border gradient in when a hex without a castle is selected and fades it out when such a
/// hex is deselected. Selection also sets a vertical offset of 80 pixels expressed as a fraction of
/// the viewport height, so the view receives a 0–1 fraction rather than pixels.
/// </summary>
public class BorderGradientController : RAEObject
{
    private static BorderGradientController instance;

    private BorderGradientView view;

    public BorderGradientController(BorderGradientView view)
    {
        BorderGradientController.instance = this;

        this.view = view;

        stateManager.uiState.onHexSelect += HandleHexSelect;
        stateManager.uiState.onHexDeselect += HandleHexDeselect;
    }

    private void HandleHexSelect(HexModel hex)
    {
        if (hex.castle == null)
        {
            BorderGradientController.instance.view.SetYOffset(80f /
                BorderGradientController.instance.uiManager.viewportPixelHeight);

            ShowBorderGradient(view.hexSize);
        }
    }

    private void HandleHexDeselect(HexModel hex)
    {
        if (hex.castle == null)
        {
            HideBorderGradient();
        }
    }

    public void ShowBorderGradient(float size = 0f)
    {
        // A size of 0 means "not given", so the view's own hexSize is used instead.
        if (size != 0f)
        {
            view.FadeIn(size);
        }
        else
        {
            view.FadeIn(view.hexSize);
        }
    }

    public void HideBorderGradient()
    {
        view.FadeOut();
    }
}
