/*
 * A power-up that falls at speed until power() is called on pickup. It then stops and flies to the
 * Player-tagged object, and on reaching it triggers its animation and destroys itself a second
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerController : MonoBehaviour
{
    public float speed;

    Rigidbody2D rb2d;

    bool powerToPlayer;

    GameObject player;

    // Start is called before the first frame update
    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player");

        rb2d = GetComponent<Rigidbody2D>();
        rb2d.velocity = transform.up * -speed;


        powerToPlayer = false;
    }

    public void power()
    {
        rb2d.velocity = new Vector3(0f, 0f, 0f);
        powerToPlayer = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!this.powerToPlayer) return;

        // Moves 50 units per second; MoveTowards lands exactly on the target when within one step,
        // so the exact Equals check below can succeed.
        float step = 50.0f * Time.deltaTime;

        transform.position = Vector3.MoveTowards(transform.position, player.transform.position, step);

        if (transform.position.Equals(player.transform.position))
        {
            this.powerToPlayer = false;
            GetComponent<Animator>().SetTrigger("anim");
            StartCoroutine("WaitToDestroy");
        }
    }

    IEnumerator WaitToDestroy()
    {
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }
}
