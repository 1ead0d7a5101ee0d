/*
 * Checks that one GameManager, added only by the MenuPrincipal builder, follows later loads. The
 * menu leaves the cursor visible. LoadSceneViaLoading stores its target under SCENE_TO_LOAD and
 * opens Loading while the state stays MainMenu. Loading a level switches the state to Playing with
 * the cursor hidden and locked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameStateTests
{
    [Fact]
    public void SceneLoadsSetStateAndCursor_NavigationGoesThroughLoading()
    {
        EngineHost.Reset();
        EngineHost.RegisterScene("MenuPrincipal", () => new GameObject("[Core]").AddComponent<GameManager>());
        EngineHost.RegisterScene("Loading", () => { });
        EngineHost.RegisterScene("Nivel1", () => { });

        EngineHost.LoadScene("MenuPrincipal");
        Assert.Equal(GameState.MainMenu, GameManager.Instance.CurrentState);
        Assert.True(Cursor.visible);

        GameManager.Instance.LoadSceneViaLoading("Nivel1");
        // One frame lets the requested load take effect before the active scene's name is read.
        EngineHost.RunFrames(1);
        Assert.Equal("Nivel1", PlayerPrefs.GetString("SCENE_TO_LOAD"));
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.MainMenu, GameManager.Instance.CurrentState);

        SceneManager.LoadScene("Nivel1");
        EngineHost.RunFrames(1);
        Assert.Equal(GameState.Playing, GameManager.Instance.CurrentState);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }
}
