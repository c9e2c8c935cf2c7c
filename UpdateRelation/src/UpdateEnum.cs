namespace Update.Relation
{
    /// <summary>
    /// The member name, not the number, is passed to the updater as an argument, so renaming
    /// members changes its command line.
    /// </summary>
    public enum UpdatePattern
    {
        /// <summary>
        /// 自动升级，准备好之后自动发出提醒
        /// </summary>
        Automatic = 0,
        /// <summary>
        /// 从主程序中调用时的工作模式：后台更新
        /// </summary>
        Background = 1,
        /// <summary>
        /// 从主程序中调用时的工作模式：强制升级
        /// </summary>
        Forced = 2,
        /// <summary>
        /// 从主程序中调用时的工作模式：静默升级
        /// </summary>
        Silence = 3,
        AlwaysRemaind = 4,
        /// <summary>
        /// 可选：自动升级或者强制升级由客户决定升级
        /// </summary>
        UserChoice = 5,
        // The updater's names for the same six modes.
        AllAuto = Automatic,
        ShowInformation = Background,
        DownloadBackgroup = Forced,
        AutoCheckAndManualInstall = Silence,
        AutoCheckAndInstall = AlwaysRemaind,
        ManualDownload = UserChoice
    }

    public enum FileType
    {
        /// <summary>
        /// Chosen by extension when reading, not by file content.
        /// </summary>
        Document = 0,
        Binary = 1,
    }
}
