/// <summary>
/// Base controller for one popup: its lifecycle, outside-click and back hooks do nothing unless
/// overridden, and HideOnBack returns false. End, MoveDown and MoveUp forward to the animator, so
/// _Inject must run before any of them.
/// </summary>
public class PopupController : RAEObject {

    private PopupAnimator animator;

    public virtual void Initialize(PopupView popupView) {

    }

    public virtual void OnStartShow() {

    }

    public virtual void OnFinishShow() {

    }

    public virtual void OnStartHide() {

    }

    public virtual void OnFinishHide() {

    }

    public virtual void OnClickOutOfPopup() {

    }

    public virtual bool HideOnBack() {
        return false;
    }

    public void _Inject(PopupAnimator animator) {
        this.animator = animator;
    }

    protected void End() {
        animator.HidePopup();
    }

    protected void MoveDown() {
        animator.MoveDown();
    }

    protected void MoveUp() {
        animator.MoveUp();
    }
}
