namespace VelneNo.Editor
{
    internal static class VersionAssemblyInfo
    {
        public const string InformationalVersion = "2.5 (Release build 2.5)";
    }
}
