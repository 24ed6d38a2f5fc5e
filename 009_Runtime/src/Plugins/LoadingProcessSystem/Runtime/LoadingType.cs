namespace LoadingProcess
{
    /// <summary>
    /// Byte-backed. Each value indexes LoadingProcessSystem.list.
    /// </summary>
    public enum LoadingType : byte
    {
        /// <summary>
        /// 系统相关的加载
        /// </summary>
        System = 0,
        /// <summary>
        /// 网络相关的加载
        /// </summary>
        Network,
        /// <summary>
        /// 游戏内容的加载
        /// </summary>
        Stage,
        /// <summary>
        /// UI相关的加载
        /// </summary>
        UI,
        /// <summary>
        /// UI资源相关的加载
        /// </summary>
        UiResource,
        /// <summary>
        /// the kinds of loading the app takes
        /// </summary>
        Auto,
        Go,
        Open,
        Item,
        BlockLayer,
        Project,
        Room,
        ADDRESSABLE,
        Popup,
        ObjectProcess,
        ErrorDialog,
        GetEntry,
        Connecting,
        Loading,
        /// <summary>
        /// a page's own loading, which the page's OnReady waits for
        /// </summary>
        Html,
        /// <summary>
        /// An alias with Html's value, so it adds no slot and Max stays one past Html.
        /// </summary>
        HasSceneInstance = Html,
        /// <summary>
        /// 最大值
        /// </summary>
        Max,
    }
}
