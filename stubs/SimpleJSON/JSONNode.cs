// Stand-in for SimpleJSON: src (StateManager) only imports the namespace and calls nothing in it.
namespace SimpleJSON
{
    public abstract class JSONNode
    {
    }
}
