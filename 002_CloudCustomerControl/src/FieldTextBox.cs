/*
 * A WPF TextBox subclass that checks every text change and reverts or trims edits that break its
 * rules. OnTextChanged first runs CheckInputType, which rejects non-digits in Digit mode, and then
 * CheckMaxByteLength, which caps the encoded byte length. Both restore state from _lastValidText
 * and _lastCaretIndex, which selection changes, arrow keys and CheckMaxByteLength keep up to date.
 * It then applies a numeric rule whatever InputType is: the text 0 becomes "1", and an insertion
 * is removed if the result is not an integer in [Minimum, Maximum] or starts with "0".
 * _isInputWithKeyboard, set by key down and cleared by key up, decides whether an oversized edit
 * is reverted whole or cut down to fit.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Globalization;

namespace Cloud.CustomerControl
{
    /// <summary>
    /// C/S框架中使用的TextBox。
    /// 扩展标准的TextBox类。
    /// </summary>
    public class FieldTextBox : TextBox
    {
        /// <summary>
        /// Inclusive bounds for the numeric rule in OnTextChanged, 1 to 100 by default.
        /// </summary>
        private int minnum = 1;
        private int maxnum = 100;

        /// <summary>
        /// Caret position that a revert restores, kept alongside _lastValidText.
        /// </summary>
        private int _lastCaretIndex;
        /// <summary>
        /// Last text accepted by CheckMaxByteLength; it starts null, and CheckInputType reverts to
        /// it.
        /// </summary>
        private string _lastValidText;
        /// <summary>
        /// True only between a key down with no modifiers and the next key up, so Ctrl+V leaves it
        /// false and a paste that is too long gets truncated rather than reverted.
        /// </summary>
        private bool _isInputWithKeyboard;

        /// <summary>
        /// 区域属性。
        /// </summary>
        public static readonly DependencyProperty CultureProperty =
            DependencyProperty.Register(
            "Culture",
            typeof(CultureInfo),
            typeof(FieldTextBox),
            new FrameworkPropertyMetadata(CultureInfo.CurrentUICulture, OnCultureChanged));

        /// <summary>
        /// 编码方式。
        /// </summary>
        public static readonly DependencyProperty EncodingNameProperty =
            DependencyProperty.Register(
            "EncodingName",
            typeof(string),
            typeof(FieldTextBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// 输入类型属性。
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.Register(
            "InputType",
            typeof(InputType),
            typeof(FieldTextBox),
            new FrameworkPropertyMetadata(InputType.Text, OnInputTypeChanged));


        /// <summary>
        /// 最大字节长度属性。
        /// 考虑了编码方式,以免“MaxLength”属性只取决于字符数目。
        /// </summary>
        public static readonly DependencyProperty MaxByteLengthProperty =
            DependencyProperty.Register(
                    "MaxByteLength",
                    typeof(int),
                    typeof(FieldTextBox),
                    new FrameworkPropertyMetadata(
                            0,
                            OnMaxByteLengthChanged,
                            CoerceMaxByteLengthValue));


        /// <summary>
        ///  静态构造函数。
        /// </summary>
        static FieldTextBox()
        {
            // Makes the control look up a default style keyed by FieldTextBox instead of reusing
            // TextBox's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(FieldTextBox),
                    new FrameworkPropertyMetadata(typeof(FieldTextBox)));
        }


        /// <summary>
        /// 区域属性。
        /// </summary>
        public CultureInfo Culture
        {
            set { SetValue(CultureProperty, value); }
            get { return (CultureInfo)GetValue(CultureProperty); }
        }

        /// <summary>
        /// Minimum and Maximum are plain CLR properties, so they cannot be bound or styled; only
        /// the range check in OnTextChanged reads them.
        /// </summary>
        public int Minimum
        {
            get { return minnum; }
            set { minnum = value; }
        }
        public int Maximum
        {
            get { return maxnum; }
            set { maxnum = value; }

        }


        private static void OnCultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FieldTextBox)d).OnCultureChanged(e);
        }

        /// <summary>
        /// Empty hook for subclasses; this class does not otherwise read Culture.
        /// </summary>
        protected virtual void OnCultureChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// 编码方式。
        /// </summary>
        [Category("Common")]
        public string EncodingName
        {
            set { SetValue(EncodingNameProperty, value); }
            get { return (string)GetValue(EncodingNameProperty); }
        }

        /// <summary>
        /// 输入类型属性。
        /// </summary>
        [Category("Common")]
        public InputType InputType
        {
            set { SetValue(InputTypeProperty, value); }
            get { return (InputType)GetValue(InputTypeProperty); }
        }

        private static void OnInputTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FieldTextBox)d).OnInputTypeChanged(e);
        }

        /// <summary>
        /// Switching to Digit clears the whole text if any character is not a digit, and switching
        /// back to Text changes nothing; char.IsDigit accepts any Unicode decimal digit, not only
        /// ASCII.
        /// </summary>
        protected virtual void OnInputTypeChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((InputType)e.NewValue == InputType.Digit)
            {
                if (!string.IsNullOrEmpty(Text) && Text.Any(c => !char.IsDigit(c)))
                {
                    Text = null;
                }
            }
        }


        /// <summary>
        /// 最大字节长度属性。
        /// 考虑了编码方式,以免“MaxLength”属性只取决于字符数目。
        /// </summary>
        [Category("Common")]
        public int MaxByteLength
        {
            set { SetValue(MaxByteLengthProperty, value); }
            get { return (int)GetValue(MaxByteLengthProperty); }
        }

        private static void OnMaxByteLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FieldTextBox)d).OnMaxByteLengthChanged(e);
        }

        protected virtual void OnMaxByteLengthChanged(DependencyPropertyChangedEventArgs e)
        {
            // The character limit is set to four times the byte limit, so the real limit comes
            // from CheckMaxByteLength; for example 10 bytes gives MaxLength 40, and 0 gives
            // MaxLength 0, which TextBox treats as unlimited.
            MaxLength = 4 * (int)e.NewValue;
        }

        private static object CoerceMaxByteLengthValue(DependencyObject d, object value)
        {
            int maxByteLength = (int)value;
            // A negative value is coerced to 0, which turns the byte check off.
            return maxByteLength < 0 ? 0 : maxByteLength;
        }


        /// <summary>
        /// 响应光标位置已改变事件。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            // Remembers the caret after each selection change so a later revert can put it back.
            _lastCaretIndex = CaretIndex;

            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// 响应键盘按键后
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Keys that arrive while focus is elsewhere are ignored and not passed to the base
            // handler.
            if (!IsKeyboardFocusWithin)
            {
                return;
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                _isInputWithKeyboard = true;
            }

            if (e.Key == Key.Left)
            {
                // Arrow keys reach this handler before the base moves the caret, so the new
                // position is predicted here, clamped to 0 on the left and Text.Length on the
                // right.
                _lastCaretIndex = CaretIndex - 1 < 0 ? 0 : CaretIndex - 1;
            }
            if (e.Key == Key.Right)
            {
                _lastCaretIndex = CaretIndex + 1 > Text.Length ? Text.Length : CaretIndex + 1;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 响应键盘输入后
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (IsKeyboardFocusWithin)
            {
                _isInputWithKeyboard = false;
            }
            base.OnPreviewKeyUp(e);
        }

        #region 输入文本合法性检验
        /// <summary>
        /// 响应文本被改变事件。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The base runs first, so TextChanged subscribers see the raw edit before any revert
            // is queued.
            base.OnTextChanged(e);

            // The order matters: CheckInputType must compare against the previous _lastValidText
            // before CheckMaxByteLength replaces it with the current text.
            CheckInputType();
            CheckMaxByteLength();

            // Only the first change is used below; it gives the offset and length of the inserted
            // text.
            TextChange[] change_arr = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change_arr, 0);

            /******增加纯数字限制*****
             * 增加特殊处理：
             * 首字符禁止输入0
             * ***************************/

            int nn = 1;
            // Any text that parses to zero, such as "0", "00" or "-0", is replaced with "1", and
            // the range check is skipped.
            if (int.TryParse(this.Text, out nn))
            {
                if (nn == 0)
                {
                    this.Text = "1";
                    return;
                }
            }

            int offset = change_arr[0].Offset;
            // Only insertions are checked, so deletions pass unchecked; with Minimum 10, deleting
            // the 1 of "15" leaves "5".
            if (change_arr[0].AddedLength > 0)
            {
                if (int.TryParse(this.Text, out nn))
                {
                    if (nn >= minnum && nn <= maxnum)
                    {
                        // A value in range with a leading zero still loses the insertion: typing 0
                        // before "7" gives "07", which parses as 7, and the 0 is removed again.
                        if (this.Text.StartsWith("0"))
                        {
                            this.Text = this.Text.Remove(offset, change_arr[0].AddedLength);
                            this.Select(offset, 0);
                        }
                        else
                        {
                            // Accepted: the text stays as typed.
                            e.Handled = false;
                        }

                    }
                    else
                    {
                        // Out of range: with Maximum 100, typing 1 after "10" gives "101", and the
                        // 1 at offset 2 is removed, leaving "10" with the caret at 2. Setting Text
                        // raises TextChanged again, so the result passes through these checks once
                        // more.
                        this.Text = this.Text.Remove(offset, change_arr[0].AddedLength);
                        this.Select(offset, 0);
                    }
                }
                else
                {
                    // Text that int.TryParse rejects, such as "12a" or a number too large for int,
                    // loses the inserted characters.
                    this.Text = this.Text.Remove(offset, change_arr[0].AddedLength);
                    this.Select(offset, 0);
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }
        #endregion
        /// <summary>
        /// 检验输入是否为纯数字类型。
        /// </summary>
        public void CheckInputType()
        {
            // Runs only when the text differs from the last accepted text, so the revert it queues
            // does not trigger a second revert; for example, typing a after "12" queues a restore
            // to "12".
            if (InputType == InputType.Digit && _lastValidText != Text)
            {
                if (Text.Any(c => !char.IsDigit(c)))
                {
                    AsyncSetText(_lastValidText, _lastCaretIndex, null);
                }
            }
        }

        /// <summary>
        /// 检验字节数是否溢出最大值限制。
        /// </summary>
        private void CheckMaxByteLength()
        {
            string currentText = Text;
            // Unchanged text needs no check; this is the case when a queued revert sets Text back
            // to _lastValidText.
            if (currentText == _lastValidText)
            {
                return;
            }

            int maxByteLength = MaxByteLength;
            // A byte limit of 0 means no limit, so any text is accepted and recorded.
            if (maxByteLength == 0)
            {
                _lastValidText = currentText;
                _lastCaretIndex = CaretIndex;
                return;
            }

            // With an empty EncodingName, Encoding.Default is used; otherwise the name is resolved
            // by Encoding.GetEncoding, which throws on a name it does not know.
            Encoding encoding = string.IsNullOrEmpty(EncodingName) ? Encoding.Default : Encoding.GetEncoding(EncodingName);
            if (encoding.GetBytes(currentText).Length > maxByteLength)
            {
                // Typed input is reverted to the last accepted text and caret.
                if (_isInputWithKeyboard)
                {
                    AsyncSetText(_lastValidText, _lastCaretIndex, null);
                }
                else
                {
                    // Pasted or programmatic text is trimmed to the longest prefix that fits,
                    // found by binary search. With utf-8 and a limit of 4, "中文" (6 bytes) tries
                    // mid 1 (3 bytes, fits, keep 1) and then mid 2 (6 bytes, too long), so "中" is
                    // kept.
                    int max = currentText.Length;
                    int min = 0;
                    int actualLength = 0;

                    while (min <= max)
                    {
                        // Mid rounds up, so each step tries the longer half first.
                        int mid = (min + max) / 2 + (min + max) % 2;
                        var tmptxt = currentText.Substring(0, mid);
                        int tmpbyte = encoding.GetBytes(tmptxt).Length;
                        if (tmpbyte > maxByteLength)
                        {
                            max = mid - 1;
                        }
                        else if (tmpbyte < maxByteLength)
                        {
                            // The prefix fits with room to spare, so it is kept as the best so far
                            // and longer prefixes are tried.
                            min = mid + 1;
                            actualLength = mid;
                        }
                        else
                        {
                            // An exact fit cannot be improved, so the search stops.
                            actualLength = mid;
                            break;
                        }
                    }

                    string text = currentText.Substring(0, actualLength);
                    // The trimmed text is recorded as valid before the revert is queued, so the
                    // TextChanged that the revert raises returns early.
                    _lastValidText = text;
                    _lastCaretIndex = currentText.Length;
                    AsyncSetText(_lastValidText, _lastCaretIndex, null);
                }
            }
            else
            {
                // The text fits, so it becomes the new baseline for later reverts.
                _lastValidText = currentText;
                _lastCaretIndex = CaretIndex;
            }
        }

        /// <summary>
        /// 异步更新文本框。可为文本框属性提供额外的自定义操作。
        /// </summary>
        /// <param name="text">文本框的文本属性。</param>
        /// <param name="caretIndex">文本框光标的位置。</param>
        /// <param name="finishAction">额外的异步操作。</param>
        private void AsyncSetText(string text, int caretIndex, Action finishAction)
        {
            // Dispatcher.BeginInvoke queues the update to run after the current TextChanged
            // handling ends, instead of setting Text inside it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Text = text;
                CaretIndex = caretIndex;
                // The callback is optional; every call in this class passes null.
                if (finishAction != null)
                {
                    finishAction();
                }
            }));
        }
    }
}
