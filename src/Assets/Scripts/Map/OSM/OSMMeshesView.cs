/*
 * Builds two child objects under this one, a road mesh and a water mesh, each placed at its own
 * local z and each able to carry a mesh collider. Initialize creates both objects and keeps their
 * meshes. CleanUp, which OnDestroy also runs, destroys both objects and both meshes and clears the
 * references.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shows a road mesh and a water mesh (map units) under this object.</summary>
public class OSMMeshesView : MonoBehaviour {
  // the map background colors unless the owner sets others before Initialize
  public Material roadsMaterial;
  public Material waterMaterial;

  public Mesh roadsMesh { get; private set; }
  public Mesh waterMesh { get; private set; }

  private GameObject roadsGO;
  private GameObject waterGO;

  public void Initialize(
    List<int> roadTris,
    List<Vector2> roadVerts,
    List<int> waterTris,
    List<Vector2> waterVerts,
    float roadsZ,
    float waterZ,
    bool bakeCollider
  ) {
    roadsGO = CreateMeshObject("roads", roadTris, roadVerts, roadsZ, roadsMaterial ?? ColorFactory.roadBackgroundMaterial, bakeCollider);
    waterGO = CreateMeshObject("water", waterTris, waterVerts, waterZ, waterMaterial ?? ColorFactory.waterBackgroundMaterial, bakeCollider);
    roadsMesh = roadsGO.GetComponent<MeshFilter>().sharedMesh;
    waterMesh = waterGO.GetComponent<MeshFilter>().sharedMesh;
  }

  public void CleanUp() {
    if (roadsGO != null) {
      Destroy(roadsGO);
      roadsGO = null;
    }
    if (waterGO != null) {
      Destroy(waterGO);
      waterGO = null;
    }
    // These meshes are made in code with new Mesh(), so destroying the GameObjects does not free
    // them; each is destroyed on its own.
    if (roadsMesh != null) {
      Destroy(roadsMesh);
    }
    if (waterMesh != null) {
      Destroy(waterMesh);
    }
    roadsMesh = null;
    waterMesh = null;
  }

  void OnDestroy() {
    CleanUp();
  }

  private GameObject CreateMeshObject(string name, List<int> tris, List<Vector2> verts, float z, Material material, bool bakeCollider) {
    GameObject go = new GameObject(name);
    go.transform.SetParent(transform, false);
    go.transform.localPosition = new Vector3(0, 0, z);

    Mesh mesh = new Mesh();
    // A null vertex or triangle list gives an empty mesh. The 2D vertices get z = 0, and the layer
    // depth comes from the object's local z.
    Vector3[] vertices = new Vector3[verts == null ? 0 : verts.Count];
    for (int i = 0; i < vertices.Length; i++) {
      vertices[i] = verts[i];
    }
    mesh.vertices = vertices;
    mesh.triangles = tris == null ? new int[0] : tris.ToArray();

    go.AddComponent<MeshFilter>().sharedMesh = mesh;
    go.AddComponent<MeshRenderer>().sharedMaterial = material;
    // The collider uses the same Mesh instance as the filter, so it matches what is drawn.
    if (bakeCollider) {
      go.AddComponent<MeshCollider>().sharedMesh = mesh;
    }
    return go;
  }
}
