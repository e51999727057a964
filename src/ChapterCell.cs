/*
 * Shows one story's chapter number, title, subtitle and optional thumbnail, and sends clicks on
 * its load button to one static stream carrying that story. SetData fills the cell; the button
 * handler wired in Start sends whatever StoryData holds at click time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UniRx;

public class ChapterCell : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI _chapterIDText;
    [SerializeField] TextMeshProUGUI _titleText;
    [SerializeField] TextMeshProUGUI _subTitleText;
    [SerializeField] Image _thumbnailImage;
    [SerializeField] Button _loadButton;
    /// <summary>
    /// Static, so every cell pushes to this one stream and listeners subscribe once.
    /// </summary>
    public static Subject<StoriesData.StoryData> OnClickedLoadButton = new();

    public StoriesData.StoryData StoryData;
    private void Start()
    {
        _loadButton.OnClickAsObservable()
            .Subscribe(_ =>
            {
                OnClickedLoadButton.OnNext(StoryData);
            });
    }

    /// <summary>
    /// async void: callers can't await the thumbnail load, but the text is set before the first
    /// await.
    /// </summary>
    public async void SetData(StoriesData.StoryData story)
    {
        StoryData = story;
        _chapterIDText.text = $"Chapter {story.ChapterID}";
        _titleText.text = story.ChapterTitle;
        _subTitleText.text = story.ChapterSubTitle;
        // An empty GUID keeps the previous sprite, position and scale.
        if (string.IsNullOrEmpty(story.画像.AssetGUID))
        {

        }
        else
        {
            var sprite = await Addressables.LoadAssetAsync<Sprite>(story.画像).Task;
            _thumbnailImage.sprite = sprite;
            // Native size comes first, so Scale multiplies the sprite's pixel size.
            _thumbnailImage.SetNativeSize();

            // 位置の変更
            Transform rt = _thumbnailImage.transform;
            var zVal = rt.localPosition.z;
            // Only x and y come from the story; the existing z is kept.
            rt.localPosition = new Vector3(story.PositionX, story.PositionY, zVal);

            // スケールの変更
            rt.localScale = new Vector3(story.Scale, story.Scale, story.Scale);
        }
    }

}
