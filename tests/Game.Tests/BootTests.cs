/*
 * Boots the game from its first scene and checks that it reaches build index 1 with a player, a
 * full health bar and an attack button.
 */
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void StartReachesTheWorldWithThePlayersBarsAndButtons()
    {
        Run.Start();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        var screen = Run.Do("screen");
        Assert.Contains("HealthBar fill 1.00", screen);
        Assert.Contains("AttackButton [button]", screen);
        Assert.NotNull(Player.Instance);
    }
}
