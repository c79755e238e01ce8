// Implemented by FooterController; FooterView pulls these every frame.
public interface FooterViewDelegate
{
    string GetMainButtonText();
    void UpdateCenterButtonIcon();
    void UpdateLeftButtonIcon();
}
