/*
 * Keeps one lazily created GameData record in memory and loads it from PlayerPrefs on first
 * access. The record holds story progress, two volumes and seven chapter unlock flags. The
 * property setters and UnlockChapter only change that memory. Nothing persists until Save writes
 * the whole record as JSON under one key.
 */
using UnityEngine;

/// <summary>
/// ゲームの進行状況と設定を管理し、データを JSON にして PlayerPrefs に保存します。
/// </summary>
public class SaveManager
{
    private const string GameDataKey = "GameData"; // PlayerPrefsのキー
    private const string FirstRunKey = "FirstRun"; // 初期化フラグ

    private static SaveManager _instance;
    private GameData _gameData;

    [System.Serializable]
    private class GameData
    {
        public int CurrentReachedStoryID = 0;
        public float VolumeBGM = 0.5f;
        public float VolumeSE = 0.5f;
        public bool[] ChapterReachedStatus = new bool[7];
    }
    #region public Method

    public static SaveManager Instance
    {
        get
        {
            // The first access constructs the instance, which runs Load, so the data is read once
            // and then shared by every caller.
            return _instance ??= new SaveManager();
        }
    }

    private SaveManager()
    {
        Load();
    }

    /// <summary>
    /// 章のロック解除
    /// </summary>
    public void UnlockChapter(int chapter)
    {
        Debug.Log($"UnlockChapter:{chapter}");
        // Chapters are numbered from 1, so chapter 1 sets index 0 and chapter 7 sets index 6.
        _gameData.ChapterReachedStatus[chapter - 1] = true;
    }

    /// <summary>
    /// 章が解除されているかどうか
    /// </summary>
    public bool IsChapterUnlocked(int chapter)
    {
        return _gameData.ChapterReachedStatus[chapter - 1];
    }

    /// <summary>
    /// 章の解除状況をログに出力 (デバッグ用)
    /// </summary>
    public void CheckChapterUnlock()
    {
        for (int i = 0; i < _gameData.ChapterReachedStatus.Length; i++)
        {
            Debug.Log($"Index: {i}, Value: {_gameData.ChapterReachedStatus[i]}");
        }
    }

    /// <summary>
    /// These setters change only the in-memory record, and Save must be called to persist them.
    /// </summary>
    public float VolumeBGM { get => _gameData.VolumeBGM; set => _gameData.VolumeBGM = value; }
    public float VolumeSE { get => _gameData.VolumeSE; set => _gameData.VolumeSE = value; }
    public int CurrentReachedStoryID { get => _gameData.CurrentReachedStoryID; set => _gameData.CurrentReachedStoryID = value; }

    /// <summary>
    /// ゲームデータを保存
    /// </summary>
    public void Save()
    {
        Debug.Log("Save");
        Debug.Log(_gameData.VolumeBGM);
        Debug.Log(_gameData.VolumeSE);
        // Writes every field at once and replaces any earlier JSON under the same key.
        string json = JsonUtility.ToJson(_gameData);
        PlayerPrefs.SetString(GameDataKey, json);
        PlayerPrefs.Save();
    }
    #endregion
    #region private Method
    /// <summary>
    /// ゲームデータの読み込み
    /// </summary>
    private void Load()
    {
        // ゲームを初めて実行するかチェック
        // 初めてならゲームを初期化する
        if (!PlayerPrefs.HasKey(FirstRunKey))
        {
            // PlayerPrefsをリセット
            PlayerPrefs.DeleteAll();

            // 初期化記録用のフラグを追加
            PlayerPrefs.SetString(FirstRunKey, "1"); // <- キー "FirstRun" に String "1" を設定
            // The flag is persisted at once, so later launches skip the wipe above and keep their
            // saved data.
            PlayerPrefs.Save();
        }

        // セーブデータを読み込み
        string json = PlayerPrefs.GetString(GameDataKey);
        // An absent or empty entry, as right after the wipe, yields a fresh GameData with volumes
        // of 0.5 and all chapters locked.
        _gameData = !string.IsNullOrEmpty(json) ? JsonUtility.FromJson<GameData>(json) : new GameData();
    }
    #endregion

}
