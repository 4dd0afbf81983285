using UnityEngine;

public class Mover : MonoBehaviour
{
    Rigidbody2D rb2d;

    public float speed;
    // Start is called before the first frame update
    void Start()
    {

        rb2d = GetComponent<Rigidbody2D>();
        // Velocity is set once along the facing direction. Any trigger contact then destroys the
        // object.
        rb2d.velocity = transform.up * speed;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Destroy(gameObject);
    }
}
