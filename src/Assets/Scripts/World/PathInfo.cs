/*
 * An editor-created asset that stores a single sequence of 3D points.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Path", menuName = "Path", order = 1)]
public class PathInfo : ScriptableObject
{
    public Vector3[] path;
}
