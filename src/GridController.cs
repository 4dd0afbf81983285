/*
 * Every downTime seconds, moves all tracked blocks down one 1.25 row and adds a new block at a
 * randomly chosen spawn point. Destroyed blocks are pruned from the list before each move.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridController : MonoBehaviour
{
    public GameObject block;
    public GameObject[] spawBlock;
    public float downTime;

    private float nextDown;

    private List<GameObject> blocks;

    void Start()
    {
        blocks = new List<GameObject>();
    }

    void Update()
    {
        if (Time.time > this.nextDown)
        {

            this.nextDown = Time.time + this.downTime;
            this.DownBlocks();
            this.GenerateBlock();
        }
    }

    void GenerateBlock()
    {
        // The upper bound is exclusive, so spawBlock needs at least five entries and only the
        // first five are used.
        int index = Random.Range(0, 5);

        GameObject newBlock = Instantiate(block, spawBlock[index].transform.position, spawBlock[index].transform.rotation);

        blocks.Add(newBlock);
    }

    void DownBlocks()
    {
        Vector2 currentPosition;

        // A block destroyed elsewhere equals null.
        blocks.RemoveAll(b => b == null);

        foreach (GameObject block in blocks)
        {
            currentPosition = block.transform.position;
            currentPosition.y -= 1.25f;
            block.transform.position = currentPosition;
        }
    }




}
