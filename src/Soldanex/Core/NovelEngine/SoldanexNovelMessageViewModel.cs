/*
 * Holds the text holder, the currently revealed prefix of its tag-free text, and a flag that asks
 * views to rebuild window-wide state. RefreshVisibleText must be called after the reveal position
 * changes for VisibleText to follow it.
 */
namespace Soldanex.Core.NovelEngine
{
    /// <summary>
    /// メッセージ管理インターフェース用ViewModel
    /// </summary>
    public class SoldanexNovelMessageViewModel
    {
        /// <summary>
        /// 表示テキスト
        /// </summary>
        public SoldanexNovelTextHolder Text { get; }

        /// <summary>
        /// 見た目の表示用テキスト
        /// </summary>
        public string VisibleText { get; private set; }


        /// <summary>
        /// ウインドウをリフレッシュするか
        /// </summary>
        public bool RefreshWindow { get; set; }

        public SoldanexNovelMessageViewModel()
        {
            Text = new SoldanexNovelTextHolder();
            VisibleText = "";
            RefreshWindow = false;
        }

        public void RefreshVisibleText()
        {
            VisibleText = Text.Build();
        }
    }
}
