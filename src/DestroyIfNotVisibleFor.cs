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
    }

    void Update ()
    {
        // The timer starts when the mesh turns invisible. An object never seen since spawning
        // counts from time 0, so it can be destroyed on its first check.
        if(!meshRend.isVisible && lastVisible)
            lastNotVisibleStart = Time.time;
        lastVisible = meshRend.isVisible;
        if(!lastVisible && Time.time > lastNotVisibleStart + destroyAfter)
        {
            Destroy(gameObject);
        }
    }
}
