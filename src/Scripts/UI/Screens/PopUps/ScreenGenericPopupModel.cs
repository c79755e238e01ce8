/*
 * Holds the icon and colors a generic popup uses, with three preset styles built from colors held
 * in PrefabStore. Each preset is created on first access and then cached, so every caller receives
 * the same shared instance and a change to one preset's fields is seen by all of them.
 */
using UnityEngine;

public class GenericPopupModel {
    public Sprite icon;
    public Color backgroundColor;
    public Color headerColor;
    public bool buttonColorDefined;
    public Color buttonColor;

    private static GenericPopupModel _base;
    private static GenericPopupModel _error;
    private static GenericPopupModel _science;

    public static GenericPopupModel Base {
        get {
            // Built on first read, so PrefabStore.store must already be set when a popup style is
            // first requested.
            if (_base == null) {
                _base = new GenericPopupModel {icon = null, backgroundColor = PrefabStore.store.baseGenericPopupBackgroundColor, headerColor = PrefabStore.store.baseGenericPopupHeaderColor};
            }
            return _base;
        }
    }

    public static GenericPopupModel Error {
        get {
            if (_error == null) {
                _error = new GenericPopupModel {icon = null, backgroundColor = PrefabStore.store.errorGenericPopupBackgroundColor, headerColor = PrefabStore.store.errorGenericPopupHeaderColor};
            }
            return _error;
        }
    }

    public static GenericPopupModel Science {
        get {
            if (_science == null) {
                // This preset is the only one of the three that sets buttonColorDefined, and it
                // reuses the header color for its buttons.
                _science = new GenericPopupModel {
                    icon = null,
                    backgroundColor = PrefabStore.store.scienceGenericPopupBackgroundColor,
                    headerColor = PrefabStore.store.scienceGenericPopupHeaderColor,
                    buttonColorDefined = true,
                    buttonColor = PrefabStore.store.scienceGenericPopupHeaderColor
                };
            }
            return _science;
        }
    }
}
