// One test a job of shared/JOBS.md, through play/, with the rules that each job rests on.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private static GameController Classic(int seed = 1)
    {
        Random.InitState(seed);
        Start();
        Run("press Classic");
        Run("press Play");
        return Find("GameController").GetComponent<GameController>();
    }

    private static GameObject[] Tagged(string tag) => Engine.Objects.Where(o => o.tag == tag).ToArray();

    private static GameObject[] Shots() => Engine.Objects.Where(o => o.GetComponent<ShootController>() != null).ToArray();

    private static string Text(string name) => Find(name).GetComponent<Text>().text;

    private static float Angle() => Find("Player").transform.rotation.eulerAngles.z;

    // Touches, moves or clicks at the pixel of a world point on the screen of play/'s camera.
    private static string At(string command, float x, float y) => Run(command + " " + (x * 40 + 360) + " " + ((y + 1) * 40 + 500));

    [Fact]
    public void Job03_RowsAppearAndFall()
    {
        Classic();
        GameObject[] first = Tagged("block");
        Assert.Equal(5, first.Length);
        Run("wait 1");
        Assert.All(first, b => Assert.Equal(9.25f, b.transform.position.y, 1));
        Run("wait 1.6");
        Assert.Equal(8, Tagged("block").Length);
    }
}
