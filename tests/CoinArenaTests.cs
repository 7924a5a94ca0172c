using System.Linq;
using UnityEngine;
using Xunit;

public class CoinArenaTests
{
    [Fact]
    public void FirstRoundSpawnsEightCoinsAndListsEveryAgent()
    {
        CoinScene scene = Scenes.Coin();
        Engine.Run(2);

        Assert.Equal(8, scene.Arena.FishRemaining);
        Assert.Equal(8, scene.Arena.TempFolder_coin.Cast<Transform>().Count(c => c.CompareTag("coin")));
        Assert.Contains("ID: 1 Round: 0", scene.Arena._text.text);
        Assert.Contains("ID: 2 Round: 0", scene.Arena._text.text);
    }
}
