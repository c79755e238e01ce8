/*
 * Base popup view: it creates its controller, carries an integer result, and is destroyed on hide
 * by default.
 */
using UnityEngine;

public abstract class PopupView : RAEMonoBehaviour {

    [HideInInspector]
    public int result;


    public abstract PopupController CreateController();

    public abstract void Initialize();

    public virtual bool DestroyOnHide() {
        return true;
    }

}
