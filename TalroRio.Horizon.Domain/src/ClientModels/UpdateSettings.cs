namespace TalroRio.Horizon.Domain.ClientModels
{
    /// <summary>
    /// Defaults are the Prompt strategy, checks every 4 hours, and both background and startup
    /// checks on.
    /// </summary>
    public class UpdateSettings
    {
        /// <summary>
        /// How to handle available updates: Auto (silent), Prompt (ask user), Disabled (no checks)
        /// </summary>
        public UpdateStrategy Strategy { get; set; } = UpdateStrategy.Prompt;

        /// <summary>
        /// Hours between background update checks
        /// </summary>
        public int CheckIntervalHours { get; set; } = 4;

        /// <summary>
        /// Enable/disable background polling
        /// </summary>
        public bool EnableBackgroundCheck { get; set; } = true;

        /// <summary>
        /// Check for updates when launcher starts
        /// </summary>
        public bool CheckOnStartup { get; set; } = true;

        /// <summary>
        /// Timestamp of last update check
        /// </summary>
        public DateTime? LastCheckTime { get; set; }

        /// <summary>
        /// Path to pending update (staged for restart)
        /// </summary>
        public string? PendingUpdatePath { get; set; }

        /// <summary>
        /// Version of pending update
        /// </summary>
        public string? PendingUpdateVersion { get; set; }
    }
}
