// The scenes as Unity would load them: the scene objects the scripts find by name, the MainManager object with
// its PrefabStore and the GameDesign asset, and each prefab with the view its users look for, its serialized
// UI fields filled by blank objects as a saved prefab has them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PRISAREN.Views.PostRun;

static class Scene
{
    /// <summary>
    /// The assembly that holds MainManager. Components from it get Blank, which recurses into their
    /// own UI fields. Components from other assemblies, such as TextMeshProUGUI or Button, only get
    /// Fill.
    /// </summary>
    static readonly Assembly Game = typeof(MainManager).Assembly;
    /// <summary>
    /// Game types keyed by short name, with namespaces ignored. When two types share a name,
    /// GroupBy keeps the first one GetTypes returns. ViewFor and LoadHarness only ever see that
    /// one.
    /// </summary>
    static readonly Dictionary<string, Type> GameTypes = Game.GetTypes().GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
    /// <summary>
    /// Parent of every prefab object FillStore builds. LoadMain deactivates it at once, so the
    /// prefabs under it are never active in the hierarchy.
    /// </summary>
    static GameObject assets;

    // The main scene, as the phone opens it.
    public static void LoadMain()
    {
        // This must exist before FillStore runs, because FillStore parents each prefab under it.
        assets = new GameObject("__assets__");
        assets.SetActive(false);

        // Root of the UI containers. Paths given to Require, such as UI/PopupContainer/..., start
        // at this name.
        var ui = NewObject("UI", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        ((RectTransform)ui.transform).sizeDelta = new Vector2(800, 600);
        // Blank at depth 0 gives each container's serialized UI fields their child objects before
        // any script reads them.
        Blank(NewObject("PopupContainer", ui, typeof(RectTransform), typeof(PopupAnimator)).GetComponent<PopupAnimator>(), 0);
        Blank(NewObject("ForegroundPopupContainer", ui, typeof(RectTransform), typeof(PopupAnimator)).GetComponent<PopupAnimator>(), 0);
        Blank(NewObject("PreGameScreen", ui, typeof(RectTransform), typeof(PreGameView)).GetComponent<PreGameView>(), 0);
        NewObject("DebugCorner", ui, typeof(RectTransform), typeof(Image), typeof(Button));
        Blank(NewObject("DebugConsole", ui, typeof(RectTransform), typeof(DebugConsoleView)).GetComponent<DebugConsoleView>(), 0);

        NewObject("Main Camera", null, typeof(EZCameraShake.CameraShaker)); // the prestige shakes it

        // The object stays inactive while PrefabStore, NativeShare and MainManager are added and
        // filled, and is activated only at the end. Unity components on an inactive object get no
        // Awake or OnEnable until activation, so MainManager starts with its prefabs and design
        // already in place.
        var main = new GameObject("MainManager");
        main.SetActive(false);
        var store = main.AddComponent<PrefabStore>();
        main.AddComponent<NativeShare>();
        // The store is filled before MainManager is added, so every prefab exists by the time
        // MainManager's object is activated.
        FillStore(store);
        var manager = main.AddComponent<MainManager>();
        Fill(manager);
        // Fill leaves gameDesign null because it creates no ScriptableObjects, so the design is
        // assigned here after Fill.
        manager.gameDesign = LoadDesign();
        main.SetActive(true);
    }

    // A harness scene: one object carrying the MonoBehaviour NAME.
    public static bool LoadHarness(string name)
    {
        // TryGetValue leaves type null for an unknown name. The next check catches that case along
        // with names of types that are not MonoBehaviours.
        GameTypes.TryGetValue(name, out var type);
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Console.WriteLine("! no scene " + name);
            return false;
        }
        var go = new GameObject(name);
        // The object is inactive while the behaviour is added and blanked, and is only activated
        // once its fields are set.
        go.SetActive(false);
        var behaviour = go.AddComponent(type);
        Blank(behaviour, 0);
        // Each serialized EconomyInfo field of the behaviour gets the economy of a freshly read
        // GameDesign.
        foreach (var field in Serialized(type).Where(f => f.FieldType == typeof(EconomyInfo)))
            field.SetValue(behaviour, LoadDesign().economy);
        go.SetActive(true);
        return true;
    }

    // The GameDesign asset, read from the design data that ships with the game.
    internal static GameDesign LoadDesign()
    {
        // The file is read from the folder of the host's binaries, not the working directory. A
        // missing file throws.
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameDesign.json"));
        var design = ScriptableObject.CreateInstance<GameDesign>();
        // The overwrite sets only the fields the JSON names. Fill then gives the null strings,
        // arrays, lists, sprites and plain serializable objects their empty values.
        JsonUtility.FromJsonOverwrite(json, design);
        Fill(design);
        // The sub-assets the design refers to are assets of their own, stored in the same file.
        var root = Newtonsoft.Json.Linq.JObject.Parse(json);
        // Each serialized GameDesign field of a ScriptableObject type gets a new instance of its
        // declared type, overwritten from the JSON object under the field's name. The JSON must
        // have a key for every such field, or root[field.Name] is null and ToString throws.
        foreach (var field in Serialized(typeof(GameDesign)).Where(f => typeof(ScriptableObject).IsAssignableFrom(f.FieldType)))
        {
            var asset = ScriptableObject.CreateInstance(field.FieldType);
            JsonUtility.FromJsonOverwrite(root[field.Name].ToString(), asset);
            // FillDeep covers what Fill alone does not: null sprites inside arrays and nulls in
            // nested plain objects, up to four levels below the asset.
            FillDeep(asset, 0);
            field.SetValue(design, asset);
        }
        return design;
    }

    // Each prefab of the store gets the view component its users look for.
    static void FillStore(PrefabStore store)
    {
        // What the saved prefabs hold beyond their blank UI: the texts of the slide popups.
        var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Prefabs.json")));
        // Only GameObject fields become prefabs. The store's other serialized fields are handled
        // by the Fill call at the end.
        foreach (var field in Serialized(typeof(PrefabStore)))
        {
            if (field.FieldType == typeof(GameObject))
            {
                // The prefab takes the field's name and hangs under the inactive assets root.
                var prefab = NewObject(field.Name, assets, typeof(RectTransform));
                // A null view leaves the prefab as a bare object with only a RectTransform.
                var view = ViewFor(field.Name);
                if (view != null)
                {
                    if (view == typeof(TopNotificationView)) prefab.AddComponent<ValueAnimator>(); // the view animates with its sibling
                    var part = prefab.AddComponent(view);
                    // Game views get Blank, which builds child objects for their UI fields.
                    // Library components such as TextMeshProUGUI for headerResourceBump only get
                    // Fill.
                    if (view.Assembly == Game) Blank(part, 0); else Fill(part);
                    // A prefab with an entry in Prefabs.json gets the saved values written over
                    // the blank ones. FillDeep and BlankArrays then fill whatever the overwrite
                    // left null.
                    if (saved[field.Name] != null)
                    {
                        JsonUtility.FromJsonOverwrite(saved[field.Name].ToString(), part);
                        FillDeep(part, 0);
                        // This runs after the overwrite, so component arrays sized by the saved
                        // JSON get one object per null element.
                        BlankArrays(part);
                    }
                }
                field.SetValue(store, prefab);
            }
        }
        // Fill runs last. It skips the GameObject fields just set because they are no longer null.
        Fill(store);
    }

    // The prefabs whose view is not named after them, as their users look for it.
    static readonly Dictionary<string, Type> Views = new Dictionary<string, Type>
    {
        { "inspectCastleHeader", typeof(CastleHeaderView) }, { "topGradient", typeof(GradientView) }, { "bottomGradient", typeof(GradientView) },
        { "crashPopup", typeof(GenericPopupView) }, { "shopPopup", typeof(PremiumShopPopupView) }, { "postRunReplayUI", typeof(PostRunReplayView) },
        { "rewardExplanationPopup", typeof(PremiumRewardExplanationPopupView) }, { "signupLogin", typeof(SignupPopupView) },
        { "heartExplanationPopup", typeof(StaticPopupView) }, { "scienceExplanationPopup", typeof(StaticPopupView) },
        { "tutorialDiagramPopup", typeof(StaticPopupView) }, { "runLoopSlidePopup", typeof(FTUESlidePopupView) },
        { "onboarding", typeof(OnBoardingView) }, { "advisorTapListener", typeof(TapListener) },
        { "castleMapIndicator", typeof(CastleIndicatorView) }, { "barbarianMapIndicator", typeof(BarbarianCampIndicatorView) },
        { "circularMapIndicator", typeof(CircleMapIndicatorView) }, { "textMapIndicator", typeof(TextIndicator) },
        { "stolenResourceIndicator", typeof(ResourceStolenMapIndicatorView) },
        { "headerResourceBump", typeof(TextMeshProUGUI) }, { "placeName", typeof(TextMeshProUGUI) },
    };

    // Templates inside views, by the component their users look for on each copy.
    static readonly Dictionary<string, Type> Templates = new Dictionary<string, Type>
    {
        { "DistrictScrollView.template", typeof(DistrictOptionView) }, { "PostRunRunStatsView.splitTemplate", typeof(PostRunSplitView) },
        { "RunHistoryPopupView.splitTemplate", typeof(PostRunSplitView) }, { "PrestigePopupView.eraUnlockTemplate", typeof(EraUnlockView) },
        { "EraPopupView.unlockTemplate", typeof(EraUnlockView) }, { "RunHistoryPopupView.runTemplate", typeof(RunRowView) },
        { "RunHistoryPopupView.monthTemplate", typeof(MonthRowView) }, { "PostRunHighlightView.statTemplate", typeof(PostRunHighlightStatView) },
        { "PremiumShopPopupView.premiumProductTemplate", typeof(PremiumProductView) }, { "SmallShopPopupView.iapTemplate", typeof(SmallIAPView) },
        { "GemShopView.gemProductTemplate", typeof(PremiumOptionView) },
    };

    // Templates the saved prefabs keep inactive (their users activate each copy).
    static readonly HashSet<string> InactiveTemplates = new HashSet<string>
    {
        "PostRunRunStatsView.splitTemplate", "RunHistoryPopupView.splitTemplate", "RunHistoryPopupView.runTemplate",
        "RunHistoryPopupView.monthTemplate", "PostRunHighlightView.statTemplate",
    };

    /// <summary>
    /// Checks the explicit Views map first. It then tries the prefab name with its first letter
    /// capitalised, followed by "View", then "PopupView", then nothing, and takes the first
    /// concrete MonoBehaviour found. For example, genericPopup tries GenericPopupView, then
    /// GenericPopupPopupView, then GenericPopup.
    /// </summary>
    static Type ViewFor(string prefab)
    {
        if (Views.TryGetValue(prefab, out var named)) return named;
        var pascal = char.ToUpper(prefab[0]) + prefab.Substring(1);
        foreach (var candidate in new[] { pascal + "View", pascal + "PopupView", pascal })
        {
            if (GameTypes.TryGetValue(candidate, out var type) && typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract) return type;
        }
        return null;
    }

    // Serialized fields as Unity leaves them after loading: strings empty, arrays and lists empty, plain
    // serializable classes created, sprites blank.
    static void Fill(object target)
    {
        // Only null fields are filled, so values already set by JSON or a caller stay. Calling
        // Fill twice on the same object changes nothing the second time.
        foreach (var field in Serialized(target.GetType()))
        {
            if (field.GetValue(target) != null) continue;
            var t = field.FieldType;
            object value = null;
            // Multi-dimensional arrays, structs, and Unity object types other than Sprite,
            // Material and TextAsset are left as they are.
            if (t == typeof(string)) value = "";
            else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
            else if (t == typeof(Sprite)) value = BlankSprite();
            else if (t == typeof(Material)) value = new Material((Shader)null);
            else if (t == typeof(TextAsset))
            {
                // A TextAsset field named x reads x.txt from the folder of the binaries. If that
                // file is missing, the field gets an empty text.
                var path = Path.Combine(AppContext.BaseDirectory, field.Name + ".txt");
                value = new TextAsset(File.Exists(path) ? File.ReadAllText(path) : "");
            }
            else if (!typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
            {
                value = Activator.CreateInstance(t);
                Fill(value);
            }
            if (value != null) field.SetValue(target, value);
        }
    }

    // Blank sprites and materials all the way down the design's plain data, array elements included.
    static void FillDeep(object target, int depth)
    {
        // The depth check bounds the walk. The root (depth 0) and four nested levels below it are
        // filled; anything at depth 5 is returned untouched.
        if (target == null || depth > 4) return;
        // Fill runs first, so null fields already hold new objects or arrays when the loop below
        // walks into them.
        Fill(target);
        foreach (var field in Serialized(target.GetType()))
        {
            var value = field.GetValue(target);
            if (value is Array array && array.Rank == 1)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    var element = array.GetValue(i);
                    // A null array element gets a blank sprite only when the element type is
                    // Sprite, and other null elements stay null. A non-null element is walked
                    // unless it is a Unity object, a primitive or a string.
                    if (element == null && field.FieldType.GetElementType() == typeof(Sprite)) array.SetValue(BlankSprite(), i);
                    else if (element != null && !(element is UnityEngine.Object) && !element.GetType().IsPrimitive && !(element is string)) FillDeep(element, depth + 1);
                }
            }
            else if (value != null && !(value is UnityEngine.Object) && !(value is string) && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum && field.FieldType.IsClass)
                FillDeep(value, depth + 1);
        }
    }

    /// <summary>
    /// Each call makes its own 1×1 texture and a sprite covering it with a centred pivot, so no two
    /// fields share a sprite.
    /// </summary>
    static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

    // A view's UI fields get blank objects of their type, as children named after the field.
    static void Blank(Component view, int depth)
    {
        // Fill first gives strings, lists and plain data their empty values. The loop then builds
        // child objects for the Unity object fields that are still null.
        Fill(view);
        foreach (var field in Serialized(view.GetType()))
        {
            var t = field.FieldType;
            // The cast to UnityEngine.Object uses Unity's != null, so fields holding a live object
            // are skipped, including sprites Fill has just set.
            if (field.GetValue(view) as UnityEngine.Object != null) continue;
            if (t == typeof(GameObject))
            {
                // The child is named after the field and parented under the view's own object.
                var child = NewObject(field.Name, view.gameObject, typeof(RectTransform));
                // The key is the declaring type's name plus the field name, so a template field
                // inherited from a base view matches under the base type's name. Templates get
                // blanked themselves only below depth 3.
                if (Templates.TryGetValue(field.DeclaringType.Name + "." + field.Name, out var template) && depth < 3) Blank(child.AddComponent(template), depth + 1);
                // A listed template is deactivated after any blanking, whether or not a component
                // was added to it.
                if (InactiveTemplates.Contains(field.DeclaringType.Name + "." + field.Name)) child.SetActive(false);
                field.SetValue(view, child);
            }
            else if (t == typeof(Transform) || t == typeof(RectTransform)) field.SetValue(view, NewObject(field.Name, view.gameObject, typeof(RectTransform)).transform);
            else if (typeof(Component).IsAssignableFrom(t) && depth < 3)
            {
                var concrete = Concrete(t);
                // Abstract component types with no mapping in Concrete stay null.
                if (concrete == null) continue;
                var child = NewObject(field.Name, view.gameObject, typeof(RectTransform));
                if (typeof(Selectable).IsAssignableFrom(concrete)) child.AddComponent<Image>(); // its target graphic
                if (concrete == typeof(Button)) NewObject("label", child, typeof(RectTransform), typeof(TextMeshProUGUI)); // its label
                var part = child.AddComponent(concrete);
                // The same split as in FillStore: game components are blanked one level deeper,
                // and library components only get Fill.
                if (concrete.Assembly == Game) Blank(part, depth + 1); else Fill(part);
                field.SetValue(view, part);
            }
        }
    }

    // Saved arrays of UI parts (buttons, texts) get a blank object for each element, named after the field.
    static void BlankArrays(Component view)
    {
        // Only arrays whose element type is a Component are handled. Each null element gets a
        // child named after the field plus its index, for example buttons0 and buttons1. Non-null
        // elements are kept.
        foreach (var field in Serialized(view.GetType()))
            if (field.GetValue(view) is Array array && typeof(Component).IsAssignableFrom(field.FieldType.GetElementType()))
                for (int i = 0; i < array.Length; i++)
                    if (array.GetValue(i) as UnityEngine.Object == null)
                    {
                        var concrete = Concrete(field.FieldType.GetElementType());
                        var child = NewObject(field.Name + i, view.gameObject, typeof(RectTransform));
                        if (typeof(Selectable).IsAssignableFrom(concrete)) child.AddComponent<Image>(); // its target graphic
                        array.SetValue(child.AddComponent(concrete), i);
                    }
    }

    /// <summary>
    /// Maps the abstract UI types to the concrete ones built in their place: TMP_Text becomes
    /// TextMeshProUGUI, and Graphic or MaskableGraphic becomes Image. Any other abstract type or
    /// interface gives null.
    /// </summary>
    static Type Concrete(Type t)
    {
        if (t == typeof(TMP_Text)) return typeof(TextMeshProUGUI);
        if (t == typeof(Graphic) || t == typeof(MaskableGraphic)) return typeof(Image);
        return t.IsAbstract || t.IsInterface ? null : t;
    }

    /// <summary>
    /// Follows Unity's rule for serialized fields: public or marked [SerializeField], and not
    /// [NonSerialized]. Readonly fields are left out too. Base types are walked only while they are
    /// in the given type's assembly, so fields of MonoBehaviour or library base classes are never
    /// returned.
    /// </summary>
    static IEnumerable<FieldInfo> Serialized(Type type)
    {
        for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
                    yield return f;
    }

    /// <summary>
    /// Each listed component is added only if the object doesn't already have one of that type, so
    /// a type listed twice is added once.
    /// </summary>
    static GameObject NewObject(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the new object's local position, rotation and scale
        // relative to the parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (var c in components)
            if (go.GetComponent(c) == null) go.AddComponent(c);
        return go;
    }

    // An object by its path from a root ("UI/PopupContainer/genericPopup(Clone)/ok"), active ones only; "name#2" is the
    // second active child of that name (copies of a template share theirs).
    public static GameObject Require(string path)
    {
        // The first name is found with GameObject.Find. Each following name is searched only among
        // the direct children of the previous object, in child order.
        var names = path.Split('/');
        var root = GameObject.Find(names[0]);
        var t = root == null ? null : root.transform;
        for (int i = 1; i < names.Length && t != null; i++)
        {
            var name = names[i];
            var hash = name.LastIndexOf('#');
            // A numeric suffix after a # not at the start picks the nth match; any other name is
            // taken literally with nth 1. For example, row#2 asks for the second active child
            // named row, while #2 and a#b are looked up as written.
            if (hash <= 0 || !int.TryParse(name.Substring(hash + 1), out var nth)) nth = 1; else name = name.Substring(0, hash);
            Transform next = null;
            // The pre-decrement reaches 0 on the nth active match. Inactive children are not
            // counted.
            foreach (Transform c in t) if (c.name == name && c.gameObject.activeInHierarchy && --nth == 0) { next = c; break; }
            t = next;
        }
        // A missing step at any point leaves t null, so the whole path fails with a single
        // exception that names it.
        if (t == null) throw new Exception("nothing active at " + path);
        return t.gameObject;
    }

    /// <summary>
    /// Joins the names from the root down with slashes, which is the form Require reads, but never
    /// adds #n suffixes.
    /// </summary>
    public static string PathOf(GameObject go)
    {
        var path = go.name;
        for (var t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        return path;
    }

    // The screen: the active objects with the texts they show and the buttons one can press.
    public static void Print()
    {
        // Roots come from EngineLoop's list, and inactive roots are skipped. The labels drawn by
        // the OnGUI pass follow under a GUI heading, one per line, with their newlines written as
        // \n.
        foreach (var root in EngineLoop.rootObjects.Where(r => r.activeInHierarchy)) Print(root.transform, 0);
        if (GUI.drawn.Count > 0) Console.WriteLine("GUI\n" + string.Join("\n", GUI.drawn.Select(d => "  " + d.Replace("\n", "\\n"))));
    }

    static void Print(Transform t, int depth)
    {
        // An inactive object is skipped together with everything below it.
        if (!t.gameObject.activeInHierarchy) return;
        var line = new string(' ', depth * 2) + t.name;
        var tmp = t.GetComponent<TMP_Text>();
        var text = t.GetComponent<Text>();
        var input = t.GetComponent<TMP_InputField>();
        // The first text found is shown, checking TMP text, then legacy Text, then the TMP input
        // field. An object carrying several of these shows only the first.
        var shown = tmp != null ? tmp.text : text != null ? text.text : input != null ? input.text : null;
        if (!string.IsNullOrEmpty(shown)) line += " \"" + shown.Replace("\n", "\\n") + "\"";
        if (t.GetComponent<Button>() != null) line += " [button]";
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) line += toggle.isOn ? " [on]" : " [off]";
        Console.WriteLine(line);
        foreach (Transform c in t) Print(c, depth + 1);
    }
}
