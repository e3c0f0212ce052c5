namespace Cloud.ShowModels
{
    // 公用委托的申明
    /// <summary>
    /// 弹出错误信息框
    /// </summary>
    public delegate void ShowTipDel(string Message, string Title, Foundations.CustomBoxButtons button, Foundations.CustomBoxIcon icon);

    /// <summary>
    /// A parameterless callback; any data must come from the target's own state.
    /// </summary>
    public delegate void LoadDel();
    /// <summary>
    /// 设置分页数
    /// </summary>
    public delegate void SetPageCountDelegate(int count, int size);

    /// <summary>
    /// 辅助委托 处理业务流程 UI回滚
    /// </summary>
    public delegate void HelperDelegate<T>(T t);

    /// <summary>
    /// 辅助委托2 处理业务流程 UI回滚
    /// </summary>
    public delegate void Helper2Delegate<T>(T t,int count);
}
