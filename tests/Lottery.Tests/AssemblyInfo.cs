// Every test works on the one database file that SettingsDatabase.Instance opens, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
