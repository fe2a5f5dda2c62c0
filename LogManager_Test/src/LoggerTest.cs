using Microsoft.VisualStudio.TestTools.UnitTesting;
using IXSALIA.Monitor.LogManager;
using System.IO;
namespace LogManager_Test
{
    /// <summary>
    ///This is a test class for LoggerTest and is intended
    ///to contain all LoggerTest Unit Tests
    ///</summary>
    [TestClass()]
    public class LoggerTest
    {


        private TestContext testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        public static string nspace = "IXSALIA.Monitor.LogManager";
        /// <summary>
        ///Get方法的测试
        ///</summary>
        [TestMethod()]
        public void GetTest()
        {
            string name = nspace;
            log4net.ILog actual;
            actual = Logger.Get(name);
            actual.Fatal("testMessage");
            // The assert only checks the level flag. The Fatal call above proves no exception
            // escapes.
            Assert.IsTrue(actual.IsFatalEnabled);
        }


        /// <summary>
        ///CreateDir的测试
        ///</summary>
        [TestMethod()]
        [DeploymentItem("IXSALIA.Monitor.LogManager.dll")]
        public void CreateDirTest()
        {
            string logdir = @"D:\Log\TestDir";
            // Logger_Accessor is the MSTest private accessor, so the non-public CreateDir is
            // called directly. The DeploymentItem copies the assembly it reflects over.
            Logger_Accessor.CreateDir(logdir);
            // The path is absolute on drive D, so this only passes where D exists and is writable.
            Assert.IsTrue(Directory.Exists(logdir));
        }

        /// <summary>
        ///ConvertToPath的测试
        ///</summary>
        [TestMethod()]
        [DeploymentItem("IXSALIA.Monitor.LogManager.dll")]
        public void ConvertToPathTest()
        {
            // The expected value shows the mapping: the first two segments of nspace become
            // folders under the drive root, and the last segment "LogManager" is dropped.
            string expected = @"D:\IXSALIA\Monitor";
            string actual;
            actual = Logger_Accessor.ConvertToPath(nspace);
            Assert.AreEqual(expected, actual);
        }

        /// <summary>
        ///ConvertToPath: a name without a dot goes to the dump folder, an empty name is refused
        ///</summary>
        [TestMethod()]
        public void ConvertToPathTest_NoNamespaceAndEmpty()
        {
            Assert.AreEqual(@"D:\InCorrectNamespaceDump", Logger_Accessor.ConvertToPath("HelloWorld_SampleApp"));
            Assert.ThrowsException<System.ArgumentException>(() => Logger_Accessor.ConvertToPath(" "));
        }
    }
}
