/*
 * Drives the title screen. On Start it sets volumes from saved values, builds one button per story
 * row with a nonzero ChapterID and enables those whose chapter is unlocked. It then wires the
 * buttons and sliders through UniRx subscriptions that are disposed with this object. New game and
 * chapter selection both set the starting story ID in SaveManager, then await GameStart, which
 * plays a sound, fades a cover image in and hands control to MainCanvas. Slider changes are
 * applied to the audio sources and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TitleCanvas : MonoBehaviour
{
    //新規ゲーム・ロードゲーム・設定用ボタン
    [SerializeField] private Button _newGameButton;
    [SerializeField] private Button _loadGameButton;
    [SerializeField] private Button _configButton;
    [SerializeField] private Button _configCloseButton;

    [SerializeField] private Slider _volumeBgmSlider;
    [SerializeField] private Slider _volumeSeSlider;

    [SerializeField] private AudioSource _audioSourceBGM;
    [SerializeField] private AudioSource _audioSourceSE;

    [SerializeField] private GameObject _loadGamePanel;
    [SerializeField] private Button _loadGamePanelCloseButton;

    [SerializeField] private GameObject _configPanel;

    // フェードのためのキャンバス
    [SerializeField] private Canvas _titleCanvas, _mainCanvas;
    [SerializeField] private Image _switchImage, _switchImageHighlight;

    // SEクリップ
    [SerializeField] private AudioClip _seClipDefault;
    [SerializeField] private AudioClip _seClipGameStart;

    [SerializeField] private Button[] _loadButtons;

    private int _selected;

    // Stories表示読み込み
    [SerializeField] private MainCanvas _mainCanvasScript;

    // LoadGamePanel処理用
    [SerializeField] private GameObject _chapterPrefab;
    [SerializeField] private Transform _chapterParentTransform;
    /// <summary>
    /// Start appends every created chapter object to this list, and LoadInit uses each object's
    /// position in it.
    /// </summary>
    [SerializeField] private List<GameObject> _chapterObjectList = new();

    // Volumeの調整
    float _volumeScaleFactorBGM = 0.3f;
    float _volumeScaleFactorSE = 0.5f;
    public void AudioInit()
    {
        Debug.Log(SaveManager.Instance.VolumeBGM);
        Debug.Log(SaveManager.Instance.VolumeSE);

        // Sliders show the stored 0 to 1 value, while the sources get the scaled one.
        _volumeBgmSlider.value = SaveManager.Instance.VolumeBGM;
        _volumeSeSlider.value = SaveManager.Instance.VolumeSE;

        _audioSourceBGM.volume = SaveManager.Instance.VolumeBGM * _volumeScaleFactorBGM;
        _audioSourceSE.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
    }

    async Task GameStart()
    {
        _audioSourceSE.clip = _seClipGameStart;
        _audioSourceSE.Play();
        // Awaiting the tween waits for its 0.05 second flash in, and the fade back out starts on
        // completion without being awaited.
        await _switchImageHighlight.DOFade(0.1f, 0.05f)
            .OnComplete(() => _switchImageHighlight.DOFade(0f, 0.05f));

        // The cover image fades in over 1.5 seconds after a 0.5 second delay, so the canvas swap
        // comes about 2 seconds after the flash.
        await _switchImage.DOFade(1f, 1.5f)
           .SetDelay(0.5f)
           .OnComplete(() =>
           {
               _titleCanvas.gameObject.SetActive(false);
               _mainCanvas.gameObject.SetActive(true);
               // The SE source gets its default clip back after the start sound, and the panel
               // buttons play that clip.
               _audioSourceSE.clip = _seClipDefault;
               _switchImage.DOFade(0f, 0f);
               // MainCanvas is initialised only once its canvas is active and SaveManager already
               // holds the chosen story ID.
               _mainCanvasScript.AudioInit();
               _mainCanvasScript.StoryInit();
           });
    }

    //-------審判の日-------//
    // 章選択パネル・チャプターオブジェクトのボタンの有効化
    public void LoadInit()
    {
        // チャプターが解放されているか確認してオブジェクトを操作
        SaveManager.Instance.CheckChapterUnlock();
        for (int i = 0; i < _chapterObjectList.Count; i++)
        {
            // Position in the list, not the row's ChapterID, picks the flag, so the third created
            // button is gated by chapter 3.
            _chapterObjectList[i].GetComponent<Button>().interactable = SaveManager.Instance.IsChapterUnlocked(i + 1);
        }
    }

    //-------審判の日-------//

    // Start is called before the first frame update
    private void Start()
    {
        // AudioInit
        AudioInit();

        //-------審判の日-------//
        // 章のボタンを生成
        StoriesData.Instance.Items
            .Where(story => story.ChapterID != 0) // ChapterID が 0 のものは除く
            .ToList()
            .ForEach(chapter =>
            {
                // 生成・設定
                GameObject chapterObject = Instantiate(_chapterPrefab, _chapterParentTransform);
                var chapterCell = chapterObject.GetComponent<ChapterCell>();
                chapterCell.SetData(chapter);
                //ゲームオブジェクトを保持・管理したいため
                _chapterObjectList.Add(chapterObject);
            });

        // LoadInitでロック管理
        LoadInit();

        //-------審判の日-------//
        // チャプター選択
        ChapterCell.OnClickedLoadButton.Subscribe((async story =>
        {
            // 処理中はボタンを押せないようにする
            _loadGamePanelCloseButton.interactable = false;
            // All chapter buttons and the close button stay disabled while GameStart runs and are
            // re-enabled before the panel is hidden.
            _chapterObjectList.ForEach(chapterObj =>
            {
                chapterObj.GetComponent<Button>().interactable = false;
            });

            // 選択した章のストーリーを設定する
            SaveManager.Instance.CurrentReachedStoryID = story.ID - 1;
            // CurrentReachedStoryID now holds the row ID minus one, for example 11 for a row with
            // ID 12.
            await GameStart();

            // ゲーム始まった後、ゲーム読み込みパネルを閉じる
            _loadGamePanelCloseButton.interactable = true;
            _chapterObjectList.ForEach(chapterObj =>
            {
                chapterObj.GetComponent<Button>().interactable = true;
            });
            // The panel hides only after GameStart has finished and the canvases have been
            // swapped.
            _loadGamePanel.SetActive(false);
        })).AddTo(this);

        //-------審判の日-------//


        // ボタンクリック処理
        _newGameButton.OnClickAsObservable().Subscribe(async (_) =>
        {
            // ボタンを選択不得にする
            _newGameButton.interactable = false;
            _loadGameButton.interactable = false;
            _configButton.interactable = false;

            // ストーリーを最初から設定する
            SaveManager.Instance.CurrentReachedStoryID = 0;

            // ゲーム始め
            await GameStart();

            // ゲーム始まった後、ボタンの選択不得を解除する
            _newGameButton.interactable = true;
            // The buttons are re-enabled after the swap, when the title canvas is already
            // inactive.
            _loadGameButton.interactable = true;
            _configButton.interactable = true;
        }
        ).AddTo(this);

        // 起動
        // ボタンクリック処理
        _loadGameButton.OnClickAsObservable()
        .Subscribe(_ =>
        {
            // Plays whatever clip the SE source holds, which is the default one after any
            // GameStart has finished.
            _audioSourceSE.Play();
            _loadGamePanel.SetActive(true);
        }).AddTo(this);

        // 閉じる
        _loadGamePanelCloseButton.OnClickAsObservable()
        .Subscribe(_ =>
        {
            _audioSourceSE.Play();
            _loadGamePanel.SetActive(false);
        }).AddTo(this);

        // 起動
        _configButton.OnClickAsObservable()
        .Subscribe(_ =>
        {
            _audioSourceSE.Play();
            _configPanel.SetActive(true);
        }).AddTo(this);

        // 完了
        _configCloseButton.OnClickAsObservable()
        .Subscribe(_ =>
        {
            _audioSourceSE.Play();
            _configPanel.SetActive(false);
        }).AddTo(this);

        // BGM調整
        _volumeBgmSlider.OnValueChangedAsObservable()
            .Skip(1) // AudioInitを受け取らないようにする
            .Throttle(TimeSpan.FromSeconds(0.3f)) // 0.3秒後
            .Subscribe(value =>
            {
                // Throttle passes a value only after the slider has rested for 0.3 seconds, so a
                // drag through many values saves just the last one.
                Debug.Log("BGM Volume Changed");
                var adjustedVolume = value * _volumeScaleFactorBGM; // 音量の補正
                _audioSourceBGM.volume = adjustedVolume; // 調整したValueをセット

                // The unscaled slider value is stored, and Save writes all game data, not just
                // this volume.
                SaveManager.Instance.VolumeBGM = value; // ValueをSaveManagerにセット
                SaveManager.Instance.Save(); // ValueをSaveManagerに送り、セーブ反映
            }).AddTo(this); // 破棄時に購読を解除する

        // SE調整
        _volumeSeSlider.OnValueChangedAsObservable()
            .Skip(1) // AudioInitを受け取らないようにする
            .Throttle(TimeSpan.FromSeconds(0.3f)) // 0.3秒後
            .Subscribe(value =>
            {
                Debug.Log("SE Volume Changed");
                var adjustedVolume = value * _volumeScaleFactorSE; // 音量の補正
                _audioSourceSE.volume = adjustedVolume; // 調整したValueをセット

                // Works like the BGM path but scales by 0.5, so a saved 0.8 plays at 0.4.
                SaveManager.Instance.VolumeSE = value; // ValueをSaveManagerにセット
                SaveManager.Instance.Save(); // ValueをSaveManagerに送り、セーブ反映
            }).AddTo(this); // 破棄時に購読を解除する
    }
}
