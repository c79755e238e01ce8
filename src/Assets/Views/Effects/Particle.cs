/*
 * Spawns a short-lived triangle particle: Start builds a one-triangle mesh, tints it, and
 * randomizes its rotation, scale, velocity and spin. Update moves and spins it while shrinking it
 * linearly with age until it destroys itself. OnDestroy frees the mesh and the material instance
 * it created.
 */
using UnityEngine;

public class Particle : MonoBehaviour
{
    public Color color = Color.white;
    private Vector3 velocity;
    private float maxSpeed = 16.0f;
    private float rotationSpeed;
    private float maxRotationSpeed = 600.0f;
    private float scaleX;
    private float scaleY;
    /// <summary>
    /// Scale falls by 1.5 per second of age, so the particle disappears after about 0.67 seconds.
    /// </summary>
    private float decay = 1.5f;
    private float birthTime;

    // Use this for initialization
    void Start()
    {
        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[3];
        vertices[0] = new Vector3(-1, -1, 0);
        vertices[1] = new Vector3(1, 1, 0);
        vertices[2] = new Vector3(-1, 1, 0);
        int[] triangles = new int[3];
        triangles[0] = 0;
        triangles[1] = 1;
        triangles[2] = 2;
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        meshFilter.mesh = mesh;
        meshRenderer.material = ColorFactory.unownedMaterial;
        // Reading meshRenderer.material creates a per-renderer copy of the shared material, so the
        // tint does not affect other users; OnDestroy releases that copy.
        meshRenderer.material.color = this.color;
        this.transform.Rotate(new Vector3(0, 0, Random.Range(0f, 360f)));
        this.scaleX = Random.Range(0.7f, 1.5f);
        this.scaleY = Random.Range(0.7f, 1.5f);
        this.transform.localScale = new Vector3(this.scaleX, this.scaleY, 1);
        // Velocity has random x and y in [-16, 16] units per second and zero z, so the particle
        // drifts in its plane.
        this.velocity = new Vector3(Random.Range(-maxSpeed, maxSpeed), Random.Range(-maxSpeed, maxSpeed));
        this.rotationSpeed = Random.Range(-maxRotationSpeed, maxRotationSpeed);
        this.birthTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        float age = Time.time - this.birthTime;
        this.transform.localPosition += this.velocity * Time.deltaTime;
        this.transform.Rotate(new Vector3(0, 0, this.rotationSpeed * Time.deltaTime));
        // Example: at age 0.4 the factor is 1 - 1.5 * 0.4 = 0.4, so a base scaleX of 1.2 becomes
        // 0.48.
        float scale = 1 - this.decay * age;
        if (scale <= 0)
        {
            Destroy(this.gameObject);
        }
        else
        {
            this.transform.localScale = new Vector3(this.scaleX * scale, this.scaleY * scale, 1);
        }
    }

    void OnDestroy()
    {
        // The mesh and material were created at runtime, so they are destroyed explicitly to free
        // them with the object.
        Destroy(GetComponent<MeshFilter>().mesh);
        Destroy(GetComponent<MeshRenderer>().material);
    }
}
