using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Cef.MyRecorder.Tests
{
    public abstract class TempFolderTest : IDisposable
    {
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        protected readonly string Folder = Directory.CreateTempSubdirectory("cefrec").FullName;

        /// <summary>
        /// The pipe client reads the file "pipenames" in the temp folder, so each test run gets a
        /// temp folder of its own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnTempFolder()
        {
            string runFolder = Directory.CreateTempSubdirectory("cefrec-run").FullName;
            Environment.SetEnvironmentVariable("TMPDIR", runFolder);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(runFolder, true);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
