// 替身（stand-in）：SkyScraper 主程序，AppStart 升级后以 "SkyScraper.exe runok" 启动它。
// 它只把启动参数作为一行追加到自身所在目录的 SkyScraper.log，别的什么也不做。
namespace SkyScraper {
    using System;
    using System.IO;

    static class Program {
        static void Main(string[] args) {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SkyScraper.log"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
