/*
 * Tests drive the game scene through the base class's helpers. Do sends text commands and asserts
 * that each returns null. Press clicks without running the frames after it, so the state
 * mid-transition can be read. Next clicks "_button" once per story row, and StartAt restarts with
 * three chapters unlocked and opens one. Assertions look up components by object name and the Nth
 * active match, and read saved data straight from the prefs file. ShotsOfNextRow steps the engine
 * one frame at a time until it is idle.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test for each job of the game, then the rules that the jobs rest on.
public class JobTests : SceneTest
{
    [Fact]
    public void StartShowsTheTitleWithTheSavedVolumesAndABuiltButtonForEachChapter()
    {
        // The main canvas is absent at start, so only the title is up.
        Assert.Null(Scene.Find("_mainCanvas"));
        // With the saved sliders at 0.5, the sources sit at 0.15 and 0.25. That means a BGM slider
        // value is scaled by 0.3 and an SE value by 0.5.
        Assert.Equal(0.15f, Get<AudioSource>("_audioSourceBGM").volume, 3);
        Assert.Equal(0.25f, Get<AudioSource>("_audioSourceSE").volume, 3);
        Do("click _configButton");
        Assert.Equal(0.5f, Get<Slider>("_volumeBgmSlider").value);
        Assert.Equal(0.5f, Get<Slider>("_volumeSeSlider").value);
        Do("click _loadGameButton");
        // Only three chapter buttons are built: a fourth match is null.
        Assert.Null(Scene.Find("Chapter(Clone)", 4));
        Assert.Equal(new[] { "Chapter 2", "約束", "夕暮れの屋上" }, new[] { Text("_chapterIDText", 2), Text("_titleText", 2), Text("_subTitleText", 2) });
        var thumbnail = Get<Image>("_thumbnailImage", 2);
        Assert.Equal("thumb_chapter2", thumbnail.sprite.name);
        Assert.Equal(new Vector3(0, 20, 0), thumbnail.transform.localPosition);
        Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), thumbnail.transform.localScale);
        // On fresh prefs no chapter is unlocked, so each of the three built buttons is disabled.
        Assert.All(new[] { 1, 2, 3 }, n => Assert.False(Get<Button>("Chapter(Clone)", n).interactable));
    }

    [Fact]
    public void NewGameFadesFromTheTitleIntoTheFirstRowEachTime()
    {
        // Plays once into the story and back to the title, so the second new game below starts
        // from a game that has already run.
        Do("click _newGameButton", "click _chapterButton", "click _menuButton", "click _titleButton", "click _titleYesButton");
        // Dirty values set here show that New Game resets the reached story ID to 0. It also
        // reapplies VolumeBGM 1 as 1 × 0.3 = 0.3.
        SaveManager.Instance.CurrentReachedStoryID = 5;
        SaveManager.Instance.VolumeBGM = 1;
        Press("_newGameButton");
        Do("wait 0.05");
        var titleSE = Get<AudioSource>("_audioSourceSE");
        Assert.True(titleSE.isPlaying);
        Assert.Equal("_seClipGameStart", titleSE.clip.name);
        Assert.True(Get<Image>("_switchImageHighlight").alpha > 0);
        Do("wait 1.5");
        // Mid-fade the switch image is partly opaque, neither clear nor solid.
        Assert.InRange(Get<Image>("_switchImage").alpha, 0.1f, 0.9f);
        Scene.Settle();
        Assert.Null(Scene.Find("_titleCanvas"));
        // Once the fade settles, the SE source is back on its default clip.
        Assert.Equal("_seClipDefault", titleSE.clip.name);
        Assert.Equal(0, SaveManager.Instance.CurrentReachedStoryID);
        Assert.Equal(0.3f, Get<AudioSource>("_audioSourceBGM").volume, 3);
        Assert.Equal("Chapter1\nはじまり", Text("_chapterText1"));
    }

    [Fact]
    public void EachClickTypesOutTheNextRowWithItsNameAndThenThePageBreak()
    {
        const string line = "放課後の教室には、もう誰もいなかった。";
        Do("click _newGameButton");
        Press("_chapterButton");
        Do("wait 0.25");
        // After 0.25 seconds the row is only partly typed. StartsWith takes the expected prefix
        // first, so this checks that the full line begins with what is shown.
        Assert.InRange(Text("_text").Length, 1, line.Length - 1);
        Assert.StartsWith(Text("_text"), line);
        Assert.Null(Scene.Find("_pageBreakImage"));
        Scene.Settle();
        Assert.Equal(line, Text("_text"));
        // The page-break mark appears only once the whole line is typed.
        Assert.NotNull(Scene.Find("_pageBreakImage"));
        Next();
        Assert.Equal("ハナ", Text("_nameText"));
        Assert.Equal("やっと見つけた！ ずっと探してたんだよ。", Text("_text"));
    }

    [Fact]
    public void PictureRowsShowPlaceAndRemoveTheirImages()
    {
        StartAt(3);
        Assert.Equal("event_graduation", Get<Image>("_eventImage").sprite.name);
        Next();
        Assert.Null(Scene.Find("_eventImage"));
        Next();
        var background = Get<Image>("_bgImage");
        Assert.Equal("bg_gate", background.sprite.name);
        Assert.Equal("校門", Text("_bgNameText"));
        // StartAt moved the main canvas to (960,540,100), so these local values would differ if
        // the image were placed by world position.
        Assert.Equal(new Vector3(0, 30, 0), background.transform.localPosition);
        Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), background.transform.localScale);
        Next();
        var character = Get<Image>("_characterImage");
        Assert.Equal("chara_hana_smile", character.sprite.name);
        Assert.Equal(new Vector3(-200, -40, 0), character.transform.localPosition);
        // The same Image object is kept, and after five more rows its sprite has been cleared as
        // well as the object hidden.
        Next(5);
        Assert.Null(Scene.Find("_characterImage"));
        Assert.Null(character.sprite);
    }

    [Fact]
    public void SoundRowsPlayTheClipsTheyLoadAndStopTheBgm()
    {
        Do("click _newGameButton", "click _chapterButton");
        var bgm = Get<AudioSource>("_audioSourceBGM");
        Assert.True(bgm.isPlaying);
        Assert.Equal("bgm_daily", bgm.clip.name);
        Next();
        Assert.True(Get<AudioSource>("_audioSourceSE").isPlaying);
        Assert.Equal("se_door", Get<AudioSource>("_audioSourceSE").clip.name);
        Next(2);
        Assert.False(bgm.isPlaying);
    }

    [Fact]
    public void AnEventFadesInWithItsTutorialAndOnlyAFullGaugeFlashesTwoShots()
    {
        StartAt(2);
        Assert.Equal("event_rooftop", Get<Image>("_eventImage").sprite.name);
        Assert.Equal(new Vector3(0, 100, 0), Get<Image>("_eventImage").transform.localPosition);
        // Once the event has faded in, the switch image is fully clear and the background is
        // hidden.
        Assert.Equal(0, Get<Image>("_switchImage").alpha);
        Assert.Null(Scene.Find("_bgImage"));
        Assert.Equal(Vector3.zero, Get<Transform>("_tutorialObject").localPosition);
        Do("click _tutorialObject");
        // Clicking the tutorial moves it down by 720, off the view.
        Assert.Equal(new Vector3(0, -720, 0), Get<Transform>("_tutorialObject").localPosition);

        // The first row fills the gauge to half with its sound and flashes no shot. The next row
        // fills it to 1 and flashes exactly two.
        Assert.Equal(0, ShotsOfNextRow());
        Assert.Equal(0.5f, Get<Image>("_gaugeFillImage").fillAmount);
        Assert.True(Get<AudioSource>("_audioSourceGauge").isPlaying);
        Assert.False(Get<AudioSource>("_audioSourceShot").isPlaying);
        Assert.Equal(2, ShotsOfNextRow());
        Assert.Equal(1, Get<Image>("_gaugeFillImage").fillAmount);
        Assert.True(Get<AudioSource>("_audioSourceShot").isPlaying);

        // Leaving the event removes its object and image and brings the background back.
        Next();
        Assert.Null(Scene.Find("_eventObject"));
        Assert.Null(Scene.Find("_eventImage"));
        Assert.NotNull(Scene.Find("_bgImage"));
    }

    [Fact]
    public void EffectRowsShowTheirSpriteWithTheirSoundAndRMEffectHidesIt()
    {
        StartAt(3);
        Next(4);
        // Four rows into chapter 3, the effect rows show sprites 1, 3 and 2 in turn, and an
        // RMEffect row hides the effect object.
        Assert.Equal("_effectSprite1", Get<Image>("_effectImage").sprite.name);
        Assert.True(Get<AudioSource>("_audioSourceEffect").isPlaying);
        Next();
        Assert.Equal("_effectSprite3", Get<Image>("_effectImage").sprite.name);
        Next();
        Assert.Equal("_effectSprite2", Get<Image>("_effectImage").sprite.name);
        Assert.Equal(new Vector3(0, 50, 0), Get<Transform>("_effectObject").localPosition);
        Next();
        Assert.Null(Scene.Find("_effectObject"));
    }

    [Fact]
    public void ChapterEndGoesOnByItselfToTheNextCardWhichSavesTheUnlockAndIsDismissedByItsButton()
    {
        Do("click _newGameButton", "click _chapterButton");
        var chapterSound = Get<AudioSource>("_audioSourceChapter");
        // The sound from the first chapter card is stopped, so the isPlaying check below can only
        // pass if the next card played it again.
        chapterSound.Stop();
        Next(4);
        Assert.Equal("Chapter2\n約束", Text("_chapterText1"));
        Assert.Equal("夕暮れの屋上", Text("_chapterText2"));
        Assert.True(chapterSound.isPlaying);
        // The Chapter 2 card has already written its unlock to the prefs file.
        Assert.True(Saved("\"ChapterReachedStatus\":[true,true,false"));
        Do("click _chapterButton");
        Assert.Null(Scene.Find("_chapterBgImage"));
        Assert.Equal("屋上は夕焼けに染まっていた。", Text("_text"));
    }

    [Fact]
    public void OnlyAnUnlockedChapterButtonStartsTheStoryAtItsChapter()
    {
        // Saved data unlocks only chapter 2.
        Restart("{\"ChapterReachedStatus\":[false,true,false,false,false,false,false]}");
        Do("click _loadGameButton");
        // A disabled button makes Scene.Do return this message instead of null, so it is asserted
        // here directly rather than through Do.
        Assert.Equal("Chapter(Clone) is not interactable", Scene.Do("click Chapter(Clone) 1"));
        Do("click _loadGamePanelCloseButton");
        Assert.Null(Scene.Find("Chapter(Clone)"));
        Do("click _loadGameButton", "click Chapter(Clone) 2");
        // Loading chapter 2 starts the story at ID 6.
        Assert.Equal(6, SaveManager.Instance.CurrentReachedStoryID);
        Assert.Equal("Chapter2\n約束", Text("_chapterText1"));
    }

    [Fact]
    public void VolumeSlidersSetTheSourcesAndSaveTheRawValueThatTheNextStartReads()
    {
        Do("click _configButton", "slide _volumeBgmSlider 0.8", "slide _volumeSeSlider 0.2");
        // Saving runs later on another thread, so the file is polled rather than read at once.
        WaitFor(() => Saved("\"VolumeBGM\":0.8,\"VolumeSE\":0.2"));
        // 0.8 × 0.3 = 0.24 and 0.2 × 0.5 = 0.1. The file keeps the raw slider values, not the
        // scaled ones.
        Assert.Equal(0.24f, Get<AudioSource>("_audioSourceBGM").volume, 3);
        Assert.Equal(0.1f, Get<AudioSource>("_audioSourceSE").volume, 3);
        Do("click _configCloseButton", "click _newGameButton", "click _menuButton", "slide _volumeSeSlider 0.4");
        WaitFor(() => Saved("\"VolumeSE\":0.4"));
        // The gauge source follows the SE slider too: 0.4 × 0.5 = 0.2.
        Assert.Equal(0.2f, Get<AudioSource>("_audioSourceGauge").volume, 3);
        Do("click _menuCloseButton");
        Assert.Null(Scene.Find("_menuCloseButton"));
        // After a restart the sliders show the saved raw values 0.8 and 0.4.
        Restart();
        Do("click _configButton");
        Assert.Equal(0.8f, Get<Slider>("_volumeBgmSlider").value);
        Assert.Equal(0.4f, Get<Slider>("_volumeSeSlider").value);
    }

    [Fact]
    public void TheMenusTitleButtonAsksAndYesShowsTheTitleWithRefreshedChapterButtons()
    {
        // Answering No closes the question and stays in the game.
        Do("click _newGameButton", "click _menuButton", "click _titleButton", "click _titleNoButton");
        Assert.Null(Scene.Find("_titleYesButton"));
        Assert.NotNull(Scene.Find("_mainCanvas"));
        Do("click _titleButton", "click _titleYesButton", "click _loadGameButton");
        Assert.Null(Scene.Find("_mainCanvas"));
        // That one new game unlocked chapter 1 only, and the rebuilt buttons reflect it.
        Assert.True(Get<Button>("Chapter(Clone)", 1).interactable);
        Assert.False(Get<Button>("Chapter(Clone)", 2).interactable);
    }

    [Fact]
    public void GameEndShowsTheEndPanelAfterWhichNoStoryIsLeftAndItsCloseButtonShowsTheTitle()
    {
        StartAt(3);
        Next(9);
        Assert.NotNull(Scene.Find("_endPanelCloseButton"));
        // Console.Error is captured to read the log line written when a click comes after the last
        // story. It is restored in finally so later tests write to the real stream.
        var log = new StringWriter();
        var standardError = Console.Error;
        Console.SetError(log);
        try
        {
            Next();
        }
        finally
        {
            Console.SetError(standardError);
        }
        Assert.Contains("No more stories.", log.ToString());
        Do("click _endPanelCloseButton");
        Assert.Null(Scene.Find("_mainCanvas"));
        Assert.NotNull(Scene.Find("_newGameButton"));
    }

    [Fact]
    public void AFirstRunClearsOldPrefsAndTheSaveLastsToTheNextRun()
    {
        // The file holds an unrelated key and an all-unlocked GameData but no first-run mark.
        // Starting the game wipes both, and chapter 1 stays locked.
        File.WriteAllText(PlayerPrefs.FilePath, "{\"Old\":\"1\",\"GameData\":\"{\\\"ChapterReachedStatus\\\":[true,true,true,true,true,true,true]}\"}");
        Restart();
        Assert.False(PlayerPrefs.HasKey("Old"));
        Do("click _loadGameButton");
        Assert.False(Get<Button>("Chapter(Clone)", 1).interactable);
        Do("click _loadGamePanelCloseButton", "click _newGameButton");
        // The new game's save survives the next restart, which is now not a first run.
        Assert.True(Saved("\"ChapterReachedStatus\":[true,false"));
        Restart();
        Do("click _loadGameButton");
        Assert.True(Get<Button>("Chapter(Clone)", 1).interactable);
    }

    [Fact]
    public void TheDropdownSampleShowsBothValuesOnlyOnceThePlaceholderOneHasAChoice()
    {
        // Before the placeholder dropdown has a choice, the button shows an error instead of the
        // values.
        Do("click Button");
        Assert.Equal("Error: Please make a selection", Text("text"));
        Do("select dropdownWithoutPlaceholder 2", "select dropdownWithPlaceholder 1", "click Button");
        Assert.Equal("Selected values:\n2 - 1", Text("text"));
    }

    [Fact]
    public void AnUnknownEffectNameShowsNoSpriteButStillPlaysTheSound()
    {
        StartAt(3);
        // Index 17 is the row that four clicks from chapter 3's start reach, the same row that
        // shows _effectSprite1 in the effect test.
        StoriesData.Instance.Items[17].Effect = "ふしぎ";
        Next(4);
        Assert.NotNull(Scene.Find("_effectObject"));
        Assert.Null(Get<Image>("_effectImage").sprite);
        Assert.True(Get<AudioSource>("_audioSourceEffect").isPlaying);
    }

    [Fact]
    public void ACommandStringThatNamesNoCommandIsNone()
    {
        Assert.Equal(StoriesData.CommandType.BG, new StoriesData.StoryData { Command = "BG" }.CommandType);
        // Command names match by exact case, so "Bg" is None, and an empty audio command is None
        // as well.
        Assert.Equal(StoriesData.CommandType.None, new StoriesData.StoryData { Command = "Bg" }.CommandType);
        Assert.Equal(StoriesData.AudioCommandType.None, new StoriesData.StoryData { AudioCommand = "" }.AudioCommandType);
    }

    // Clicks for the next row and counts the times the shot flashes fully before play settles.
    int ShotsOfNextRow()
    {
        // The click does not advance any frames, so the first frame of the flash is counted too.
        Press("_button");
        var (shots, lit) = (0, false);
        while (Engine.Busy)
        {
            Engine.Step(1 / 60f);
            var now = Get<Image>("_shotImage").alpha >= 1;
            // Only a rising edge counts: alpha values of 0.5, 1, 1, 0.2, 1 give two shots, not
            // three.
            shots += now && !lit ? 1 : 0;
            lit = now;
        }
        return shots;
    }
}
