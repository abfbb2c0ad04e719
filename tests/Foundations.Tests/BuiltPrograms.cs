namespace Foundations.Tests
{
    /// <summary>
    /// Where the solution's other programs are built, in the configuration of this test run.
    /// </summary>
    public static class BuiltPrograms
    {
        public static string OutputFolder(string projectFolder, string targetFramework)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Foundations.sln")))
                root = Path.GetDirectoryName(root);
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            return Path.Combine(root, projectFolder, "bin", configuration, targetFramework);
        }
    }
}
