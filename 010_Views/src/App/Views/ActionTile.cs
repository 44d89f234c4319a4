/*
 * Shows one selectable tile whose image, text, index and display flags live in a TileContent
 * child, and most members just forward to that child. The constructor builds the child, applies
 * the control template and focus style from resources, and forces the template to be built at once
 * so the template's Border is available for painting selection. Setting IsSelected repaints that
 * Border from resources. One static ActionPopup is shared by all tiles: it is created on first
 * hover and shows the action held in Tag while the pointer is over the tile. It is hidden when the
 * pointer leaves the tile or a button is pressed on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;
namespace App.Views {
    /// <summary>
    /// タイル表示UserControl
    /// </summary>
    internal sealed class ActionTile : ItemBase {
        #region 非公開フィールド
        /// <summary>
        /// Child that holds the tile's visible state; the image, text, index, hover image, border,
        /// corner and visibility members read and write this object rather than fields of the tile.
        /// </summary>
        private TileContent content;
        /// <summary>
        /// ボーダ。
        /// </summary>
        private global::System.Windows.Controls.Border border;
        /// <summary>
        /// Backing value for IsSelected; it starts false, but the border is not painted for either
        /// state until the IsSelected setter runs.
        /// </summary>
        private bool isSelected = false;
        /// <summary>
        /// ツールチップ。
        /// </summary>
        private static ActionPopup sharedPopup;
        #endregion
        #region このUserControl毎指定
        /// <summary>
        /// コントロールを生成する。
        /// </summary>
        public ActionTile() {
            // Stretch on both axes so the TileContent fills the whole tile instead of being sized
            // to its own content.
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = global::System.Windows.VerticalAlignment.Stretch;
            this.content = new TileContent();
            // Insets the content by 2 on every side inside the tile.
            this.content.Margin = new global::System.Windows.Thickness(2);
            // The same TileContent instance becomes the displayed Content, so changes forwarded to
            // it show up directly.
            this.Content = content;
            // The template is taken from application resources by a key fetched through
            // StringLookup; FindResource throws if no resource has that key.
            this.Template = ((global::System.Windows.Controls.ControlTemplate)(this.FindResource(StringLookup.Get(-1811201479))));
            this.FocusVisualStyle = ((global::System.Windows.Style)(this.FindResource(StringLookup.Get(-1811263686))));
            // Builds the template during construction so OnApplyTemplate assigns border before any
            // caller can set IsSelected, whose setter writes to border.
            this.ApplyTemplate();
        }
        /// <summary>
        /// テンプレートが作成されたときに呼び出される。
        /// </summary>
        public override void OnApplyTemplate() {
            // The template must contain a Border with this name; otherwise the cast yields null
            // and the next line throws.
            this.border = ((global::System.Windows.Controls.Border)(this.GetTemplateChild(StringLookup.Get(-1811263632))));
            // The border starts with zero thickness.
            this.border.BorderThickness = new global::System.Windows.Thickness(0);
            base.OnApplyTemplate();
        }
        /// <summary>
        /// 表示するイメージを返す。
        /// </summary>
        public global::System.Windows.Media.ImageSource Image {
            get {
                return this.content.Image;
            }
            set {
                this.content.Image = value;
            }
        }
        /// <summary>
        /// 枠線の幅を返す。
        /// </summary>
        public double GetBorderWidth() {
            return this.content.GetBorderWidth();
        }
        public void SetBorderWidth(double e) {
            this.content.SetBorderWidth(e);
        }
        /// <summary>
        /// 角の丸みを返す。
        /// </summary>
        public double GetCornerRadius() {
            return this.content.GetCornerRadius();
        }
        public void SetCornerRadius(double e) {
            this.content.SetCornerRadius(e);
        }
        /// <summary>
        /// ホバー時の画像を返す。
        /// </summary>
        public global::System.Windows.Media.ImageSource GetHoverImage() {
            return this.content.GetHoverImage();
        }
        public void SetHoverImage(global::System.Windows.Media.ImageSource e) {
            this.content.SetHoverImage(e);
        }
        /// <summary>
        /// 表示テキストを返す。
        /// </summary>
        public string Text {
            get {
                return this.content.Text;
            }
            set {
                this.content.Text = value;
            }
        }
        /// <summary>
        /// インデックス。
        /// </summary>
        public int Index {
            get {
                // The index is stored in the TileContent, not in the tile, so it is read back from
                // there.
                return this.content.GetIndex();
            }
            set {
                this.content.SetIndex(value);
            }
        }
        /// <summary>
        /// バッジ表示有無。
        /// </summary>
        public bool GetShowBadge() {
            return this.content.GetShowBadge();
        }
        public void SetShowBadge(bool e) {
            this.content.SetShowBadge(e);
        }
        /// <summary>
        /// アイコン表示有無。
        /// </summary>
        public bool GetShowIcon() {
            return this.content.GetShowIcon();
        }
        public void SetShowIcon(bool e) {
            this.content.SetShowIcon(e);
        }
        /// <summary>
        /// キャプション表示有無。
        /// </summary>
        public bool GetShowCaption() {
            return this.content.GetShowCaption();
        }
        public void SetShowCaption(bool e) {
            this.content.SetShowCaption(e);
        }
        /// <summary>
        /// 表示テキストを返す(Tag優先)。
        /// </summary>
        public override string ToString() {
            // A non-null Tag wins, so a tile that carries an action reports that object's text;
            // without a Tag the control's default text is returned.
            if (this.Tag != null) {
                return this.Tag.ToString();
            }
            return base.ToString();
        }
        /// <summary>
        /// 選択状態。
        /// </summary>
        public bool IsSelected {
            get {
                return this.isSelected;
            }
            set {
                this.isSelected = value;
                // The background uses one of two brushes looked up in resources, chosen by the new
                // selection state, so it is repainted on every assignment, including when the
                // value does not change.
                this.border.Background =  this.isSelected ? ((global::System.Windows.Media.Brush)(this.FindResource(StringLookup.Get(-1811263643)))) : ((global::System.Windows.Media.Brush)(this.FindResource(StringLookup.Get(-1811185738))));
                // A selected tile gets a resource brush for its outline, and an unselected one
                // gets a transparent outline.
                this.border.BorderBrush = this.isSelected ?
                    ((global::System.Windows.Media.Brush)(this.FindResource(StringLookup.Get(-1811265398)))) :
                    global::System.Windows.Media.Brushes.Transparent;
            }
        }
        /// <summary>
        /// アクションの説明を表示する共有ポップアップを返す。
        /// </summary>
        public static ActionPopup GetSharedPopup() {
            // The popup is static, so every tile shares it; it stays null until a pointer first
            // enters a tile whose Tag is an ActionBase with a non-null Table.
            return sharedPopup;
        }
        private static void SetSharedPopup(ActionPopup e) {
            sharedPopup = e;
        }
        #endregion
        #region イベント
        /// <summary>
        /// イベント
        /// </summary>
        protected override void OnPreviewMouseDown(global::System.Windows.Input.MouseButtonEventArgs e) {
            // createActionで作ったUserControlはTag にActionBaseが指定しているので、
            //　ActionBase関連の時は、ツールチップ非表示
            if (((this.Tag as global::Morph.CSContracts.Actions.ActionBase) != null)
                        && (GetSharedPopup() != null)) {
                // A press on an action tile closes the shared popup so it does not stay open over
                // the tile being clicked.
                GetSharedPopup().Hide();
            }
            base.OnPreviewMouseDown(e);
        }
        /// <summary>
        /// イベント
        /// </summary>
        protected override void OnMouseEnter(global::System.Windows.Input.MouseEventArgs e) {
            // createActionで作ったUserControlはTag にActionBaseが指定しているので、
            // ActionBase関連の時は、ツールチップを表示
            global::Morph.CSContracts.Actions.ActionBase eek = (this.Tag as global::Morph.CSContracts.Actions.ActionBase);
            // Both checks are needed: a Tag that is not an ActionBase, or an action whose Table is
            // null, shows no popup.
            if ((eek != null)
                        && (eek.Table != null)) {
                // Created once, on demand, and positioned at the mouse; later hovers reuse this
                // instance.
                if ((GetSharedPopup() == null)) {
                    ActionPopup eej = new ActionPopup();
                    eej.Placement = global::System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    SetSharedPopup(eej);
                }
                // ShowFor points the single shared popup at this tile's action, replacing whatever
                // tile it showed before.
                GetSharedPopup().ShowFor(eek);
            }
            base.OnMouseEnter(e);
        }
        /// <summary>
        /// イベント
        /// </summary>
        protected override void OnMouseLeave(global::System.Windows.Input.MouseEventArgs e) {
            // createActionで作ったUserControlはTag にActionBaseが指定しているので、
            //　ActionBase関連の時は、ツールチップ非表示
            if (((this.Tag as global::Morph.CSContracts.Actions.ActionBase) != null)
                        && (GetSharedPopup() != null)) {
                // Leaving an action tile hides the popup; tiles without an ActionBase tag leave it
                // as it is.
                GetSharedPopup().Hide();
            }
            base.OnMouseLeave(e);
        }
        #endregion
    }
}
