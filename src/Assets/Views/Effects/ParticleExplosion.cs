/*
 * Spawns thirty child objects at Start, each with a Particle component tinted with this
 * explosion's color, sitting at the explosion's origin with unit local scale.
 */
using UnityEngine;

public class ParticleExplosion : MonoBehaviour
{
    public Color color;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < 30; i++)
        {
            GameObject obj = new GameObject();
            obj.name = "particle";
            // Parenting comes first so the local position and scale set below are relative to this
            // explosion.
            obj.transform.parent = transform;
            var particle = obj.AddComponent<Particle>();
            particle.color = color;
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.transform.localScale = new Vector3(1, 1, 1);
        }
    }
}
