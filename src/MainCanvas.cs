/*
 * Drives a visual-novel style story screen. It walks a list of story records one at a time, and
 * for each record runs the chapter, audio, transition, background and event commands in a fixed
 * order, then types the record's text. A single enumerator is the shared cursor: StoryInit builds
 * it and skips past records already reached. OnButtonClick advances it and awaits each handler in
 * turn before HandlePageBreak runs the event step and re-enables the advance button. Start wires
 * the buttons and sliders with UniRx subscriptions tied to this component, and volume changes are
 * written back through SaveManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// AudioInit and StoryInit must run before any button can advance the story, because every handler
/// reads the enumerator's Current record.
/// </summary>
public class MainCanvas : MonoBehaviour
{
    [SerializeField] private Button _menuButton;
    [SerializeField] private Button _menuCloseButton;
    [SerializeField] private GameObject _menuPanel;
    [SerializeField] private Slider _volumeBgmSlider;
    [SerializeField] private Slider _volumeSeSlider;
    [SerializeField] private Button _titleButton;
    [SerializeField] private Button _titleYesButton;
    [SerializeField] private Button _titleNoButton;
    [SerializeField] private GameObject _titlePanel;
    [SerializeField] private Button _button;
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Image _bgImage;
    [SerializeField] private Image _characterImage;
    [SerializeField] private Image _eventImage;
    [SerializeField] private GameObject _eventObject;
    [SerializeField] private Image _gaugeFillImage;
    [SerializeField] private Image _switchImage;
    [SerializeField] private GameObject _tutorialObject;
    [SerializeField] private Image _shotImage;
    [SerializeField] private GameObject _effectObject;
    [SerializeField] private Image _effectImage;
    [SerializeField] private Sprite _effectSprite1;
    [SerializeField] private Sprite _effectSprite2;
    [SerializeField] private Sprite _effectSprite3;
    [SerializeField] private Canvas _titleCanvas;
    [SerializeField] private Canvas _mainCanvas;
    [SerializeField] private Image _pageBreakImage;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _bgNameText;
    [SerializeField] private Image _chapterBgImage;
    [SerializeField] private Button _chapterButton;
    [SerializeField] private TextMeshProUGUI _chapterText1;
    [SerializeField] private TextMeshProUGUI _chapterText2;
    [SerializeField] private TitleCanvas _titleCanvasScript;

    [Header("Audio")]
    [SerializeField] private AudioSource _audioSourceBGM;
    [SerializeField] private AudioSource _audioSourceSE;
    [SerializeField] private AudioSource _audioSourceSystem;
    [SerializeField] private AudioSource _audioSourceShot;
    [SerializeField] private AudioSource _audioSourceEffect;
    [SerializeField] private AudioSource _audioSourceChapter;
    [SerializeField] private AudioSource _audioSourceGauge;

    [SerializeField] private GameObject _endPanel;
    [SerializeField] private Button _endPanelCloseButton;

    /// <summary>
    /// Shared cursor over the story records. Only StoryInit and OnButtonClick move it, and every
    /// handler reads Current, so each handler acts on the record most recently reached.
    /// </summary>
    private IEnumerator<StoriesData.StoryData> _storiesEnumerator;

    /// <summary>
    /// Slider values are multiplied by these before they reach the AudioSources, so a slider at 1.0
    /// gives BGM volume 0.3 and SE volume 0.5. The saved value is the raw slider value, not the
    /// scaled one.
    /// </summary>
    private float _volumeScaleFactorBGM = 0.3f;
    private float _volumeScaleFactorSE = 0.5f;
    /// <summary>
    /// Resting local position of the effect object, captured once in Awake so that each Effect
    /// record can restart its bounce from the same place.
    /// </summary>
    private Vector3 _effectBasePosition;

    private void Awake()
    {
        // Endless yoyo bob: the page-break marker moves 5 units down over 0.5 s and back, starting
        // from its position at Awake.
        _pageBreakImage.transform.DOLocalMove(_pageBreakImage.transform.localPosition + new Vector3(0, -5, 0), 0.5f)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Yoyo);
        _effectBasePosition = _effectObject.transform.localPosition;
    }

    /// <summary>
    /// Applies the saved volumes to both sliders and every AudioSource. The BGM source uses the BGM
    /// factor, and the six other sources share the SE factor. In Start this runs before the slider
    /// subscriptions exist, so these assignments are not saved back.
    /// </summary>
    public void AudioInit()
    {
        Debug.Log(SaveManager.Instance.VolumeBGM);
        Debug.Log(SaveManager.Instance.VolumeSE);
        _volumeBgmSlider.value = SaveManager.Instance.VolumeBGM;
        _volumeSeSlider.value = SaveManager.Instance.VolumeSE;
        _audioSourceBGM.volume = SaveManager.Instance.VolumeBGM * _volumeScaleFactorBGM;
        _audioSourceSE.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
        _audioSourceSystem.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
        _audioSourceEffect.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
        _audioSourceShot.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
        _audioSourceChapter.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
        _audioSourceGauge.volume = SaveManager.Instance.VolumeSE * _volumeScaleFactorSE;
    }

    /// <summary>
    /// Resets the story view to a blank state, rebuilds the cursor from StoriesData, fast-forwards
    /// it, then shows the next record.
    /// </summary>
    public void StoryInit()
    {
        _text.text = "";
        _nameText.text = "";
        _bgNameText.text = "";
        _audioSourceBGM.clip = null;
        _audioSourceSE.clip = null;
        _audioSourceBGM.Stop();
        _audioSourceSE.Stop();
        _bgImage.sprite = null;
        _bgImage.gameObject.SetActive(false);
        _characterImage.sprite = null;
        _characterImage.gameObject.SetActive(false);
        _eventImage.sprite = null;
        _eventImage.gameObject.SetActive(false);
        _eventObject.SetActive(false);
        _effectImage.sprite = null;
        _effectObject.SetActive(false);
        _gaugeFillImage.fillAmount = 0;
        // Zero-duration fades make the switch and shot overlays transparent.
        _switchImage.DOFade(0, 0);
        _shotImage.DOFade(0, 0);
        _effectObject.SetActive(false);
        // The chapter button stays off until a ChapterUnlock card has finished showing its
        // subtitle.
        _chapterButton.interactable = false;
        Debug.Log("StoryInit");

        var storyDatas = StoriesData.Instance.Items;
        // A new enumerator is built on every call, so calling StoryInit again restarts the cursor
        // from the saved point.
        _storiesEnumerator = storyDatas.Cast<StoriesData.StoryData>().GetEnumerator();

        Debug.Log(SaveManager.Instance.CurrentReachedStoryID);

        // Advances the cursor CurrentReachedStoryID times without running any handler, and stops
        // early if the records run out. For an ID of 3 the cursor lands on record index 2; the
        // OnButtonClick below then moves to index 3 and plays it. The skipped records' audio and
        // image commands are not replayed. With an ID of 0 or less nothing is skipped.
        for (int i = SaveManager.Instance.CurrentReachedStoryID; i > 0; i--)
        {
            if(_storiesEnumerator.MoveNext())
            {
                continue;
            }
            else
            {
                break;
            }
        }

        // Shows the first unplayed record. If the skip loop reached the end, this only logs that
        // no stories remain.
        OnButtonClick();
    }

    /// <summary>
    /// Initializes audio and story, then subscribes every control. Each subscription is disposed
    /// together with this component through AddTo.
    /// </summary>
    private void Start()
    {
        //オーディオ初期化
        AudioInit();

        //ストーリー初期化
        StoryInit();

        //ボタンのクリック検知
        _chapterButton
            .OnClickAsObservable()
            .Subscribe(_ =>
            {
                //ボタンを押した直後に非アクティブにしないとエラーが発生する
                _chapterButton.interactable = false;
                // Advances to the record after the chapter card. Meanwhile the overlay, the card
                // and its texts all fade out over 1 s.
                OnButtonClick();
                _switchImage.DOFade(0, 1.0f);

                _chapterBgImage.DOFade(0, 1.0f);
                _chapterText1.DOFade(0, 1.0f);
                // When the fade ends, the card is hidden and its background and first text snap
                // back to full alpha. The subtitle is left transparent because
                // HandleChapterOperationAsync fades it in itself.
                _chapterText2.DOFade(0, 1.0f)
                .OnComplete(() =>{
                    _chapterBgImage.gameObject.SetActive(false);
                    _chapterBgImage.DOFade(1, 0.0f);
                    _chapterText1.DOFade(1, 0.0f);
                });

            })
            .AddTo(this);

        _button
            .onClick
            .AsObservable()
            .Subscribe(_ =>
            {
                // The main advance button. OnButtonClick disables it until the record has fully
                // played.
                OnButtonClick();
            })
            .AddTo(this);

        _menuButton
            .onClick
            .AsObservable()
            .Subscribe(_ =>
            {
                // Each menu and title action plays the system click sound first.
                _audioSourceSystem.Play();
                _menuPanel.SetActive(true);
            })
            .AddTo(this);

        _menuCloseButton
            .onClick
            .AsObservable()
            .Subscribe(_ => 
            {
                _audioSourceSystem.Play();
                _menuPanel.SetActive(false);
            })
            .AddTo(this);

        _volumeBgmSlider
           .OnValueChangedAsObservable()
           .Skip(1)
           .Throttle(TimeSpan.FromSeconds(0.3f))
           .Subscribe(value =>
           {
               Debug.Log("BGM Volume Changed");
               float adjustedVolume = value * _volumeScaleFactorBGM;
               _audioSourceBGM.volume = adjustedVolume;
               SaveManager.Instance.VolumeBGM = value;
               SaveManager.Instance.Save();
           })
           .AddTo(this);

        _volumeSeSlider
           .OnValueChangedAsObservable()
           .Skip(1)
           .Throttle(TimeSpan.FromSeconds(0.3f))
           .Subscribe(value =>
           {
               Debug.Log("SE Volume Changed");
               // Every SE-class source gets the same scaled value, matching AudioInit; a slider at
               // 0.6 gives 0.3.
               float adjustedVolume = value * _volumeScaleFactorSE;
               _audioSourceSE.volume = adjustedVolume;
               _audioSourceSystem.volume = adjustedVolume;
               _audioSourceEffect.volume = adjustedVolume;
               _audioSourceShot.volume = adjustedVolume;
               _audioSourceChapter.volume = adjustedVolume;
               _audioSourceGauge.volume = adjustedVolume;
               SaveManager.Instance.VolumeSE = value;
               SaveManager.Instance.Save();
           })
           .AddTo(this);

        _titleButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                _audioSourceSystem.Play();
                _titlePanel.SetActive(true);
            })
            .AddTo(this);

        _titleYesButton.OnClickAsObservable()
            .Subscribe(_ =>
             {
                 // Closes both panels, deactivates this canvas, activates the title canvas, then
                 // calls the title canvas's AudioInit and LoadInit.
                 _audioSourceSystem.Play();
                 _menuPanel.SetActive(false);
                 _titlePanel.SetActive(false);
                 _titleCanvas.gameObject.SetActive(true);
                 _mainCanvas.gameObject.SetActive(false);
                 _titleCanvasScript.AudioInit();
                 _titleCanvasScript.LoadInit();
             })
            .AddTo(this);

        _titleNoButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                _audioSourceSystem.Play();
                _titlePanel.SetActive(false);
            })
            .AddTo(this);

        _tutorialObject.GetComponent<Button>().OnClickAsObservable().Subscribe(_ =>
        {
            // Slides the tutorial 720 units down from wherever it currently is. EventStart later
            // moves it back to its local origin.
            _tutorialObject.transform.DOLocalMove(_tutorialObject.transform.localPosition + new Vector3(0, -720, 0), 0.5f).SetEase(Ease.OutBack);
        }).AddTo(this);

        _endPanelCloseButton.OnClickAsObservable().Subscribe(_ =>
        {
            // Returns to the title the same way the title Yes button does, and also hides the end
            // panel.
            _audioSourceSystem.Play();
            _endPanel.SetActive(false);
            _menuPanel.SetActive(false);
            _titlePanel.SetActive(false);
            _titleCanvas.gameObject.SetActive(true);
            _mainCanvas.gameObject.SetActive(false);
            _titleCanvasScript.AudioInit();
            _titleCanvasScript.LoadInit();
        }).AddTo(this);
    }

    private async void OnButtonClick()
    {
        // Plays one record. The method is async void, so callers don't wait for it. The advance
        // button is disabled first, so a click can't move the cursor while the steps below are
        // still awaiting. When no record is left, nothing changes on screen.
        if (_storiesEnumerator.MoveNext())
        {
            Debug.Log("===========button interactable false");
            _button.interactable = false;

            // Chapter操作の完了を待つ
            await HandleChapterOperationAsync();
            Debug.Log("All chapter operations finished!");

            // Audio操作の完了を待つ
            await HandleAudioOperationAsync();
            Debug.Log("All audio operations finished!");

            // 画面切替操作の完了を待つ
            await HandleTransitionOperationAsync();
            Debug.Log("All effect operations finished!");

            // BG操作の完了を待つ
            await HandleBGOperationAsync();
            Debug.Log("All image operations finished!");


            _nameText.text = "";
            _nameText.text = _storiesEnumerator.Current?.Name;
            _text.text = "";

            _pageBreakImage.gameObject.SetActive(false);
            // Types the record's text over 0.5 s at a constant rate while the page-break marker is
            // hidden. HandlePageBreak runs from the completion callback, so event commands happen
            // only after the text is fully shown.
            await _text.DOText(_storiesEnumerator.Current?.Text, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                HandlePageBreak();
            });
        }
        else
        {
            Debug.Log("No more stories.");
        }
    }

    private async Task HandleChapterOperationAsync()
    {
        // ChapterUnlock clears the character and background sprites, shows the chapter card, and
        // types "Chapter{ID}\n{title}" over 1 s after a 0.5 s delay. For ChapterID 2 the first
        // line reads "Chapter2". The await ends when typing ends, so the subtitle fade and the
        // enabling of the chapter button come later, after the unlock has been saved.
        if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.ChapterUnlock)
        {
            _characterImage.sprite = null;
            _bgImage.sprite = null;
            await _switchImage.DOFade(0, 0);
            _chapterBgImage.gameObject.SetActive(true);
            _chapterText1.text = "";
            _chapterText2.text = _storiesEnumerator.Current.ChapterSubTitle;
            var text = string.Format("Chapter{0}\n{1}", _storiesEnumerator.Current.ChapterID, _storiesEnumerator.Current.ChapterTitle);
            await _chapterText1.DOText(text, 1.0f)
                              .SetDelay(0.5f)
                              .OnStart(() =>
                              {
                                  // The chapter sound starts when typing begins, after the delay.
                                  _audioSourceChapter.Play();
                              })
                              .OnComplete(() =>
                              {
                                _chapterText2.DOFade(1, 1.0f).OnComplete(() =>
                                {
                                    _chapterButton.interactable = true;
                                });
                              });

            SaveManager.Instance.UnlockChapter(_storiesEnumerator.Current.ChapterID);
            SaveManager.Instance.Save();
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.ChapterEnd)
        {
            // ChapterEnd only fades the overlay to opaque. HandlePageBreak then advances to the
            // next record without a click.
            await _switchImage.DOFade(1, 1.0f).SetDelay(0.5f);
            Debug.Log("ChapterEnd");
        }
    }

    /// <summary>
    /// Only one audio command runs per record. A reference with an empty GUID is skipped, so the
    /// previous clip keeps playing. Loaded clips are never released.
    /// </summary>
    private async Task HandleAudioOperationAsync()
    {
        if (_storiesEnumerator.Current.AudioCommandType == StoriesData.AudioCommandType.PlayBgm)
        {
            Debug.Log("Bgm");
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.BGM.AssetGUID))
            {
                // The await holds the whole record until the clip has loaded. The new clip
                // replaces the previous one and starts from the beginning.
                var loadedAudio = await Addressables.LoadAssetAsync<AudioClip>(_storiesEnumerator.Current.BGM).Task;
                _audioSourceBGM.clip = loadedAudio;
                _audioSourceBGM.Play();
            }
        }
        else if (_storiesEnumerator.Current.AudioCommandType == StoriesData.AudioCommandType.PlaySE)
        {
            Debug.Log("SE");
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.SE.AssetGUID))
            {
                var loadedAudio = await Addressables.LoadAssetAsync<AudioClip>(_storiesEnumerator.Current.SE).Task;
                _audioSourceSE.clip = loadedAudio;
                _audioSourceSE.Play();
            }
        }
        else if (_storiesEnumerator.Current.AudioCommandType == StoriesData.AudioCommandType.StopBgm)
        {
            Debug.Log("StopBgm");
            // StopBgm stops playback but leaves the clip on the source.
            _audioSourceBGM.Stop();
        }
    }

    private async Task HandleTransitionOperationAsync()
    {
        // EventStart and EventEnd fade the overlay in here and fade it out later in
        // HandleEventOperationAsync, so the scene change happens behind an opaque overlay.
        if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.EventStart || _storiesEnumerator.Current.CommandType == StoriesData.CommandType.EventEnd)
        {
            await _switchImage.DOFade(1, 1.0f).SetDelay(0.5f);
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.GameEnd)
        {
            // GameEnd snaps the overlay to opaque, then starts a 3 s fade-out after 0.5 s that is
            // not awaited. HandleBGOperationAsync therefore opens the end panel without waiting
            // for the fade.
            await _switchImage.DOFade(1, 0).OnComplete(() =>
            {
                _switchImage.DOFade(0, 3.0f).SetDelay(0.5f);
            });
        }
    }

    // Event操作の完了を待つメソッド
    private async Task HandleEventOperationAsync()
    {
        // Runs after the text is typed, called from HandlePageBreak, and the advance button stays
        // disabled until it finishes. A record can carry both a gauge update and a command type;
        // the gauge part runs first.
        Debug.Log(_storiesEnumerator.Current.EventCommandType);
        Debug.Log(StoriesData.EventCommandType.GaugeUpdate);
        if (_storiesEnumerator.Current.EventCommandType == StoriesData.EventCommandType.GaugeUpdate)
        {
            Debug.Log("GaugeUpdate");
            // Fills the gauge to the record's Gauge value over 0.5 s, with the gauge sound
            // playing.
            _audioSourceGauge.Play();
            await _gaugeFillImage.DOFillAmount(_storiesEnumerator.Current.Gauge, 0.5f).SetEase(Ease.Linear);
            // Only an exact 1f triggers the two shots. Each shot reaches full alpha after about 1
            // s and is followed by a 2 s pause, so a full gauge holds the record for about 6.5 s
            // including the fill.
            if (_storiesEnumerator.Current.Gauge == 1f)
            {
                await PlayShotAsync();
                await UniTask.Delay(2000);
                await PlayShotAsync();
                await UniTask.Delay(2000);
            }
        }

        if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.EventStart)
        {
            Debug.Log("EventStart");
            // EventStart resets the gauge to empty and hides the background before the event image
            // arrives.
            _gaugeFillImage.fillAmount = 0;
            _bgImage.gameObject.SetActive(false);
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.画像.AssetGUID))
            {
                // The sprite load is not awaited. The callback sizes, places and shows the event
                // image whenever the load completes, independently of the fade below.
                Addressables.LoadAssetAsync<Sprite>(_storiesEnumerator.Current.画像).Completed += (AsyncOperationHandle<Sprite> handle) =>
                {
                    _eventImage.sprite = handle.Result;
                    _eventImage.SetNativeSize();
                    // X and Z come from the character image's local position, while Y comes from
                    // the record.
                    _eventImage.transform.localPosition = new Vector3(
                        _characterImage.transform.localPosition.x,
                        _storiesEnumerator.Current.PositionY,
                        _characterImage.transform.localPosition.z
                    );
                    _eventImage.transform.localScale = new Vector3(
                        _storiesEnumerator.Current.Scale,
                        _storiesEnumerator.Current.Scale,
                        _storiesEnumerator.Current.Scale
                    );
                    _eventImage.gameObject.SetActive(true);
                    _eventObject.SetActive(true);
                };
            }
            // Fades the overlay out over 1 s after a 0.5 s delay, and slides the tutorial to its
            // local origin with an overshoot as the fade starts.
            await _switchImage.DOFade(0, 1.0f).SetDelay(0.5f).OnStart(() =>
            {
                _tutorialObject.transform.DOLocalMove(Vector3.zero, 0.5f).SetEase(Ease.OutBack);
            });
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.EventEnd)
        {
            Debug.Log("EventEnd");
            // EventEnd clears and hides the event image and shows the background again before
            // fading the overlay out.
            _eventImage.sprite = null;
            _eventImage.SetNativeSize();
            _eventImage.gameObject.SetActive(false);
            _eventObject.SetActive(false);
            _bgImage.gameObject.SetActive(true);
            await _switchImage.DOFade(0, 1.0f).SetDelay(0.5f);
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.Effect)
        {
             // Picks one of three effect sprites by the record's Effect string. Any other string
             // leaves the effect image with no sprite, but the object is still shown, plays its
             // sound and animates.
             switch(_storiesEnumerator.Current.Effect)
            {
                case "びっくり":
                    _effectImage.sprite = _effectSprite1;
                    break;
                case "よろこび":
                    _effectImage.sprite = _effectSprite2;
                    break;
                case "こまり":
                    _effectImage.sprite = _effectSprite3;
                    break;
                default:
                    _effectImage.sprite = null;
                    break;
            }
                _audioSourceEffect.Play();
                _effectObject.SetActive(true);
               
                // Each Effect record raises the object 50 units from where it rests.
                _effectObject.transform.localPosition = _effectBasePosition;
                _effectObject.transform.DOLocalMove(_effectBasePosition + new Vector3(0, 50, 0), 0.5f).SetEase(Ease.OutBounce);
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.RMEffect)
        {
            // RMEffect only hides the object; the sprite stays set until the next Effect record.
            _effectObject.SetActive(false);
        }
        else
        {
            Debug.Log("None");
        }
    }

    private async Task PlayShotAsync()
    {
        // One shot flash: after a 0.5 s wait it fades the shot overlay in over 0.5 s with the shot
        // sound at the start. It then starts a 2 s fade-out that the caller does not wait for.
        await _shotImage.DOFade(1, 0.5f)
                        .SetDelay(0.5f)
                        .SetEase(Ease.Linear)
                        .OnStart(() =>
                        {
                            _audioSourceShot.Play();
                        })
                        .OnComplete(() =>
                        {
                            _shotImage.DOFade(0, 2.0f).SetEase(Ease.Linear);
                        });
    }

    private async Task HandleBGOperationAsync()
    {
        // BG, Character and EventImage share one pattern: load the sprite, set its native size,
        // place it at the record's X and Y while keeping the current Z, and scale it uniformly by
        // Scale. An empty GUID skips the load and leaves the previous image in place.
        if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.BG)
        {
            Debug.Log("BG");
            // The background name is set even when the record gives no image.
            _bgNameText.text = _storiesEnumerator.Current.BGName;
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.画像.AssetGUID))
            {
                var loadedImage = await Addressables.LoadAssetAsync<Sprite>(_storiesEnumerator.Current.画像).Task;
                _bgImage.sprite = loadedImage;
                _bgImage.gameObject.SetActive(true);
                _bgImage.SetNativeSize();
                _bgImage.transform.localPosition = new Vector3(
                    _storiesEnumerator.Current.PositionX,
                    _storiesEnumerator.Current.PositionY,
                    _bgImage.transform.localPosition.z
                );
                _bgImage.transform.localScale = new Vector3(
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale
                );
            }
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.Character)
        {
            Debug.Log("Character");
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.画像.AssetGUID))
            {
                var loadedImage = await Addressables.LoadAssetAsync<Sprite>(_storiesEnumerator.Current.画像).Task;
                _characterImage.sprite = loadedImage;
                _characterImage.SetNativeSize();
                _characterImage.transform.localPosition = new Vector3(
                    _storiesEnumerator.Current.PositionX,
                    _storiesEnumerator.Current.PositionY,
                    _characterImage.transform.localPosition.z
                );
                _characterImage.transform.localScale = new Vector3(
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale
                );
                _characterImage.gameObject.SetActive(true);
            }
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.EventImage)
        {
            Debug.Log("EventImage");
            if (!string.IsNullOrEmpty(_storiesEnumerator.Current.画像.AssetGUID))
            {
                var loadedImage = await Addressables.LoadAssetAsync<Sprite>(_storiesEnumerator.Current.画像).Task;
                _eventImage.sprite = loadedImage;
                _eventImage.SetNativeSize();
                _eventImage.transform.localPosition = new Vector3(
                    _storiesEnumerator.Current.PositionX,
                    _storiesEnumerator.Current.PositionY,
                    _eventImage.transform.localPosition.z
                );
                _eventImage.transform.localScale = new Vector3(
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale,
                    _storiesEnumerator.Current.Scale
                );
                _eventImage.gameObject.SetActive(true);
            }
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.GameEnd)
        {
            // GameEnd opens the end panel; its close button returns to the title.
            _endPanel.SetActive(true);
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.RMCharacter)
        {
            Debug.Log("RMCharacter");
            _characterImage.sprite = null;
            _characterImage.gameObject.SetActive(false);
        }
        else if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.RMEventImage)
        {
            Debug.Log("RMEventImage");
            _eventImage.sprite = null;
            _eventImage.gameObject.SetActive(false);
            // Removing an event image also shows the background again, which EventStart hides.
            _bgImage.gameObject.SetActive(true);
        }
    }


    // 共通処理を実行するメソッド
    private async void HandlePageBreak()
    {
        // Event commands run first; only then do the page-break marker and the advance button come
        // back. After a ChapterEnd record, the following record plays without a click.
        await HandleEventOperationAsync();
        _pageBreakImage.gameObject.SetActive(true);
        Debug.Log("===========button interactable true");
        _button.interactable = true;
        if (_storiesEnumerator.Current.CommandType == StoriesData.CommandType.ChapterEnd)
        {
            OnButtonClick();
        }
    }
}
