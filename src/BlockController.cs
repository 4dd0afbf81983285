using UnityEngine;

public class BlockController : MonoBehaviour
{
    public float speed;

    Rigidbody2D rb2d;

    // Start is called before the first frame update
    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        // Falls against its up direction at the speed set on the prefab.
        rb2d.velocity = transform.up * -speed;
    }
}
