[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CYVETIX.ChangeObjectValue.Tests
{
    using System;
    using System.IO;
    using update4u.SPS.DataLayer;

    /// <summary>
    /// Loads a temporary copy of the demo data, so each test starts from it.
    /// </summary>
    internal static class TestStore
    {
        internal static string Load()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var file = Path.GetTempFileName();
            File.Copy(Path.Combine(baseDir, "DemoData.xml"), file, true);
            DataStore.Load(file, Path.Combine(baseDir, "Data", "CYVETIXChangeObjectValue.xml"));
            return file;
        }
    }
}
