namespace DevTools
{
    /// <summary>
    /// GM 项的执行方式
    /// </summary>
    public enum GMItemType
    {
        ExecuteManually,
        ExecuteWhenChanged,
        ExecuteImmediately,
    }
}
