using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public GameObject shoot;
    public Transform shootSpaw;

    Vector2 mousePos;
    Vector3 screenPos;

    LineRenderer line;

    // Start is called before the first frame update
    void Start()
    {
        line = GetComponent<LineRenderer>();
        // Anchors the line's first point at the cannon. The "Foreground" sorting layer must exist.
        line.SetPosition(0, transform.position);
        line.sortingLayerName = "Foreground";
    }
}
