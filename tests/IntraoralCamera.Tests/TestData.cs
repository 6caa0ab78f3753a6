using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IntraoralCamera.Tests
{
    /// <summary>
    /// Points CommonFun at a fresh data folder for each test, as App does at start.
    /// </summary>
    public abstract class TestData : IDisposable
    {
        protected readonly string root;

        protected TestData()
        {
            root = Path.Combine(Path.GetTempPath(), "ioc-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            CommonFun.DataRootPath = root;
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }
    }
}
