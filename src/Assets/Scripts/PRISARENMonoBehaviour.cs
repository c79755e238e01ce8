/// <summary>
/// Abstract RAEMonoBehaviour subclass that adds no members of its own.
/// </summary>
public abstract class PRISARENMonoBehaviour : RAEMonoBehaviour {}
