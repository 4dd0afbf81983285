/*
 * A shot that flies along its up direction and reports hits to the GameController-tagged object.
 * Trigger contacts with powers grant them, other triggers remove the shot, and physical collisions
 * with blocks remove both.
 */
using UnityEngine;

public class ShootController : MonoBehaviour
{
    Rigidbody2D rb2d;

    public float speed;

    GameObject gc;

    // Start is called before the first frame update

    void Start()
    {
        gc = GameObject.FindGameObjectWithTag("GameController");
        rb2d = GetComponent<Rigidbody2D>();
        rb2d.velocity = transform.up * speed;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "powerMore1")
        {

            gc.GetComponent<GameController>().GetPower(collision.gameObject);
        } else
        {
            gc.GetComponent<GameController>().DestroyShoot(gameObject);
        }
    }

    /// <summary>
    /// Collisions with non-block colliders leave the shot alive.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.tag == "block")
        {
            gc.GetComponent<GameController>().DestroyBlock(collision.gameObject);
            gc.GetComponent<GameController>().DestroyShoot(gameObject);
        }
    }
}
