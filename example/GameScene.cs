// Does Unity's part for the game's scripts: builds in code what the scene holds, fills each
// script's [SerializeField] fields with objects named after the fields, runs the frames, delivers a
// user's commands and tells what the screen shows. The tests use it as well.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the game's scene with its two canvases and a dropdown sample, hands it to Engine, and
/// drives it by commands; Engine keeps its scene in static lists, so a GameScene must be disposed
/// before another one is made.
/// </summary>
public sealed class GameScene : IDisposable
{
    const float FrameTime = 1 / 60f;

    // Frames take real time, as for a player; the tests run them at once.
    public bool RealTime { get; set; }

    public GameScene()
    {
        var titleCanvas = new GameObject("_titleCanvas");
        var mainCanvas = new GameObject("_mainCanvas");
        var title = titleCanvas.AddComponent<TitleCanvas>();
        var main = mainCanvas.AddComponent<MainCanvas>();
        // Named as the scripts' fields are, so Wire hands both scripts these Canvas components
        // instead of making new objects for them.
        var canvases = new (string, object)[] { ("_titleCanvas", titleCanvas.AddComponent<Canvas>()), ("_mainCanvas", mainCanvas.AddComponent<Canvas>()) };

        var chapterPrefab = new GameObject("Chapter");
        var cell = chapterPrefab.AddComponent<ChapterCell>();
        // The prefab never goes to Engine.Load, so Engine finds no scripts on it; only copies made
        // from it under a loaded object are woken.
        Wire(cell, "", ("_loadButton", chapterPrefab.AddComponent<Button>()));

        // Each "panel/child" pair makes the child under an object named after the panel, which is
        // itself found or made under the script's object, e.g. _configPanel/_volumeSeSlider.
        Wire(title, "_loadGamePanel/_loadGamePanelCloseButton _loadGamePanel/_chapterParentTransform _configPanel/_configCloseButton _configPanel/_volumeBgmSlider _configPanel/_volumeSeSlider",
            canvases.Append(("_mainCanvasScript", main)).Append(("_chapterPrefab", chapterPrefab)).ToArray());
        Wire(main, "_menuPanel/_menuCloseButton _menuPanel/_volumeBgmSlider _menuPanel/_volumeSeSlider _menuPanel/_titleButton _titlePanel/_titleYesButton _titlePanel/_titleNoButton _endPanel/_endPanelCloseButton _chapterBgImage/_chapterButton _chapterBgImage/_chapterText1 _chapterBgImage/_chapterText2 _effectObject/_effectImage _eventObject/_tutorialObject _eventObject/_gaugeFillImage",
            canvases.Append(("_titleCanvasScript", title)).ToArray());

        // Wire has already put a placeholder AudioClip named "_seClipDefault" in that field, so
        // this runs only after Wire.
        Find<AudioSource>(titleCanvas, "_audioSourceSE").clip = Field<AudioClip>(title, "_seClipDefault");
        // With zero alpha and no sprite, Describe leaves these images out of Screen until a script
        // changes them.
        Find<Image>(titleCanvas, "_switchImage").alpha = 0;
        Find<Image>(titleCanvas, "_switchImageHighlight").alpha = 0;
        // A source plays only with a clip, and the clip's name is what Screen prints after
        // "plays".
        foreach (var sound in new[] { "System", "Shot", "Effect", "Chapter", "Gauge" })
            Find<AudioSource>(mainCanvas, "_audioSource" + sound).clip = new AudioClip { name = sound.ToLowerInvariant() };
        var tutorial = Find<Transform>(mainCanvas, "_tutorialObject").gameObject;
        tutorial.AddComponent<Button>();
        tutorial.AddComponent<Image>().sprite = new Sprite { name = "tutorial" };
        tutorial.transform.localPosition = new Vector3(0, -720, 0);
        // Hidden before Engine.Load: SetActive wakes scripts, but Engine has no roots yet, so
        // nothing runs here.
        foreach (var hidden in "_loadGamePanel _configPanel".Split(' '))
            Find<Transform>(titleCanvas, hidden).gameObject.SetActive(false);
        foreach (var hidden in "_menuPanel _titlePanel _endPanel _chapterBgImage".Split(' '))
            Find<Transform>(mainCanvas, hidden).gameObject.SetActive(false);
        // MainCanvas's Awake and Start wait until something makes this canvas active.
        mainCanvas.SetActive(false);

        var dropdownSample = new GameObject("DropdownSample");
        var sample = dropdownSample.AddComponent<DropdownSample>();
        Wire(sample, "");
        Find<TMP_Dropdown>(dropdownSample, "dropdownWithPlaceholder").value = -1;
        // A button under the sample that calls its handler, so "click Button" can reach it.
        Make("Button", dropdownSample).AddComponent<Button>().onClick.AddListener(sample.OnButtonClick);

        // Load runs Awake on the active scripts, and Settle then runs each Start and every frame
        // up to the first quiet point.
        Engine.Load(titleCanvas, mainCanvas, dropdownSample);
        Settle();
    }

    public void Dispose() => Engine.Unload();

    // The Nth active object of that name, or null.
    public GameObject Find(string name, int n = 1) =>
        Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).ElementAtOrDefault(n - 1);

    // Carries out one command (click NAME [N], slide NAME VALUE, select NAME INDEX, wait SECONDS,
    // show), then runs frames until nothing but endless loops is pending. Returns why it did
    // nothing, or null.
    public string Do(string command)
    {
        // An empty line gives no words and so counts as "show"; every word after the name (after
        // the verb for wait) must parse as an invariant-culture float, e.g. "slide _volumeSeSlider
        // 0.5" but not "0,5".
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var verb = words.FirstOrDefault() ?? "show";
        var known = (verb, words.Length) is ("show", <= 1) or ("wait", 2) or ("click", 2 or 3) or ("slide" or "select", 3);
        if (!known || words.Skip(verb == "wait" ? 1 : 2).Any(word => !float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            return $"not understood: {command}";
        if (verb == "show")
            return null;
        if (verb == "wait")
        {
            // FrameTime is added up in float, so "wait 0.5" runs about 30 frames; wait does not
            // settle afterwards.
            for (var t = 0f; t < Number(words[1]); t += FrameTime)
                Frame();
            return null;
        }
        // Only click takes an index: "click Chapter(Clone) 2" picks the second active object of
        // that name.
        var target = Find(words[1], words.Length == 3 && verb == "click" ? (int)Number(words[2]) : 1);
        string said = null;
        // The change is wrapped in an action so that it runs inside Engine.Run, where awaits in
        // the listeners post their continuations to Engine's queue; said stays null unless Click
        // refuses.
        Action act = verb switch
        {
            "click" when target?.GetComponent<Button>() is { } button => () => said = button.Click() ? null : $"{words[1]} is not interactable",
            "slide" when target?.GetComponent<Slider>() is { } slider => () => slider.value = Number(words[2]),
            "select" when target?.GetComponent<TMP_Dropdown>() is { } dropdown => () => dropdown.value = (int)Number(words[2]),
            _ => null,
        };
        // No active object of that name, or it lacks the component the verb needs.
        if (act == null)
            return $"no active {words[1]} to {verb}";
        Engine.Run(act);
        Settle();
        return said;
    }

    // Runs frames until nothing but endless loops is pending.
    public void Settle()
    {
        // Busy does not count tweens with negative loops, so an endless yoyo cannot keep this loop
        // going.
        while (Engine.Busy)
            Frame();
    }

    // One line for each active object with something to see.
    public IEnumerable<string> Screen() =>
        Engine.Objects.Where(o => o.activeInHierarchy).Select(Describe).Where(line => line != null);

    void Frame()
    {
        Engine.Step(FrameTime);
        // Sleeps only after the frame has run; the tests leave RealTime off and run frames at
        // once.
        if (RealTime)
            Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
    }

    /// <summary>
    /// Parts come in a fixed order, e.g. "_effectImage: sprite=none alpha=0.5 fill=0.25"; an object
    /// with nothing to show gives null.
    /// </summary>
    static string Describe(GameObject o)
    {
        var seen = new List<string>();
        if (o.GetComponent<Canvas>() != null)
            seen.Add("canvas");
        if (o.GetComponent<TextMeshProUGUI>() is { text: not "" } text)
            seen.Add($"\"{text.text.Replace("\n", "\\n")}\"" + (text.alpha < 1 ? $" alpha={F(text.alpha)}" : ""));
        if (o.GetComponent<Image>() is { } image && (image.sprite != null || image.alpha > 0))
            seen.Add($"sprite={image.sprite?.name ?? "none"} alpha={F(image.alpha)}" + (image.fillAmount < 1 ? $" fill={F(image.fillAmount)}" : ""));
        if (o.GetComponent<AudioSource>() is { } audio)
            seen.Add((audio.isPlaying ? $"plays {audio.clip.name} " : "") + $"volume={F(audio.volume)}");
        if (o.GetComponent<Slider>() is { } slider)
            seen.Add($"slider={F(slider.value)}");
        if (o.GetComponent<TMP_Dropdown>() is { } dropdown)
            seen.Add($"dropdown={dropdown.value}");
        if (o.GetComponent<Button>() is { } button)
            seen.Add(button.interactable ? "button" : "button, not interactable");
        if (!o.transform.localPosition.Equals(Vector3.zero))
            seen.Add($"position={o.transform.localPosition}");
        if (!o.transform.localScale.Equals(Vector3.one))
            seen.Add($"scale={o.transform.localScale}");
        return seen.Count == 0 ? null : $"{o.name}: {string.Join(", ", seen)}";
    }

    /// <summary>
    /// At most two decimals without trailing zeros: 0.333 gives "0.33" and 1 gives "1".
    /// </summary>
    static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // Fills the script's [SerializeField] fields: with the given value, else with an object named after
    // the field, found under the script's object or made there (under its parent of "parent/child"),
    // or a blank placeholder asset named after the field. Other fields keep their values.
    static void Wire(MonoBehaviour script, string parents, params (string name, object value)[] given)
    {
        // Maps each child to its panel, e.g. "_menuPanel/_titleButton" gives _titleButton →
        // _menuPanel; a child named twice makes ToDictionary throw.
        var parentOf = parents.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(pair => pair.Split('/')).ToDictionary(pair => pair[1], pair => pair[0]);
        // Searches the whole tree under the script's object first, so a second call for the same
        // name finds what the first one made.
        GameObject Named(string name) =>
            script.transform.Walk().Select(t => t.gameObject).FirstOrDefault(o => o.name == name)
            ?? Make(name, parentOf.TryGetValue(name, out var parent) ? Named(parent) : script.gameObject);
        foreach (var field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField))))
        {
            var type = field.FieldType;
            // A given value wins; a component already on the named object is reused before one is
            // added; a field of any other type that is not a Unity Object gets null and keeps its
            // value.
            var value = given.FirstOrDefault(g => g.name == field.Name).value
                ?? (type == typeof(GameObject) ? Named(field.Name)
                : typeof(Component).IsAssignableFrom(type) ? Named(field.Name).GetComponent(type) ?? Named(field.Name).AddComponent(type)
                : typeof(Object).IsAssignableFrom(type) ? Activator.CreateInstance(type) : null);
            // Only new placeholder assets lack a name; found or made GameObjects and components
            // already carry theirs.
            if (value is Object { name: null } asset)
                asset.name = field.Name;
            if (value != null)
                field.SetValue(script, value);
        }
    }

    /// <summary>
    /// First throws when no object of that name under root has a T.
    /// </summary>
    static T Find<T>(GameObject root, string name) =>
        root.transform.Walk().Where(t => t.gameObject.name == name).Select(t => t.gameObject.GetComponent<T>()).First(c => c != null);

    /// <summary>
    /// Reads a private field of the script's own type; it fails when no such field exists.
    /// </summary>
    static T Field<T>(object script, string name) =>
        (T)script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script);

    static GameObject Make(string name, GameObject parent)
    {
        var made = new GameObject(name);
        // The new object runs only if the parent is in Engine's loaded scene.
        made.transform.SetParent(parent.transform);
        return made;
    }
}
