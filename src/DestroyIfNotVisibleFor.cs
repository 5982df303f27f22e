using UnityEngine;

public class DestroyIfNotVisibleFor : MonoBehaviour
{
    MeshRenderer meshRend;
    bool lastVisible;
    float lastNotVisibleStart = 0;
    public float destroyAfter = 5;

    void Awake()
    {
        meshRend = GetComponentInChildren<MeshRenderer>();
        lastNotVisibleStart = Time.time;
    }

    void Update ()
    {
        // The timer starts when the mesh turns invisible. An object never seen since spawning
        // counts from its spawn.
        if(!meshRend.isVisible && lastVisible)
            lastNotVisibleStart = Time.time;
        lastVisible = meshRend.isVisible;
        if(!lastVisible && Time.time > lastNotVisibleStart + destroyAfter)
        {
            Destroy(gameObject);
        }
    }
}
