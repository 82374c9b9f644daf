namespace AppStart.Tests {
    using System;
    using System.IO;
    using Xunit;

    public class UpdateTests : IDisposable {
        private readonly Run run = new Run();

        public void Dispose() => run.Dispose();

        [Fact]
        public void UpToDateStartsSkyScraperAndDownloadsNothing() {
            File.Copy(Path.Combine(run.Sky, "update.xml"), Path.Combine(run.Prog, "update.xml"));
            run.Start();
            run.Exited();
            Assert.Equal("runok", run.Log());
            Assert.False(File.Exists(Path.Combine(run.Prog, "jordan.dll")));
        }
    }
}
