/// <summary>
/// Abstract RAEObject subclass that adds no members of its own.
/// </summary>
public abstract class PRISARENObject : RAEObject {}
