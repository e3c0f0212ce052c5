namespace Cloud.CustomerControl
{
    /// <summary>
    /// 输入类型。
    /// </summary>
    public enum InputType
    {
        /// <summary>
        /// Any characters are allowed.
        /// </summary>
        Text = 0,
        /// <summary>
        /// Only characters for which char.IsDigit is true are allowed. Switching to this type
        /// clears text that has other characters.
        /// </summary>
        Digit = 2,
    }
}
