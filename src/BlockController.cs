using UnityEngine;

public class BlockController : MonoBehaviour
{
    public float speed;

    Rigidbody2D rb2d;

    void Start()
    {
        rb2d = GetComponent<Rigidbody2D>();
        // Falls against its up direction at the speed set on the prefab.
        rb2d.velocity = transform.up * -speed;
    }
}
