using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's scene with the shipped story on frames that take no real time,
// with PlayerPrefs of its own, and unloads the scene when it ends.
public abstract class SceneTest : IDisposable
{
    protected const string AllUnlocked = "{\"CurrentReachedStoryID\":0,\"VolumeBGM\":0.5,\"VolumeSE\":0.5,\"ChapterReachedStatus\":[true,true,true,false,false,false,false]}";

    protected GameScene Scene;

    protected SceneTest()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), $"prefs-{Guid.NewGuid()}.json");
        Restart();
    }

    public void Dispose()
    {
        Scene?.Dispose();
        File.Delete(PlayerPrefs.FilePath);
    }

    // Ends this run and starts the game again, as a new run would, on the prefs saved so far.
    protected void Restart(string gameData = null)
    {
        Scene?.Dispose();
        if (gameData != null)
        {
            PlayerPrefs.SetString("FirstRun", "1");
            PlayerPrefs.SetString("GameData", gameData);
            PlayerPrefs.Save();
        }
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        foreach (var (type, name) in new[] { (typeof(SaveManager), "_instance"), (typeof(StoriesData), "m_Instance") })
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Scene = new GameScene();
    }

    protected void Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.Null(Scene.Do(command));
    }

    // Clicks "_button" for the next line, that many times.
    protected void Next(int times = 1)
    {
        for (var i = 0; i < times; i++)
            Do("click _button");
    }

    // Loads the chapter from the title, with every chapter unlocked, and dismisses its card. The main
    // canvas is moved off the world's origin, as a camera's canvas sits, so that a world position
    // written as a local one shows.
    protected void StartAt(int chapter)
    {
        Restart(AllUnlocked);
        Do("click _loadGameButton", $"click Chapter(Clone) {chapter}");
        Get<Transform>("_mainCanvas").localPosition = new Vector3(960, 540, 100);
        Do("click _chapterButton");
    }

    // A click without running the frames after it.
    protected void Press(string name) => Engine.Run(() => Assert.True(Get<Button>(name).Click()));

    // The component of the Nth active object of that name; null when there is none.
    protected T Get<T>(string name, int n = 1) => Scene.Find(name, n) is { } found ? found.GetComponent<T>() : default;

    protected string Text(string name, int n = 1) => Get<TMPro.TextMeshProUGUI>(name, n)?.text;

    // Whether the prefs file holds this piece of the saved GameData.
    protected static bool Saved(string gameData) =>
        File.Exists(PlayerPrefs.FilePath) && File.ReadAllText(PlayerPrefs.FilePath).Contains(gameData.Replace("\"", "\\u0022"));

    // For what UniRx's Throttle does on the thread pool, in real time.
    protected static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        Assert.True(condition());
    }
}
