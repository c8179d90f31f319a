using System.Configuration;

namespace ZenroRio.Properties
{
    /// <summary>The helper's settings (applicationSettings in ZenroRio.exe.config).</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings) Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("262144")]
        public int DiskShadowBlockSizeBytes => (int) this[nameof(DiskShadowBlockSizeBytes)];

        [ApplicationScopedSetting]
        [DefaultSettingValue(@"ZenroRioCache")]
        public string DiskShadowCachePath => (string) this[nameof(DiskShadowCachePath)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int DiskShadowCacheExpirationDays => (int) this[nameof(DiskShadowCacheExpirationDays)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("60")]
        public int DiskShadowCacheCleanIntervalMinutes => (int) this[nameof(DiskShadowCacheCleanIntervalMinutes)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("10240")]
        public long DiskShadowBlockCacheSizeMib => (long) this[nameof(DiskShadowBlockCacheSizeMib)];

        [ApplicationScopedSetting]
        [DefaultSettingValue("30000")]
        public uint IoOperationTimeoutMs => (uint) this[nameof(IoOperationTimeoutMs)];
    }
}
