using UnityEngine;
using UnityEngine.AddressableAssets; // Addressableのリソースは、AssetReferenceを必要とする
using UnityEngine.Scripting; // PreserveAttribute (UnityEngine.Scripting) で保護する

// ゲームリソースの定義、クエリ（取得）を、ScriptableObjectを介して
// プロジェクト内の他のスクリプトヤシステムに渡すことが出来ます。

// Unityで作成したScriptableObjectのクラスは、Resources/以下にScriptableObject(.asset)
// としてインスタンス化されています。

// ゲームデータをシングルトンで管理しているので、プロジェクト内のどこからでも
// アクセスできます。
public class StoriesData : ScriptableObject
{
    // Project内のどこからでもアクセスできるようインスタンス化しておく
    private static StoriesData m_Instance;
    public static StoriesData Instance
    {
        get
        {
            // Loads the Resources asset named "StoriesData" on first access. A null result is not
            // cached, so the load is retried on each access.
            return m_Instance ??= Resources.Load<StoriesData>("StoriesData");
        }
    }

    // ゲームコマンドを表現
    /// <summary>
    /// Command strings match by member name, so renaming a member breaks matching data rows;
    /// reordering does not.
    /// </summary>
    public enum CommandType
    {
        None,
        BG,             // 背景画像
        Character,      // キャラクター画像
        RMCharacter,    // キャラクター画像削除
        Effect,         // エフェクト画像
        RMEffect,       // エフェクト画像削除
        EventStart,     // イベント画像開始
        EventImage,     // イベント画像
        RMEventImage,   // イベント画像削除
        EventEnd,       // イベント画像終了
        ChapterUnlock,  // 章のロック解除
        ChapterEnd,     // 章の終了
        GameEnd,        // ゲームの終了
    }
    public enum AudioCommandType
    {
        None,
        PlayBgm,     // BGMの再生
        PlaySE,      // SEの再生
        StopBgm      // BGMの停止
    }
    public enum EventCommandType
    {
        None,
        GaugeUpdate
    }

    /// <summary>
    /// Empty rather than null, so LINQ over Items works when the asset has no rows.
    /// </summary>
    public StoryData[] Items = System.Array.Empty<StoryData>();

    [System.Serializable]
    [Preserve]
    public class StoryData
    {
        public int ID;

        public string Command;       // コマンド
        public string EventCommand;       // コマンド
        public string AudioCommand;       // コマンド

        public float PositionX;      // 座標
        public float PositionY;      // 座標
        public float Scale;          // 大きさ
        public float Gauge;          // ゲージ
        public string Path;          // Addressableのパス

        public string PathBGM; // BGMのパス
        public string PathSE; // SEのパス

        public string BGName; // BG

        //-------審判の日-------//
        public int ChapterID; // 章
        public string ChapterTitle; // CH
        public string ChapterSubTitle; // サブタイトル

        //-------審判の日-------//

        public string Name; // キャラクター名

        public string Text; // 台詞
        public string Effect; // エフェクト
        public AssetReferenceSprite 画像; // 画像

        public AssetReference BGM; // BGM
        public AssetReference SE; // SE

        /// <summary>
        /// NonSerialized keeps the cache out of the asset. Null means not parsed yet.
        /// </summary>
        [System.NonSerialized]
        private CommandType? _commandType;
        public CommandType CommandType
        {
            get
            {
                // Parsed once and then cached, so later changes to Command are not seen. The match
                // is case-sensitive; a null or unknown string gives None, and a numeric string
                // parses to that enum value.
                _commandType ??= System.Enum.TryParse(Command, out CommandType result) ? result : CommandType.None;
                return (CommandType)_commandType;
            }
        }

        /// <summary>
        /// Unlike CommandType, these two are parsed again on every read.
        /// </summary>
        public AudioCommandType AudioCommandType =>
            System.Enum.TryParse(AudioCommand, out AudioCommandType result) ? result : AudioCommandType.None;
        public EventCommandType EventCommandType =>
            System.Enum.TryParse(EventCommand, out EventCommandType result) ? result : EventCommandType.None;
    }

}
