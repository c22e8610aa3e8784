/*
 * Tests for MainForm's launching of configured programs, its log file and the MD5Crypt round trip.
 * Each test writes Config.xml through Start and then polls the files that appear in its temp
 * folder. pbapp.log is the file the tests expect the stub program to fill with its arguments, and
 * PBCall_log.txt is MainForm's own log. Dispose clicks Sair before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PBCall.Tests
{
    // Each test runs MainForm as Program creates it, in a temp working folder of its own.
    // All tests stay in this class, so xunit runs them one after the other.
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// These are the expected stub arguments for Config("f_principal", …). FUNC comes from
        /// Func, then CustomArgs EMPRESA=1, then UID and PWD from User and Pass.
        /// </summary>
        private const string Args = "FUNC=f_principal EMPRESA=1 UID=usuario,PWD=senha";
        /// <summary>
        /// The stub path is resolved four folder levels above the test output folder.
        /// </summary>
        private static readonly string Stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/pbapp.sh"));

        /// <summary>
        /// The Guid in "N" format gives each test instance its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PBCall.Tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is captured before the constructor changes the current directory, so Dispose can
        /// restore it.
        /// </summary>
        private readonly string originalFolder = Environment.CurrentDirectory;
        private MainForm form;

        public MainFormTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "alnora.ico"), Path.Combine(folder, "alnora.ico"));
            // Config.xml and the log paths are relative, so they resolve inside this folder.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // form stays null in tests that never call Start, such as the MD5 test. Clicking Sair
            // first stops the launched programs, before the folder is removed.
            if (form != null)
                ClickSair();
            Environment.CurrentDirectory = originalFolder;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A null startTime omits Schedules, which makes the program unscheduled.
        /// </summary>
        private static string Config(string func, string processPath, string startTime)
        {
            return "<Config><User>usuario</User><Pass>senha</Pass><Func>" + func + "</Func><CustomArgs>EMPRESA=1</CustomArgs>"
                + "<ProcessPath>" + processPath + "</ProcessPath><ProcessUser></ProcessUser><ProcessPass></ProcessPass><ProcessDomain></ProcessDomain>"
                + (startTime == null ? "" : "<Schedules><Schedule><StartTime>" + startTime + "</StartTime></Schedule></Schedules>")
                + "</Config>";
        }

        private void Start(params string[] configs)
        {
            // A TimerInterval of 1 keeps the form's checks frequent enough for the short waits
            // used below.
            File.WriteAllText("Config.xml", "<PBCall><Configuracoes><TimerInterval>1</TimerInterval><LogPath>PBCall_log.txt</LogPath></Configuracoes>"
                + string.Concat(configs) + "</PBCall>");
            form = new MainForm();
        }

        private void ClickSair()
        {
            // GetField returns null if the private field is renamed, and the cast then throws.
            var item = (ToolStripMenuItem)typeof(MainForm).GetField("sairToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            item.PerformClick();
        }

        private static string[] Lines(string file)
        {
            // A missing file reads as no lines, so polling before the first write is harmless.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        private static string[] WaitLines(string file, Func<string[], bool> done, int seconds)
        {
            // This polls every 200 ms until done holds or the deadline passes, then returns the
            // last read either way.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end && !done(Lines(file)); )
                Thread.Sleep(200);
            return Lines(file);
        }

        [Fact]
        public void ProgramWithoutSchedulesIsStartedWithItsArgumentsAndAgainAfterItExits()
        {
            Start(Config("f_principal", Stub, null));

            var lines = WaitLines("pbapp.log", l => l.Length >= 2, 20);

            Assert.Equal(new[] { Args, Args }, lines.Take(2));
        }

        [Fact]
        public void ScheduledProgramIsStartedOnceAtItsStartTimeAndNotBefore()
        {
            // This keeps the next whole minute at least nine seconds away and on the same day. For
            // example, 10:15:20 gives a startTime of 10:16:00, an empty check at 10:15:59 and one
            // line at 10:16:08.
            while (DateTime.Now.Second > 50 || DateTime.Now.ToString("HH:mm") == "23:59")
                Thread.Sleep(1000);
            var now = DateTime.Now;
            var startTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1);
            Start(Config("f_principal", Stub, startTime.ToString("HH:mm")));

            Thread.Sleep(startTime.AddSeconds(-1) - DateTime.Now);
            Assert.Empty(Lines("pbapp.log"));

            Thread.Sleep(startTime.AddSeconds(8) - DateTime.Now);
            Assert.Equal(new[] { Args }, Lines("pbapp.log"));
        }

        [Fact]
        public void InvalidProcessPathsAreWrittenToTheLog()
        {
            // One config has a blank path and the other names a file that does not exist.
            Start(Config("f_vazio", " ", null), Config("f_inexistente", Path.Combine(folder, "inexistente.sh"), null));

            var lines = WaitLines("PBCall_log.txt", l => l.Length >= 2, 10);

            Assert.Contains("Configuração inválida. Caminho (ProcessPath) não definido.", lines);
            Assert.Contains(lines, l => l.Contains(" - Falha ao iniciar processo: "));
            Assert.False(File.Exists("pbapp.log"));
        }

        [Fact]
        public void SairKillsTheProgramsAndStartsNoMore()
        {
            Start(Config("f_principal", Stub, null));
            WaitLines("pbapp.log", l => l.Length >= 1, 20);
            // This reads the process that was started for the first config from the form's private
            // list.
            var proc = ((List<ProcessConfig>)typeof(MainForm).GetField("_lstProc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form))[0].proc;

            ClickSair();

            // After Sair, the stub must exit within a second, and three seconds later no restart
            // may have added a line.
            Assert.True(proc.WaitForExit(1000));
            Thread.Sleep(3000);
            Assert.Single(Lines("pbapp.log"));
        }

        [Fact]
        public void MD5CryptDecryptsWhatItEncrypts()
        {
            const string text = "Senha de acesso à base";

            var cipher = MD5Crypt.Criptografar(text);

            Assert.NotEqual(text, cipher);
            // Decrypting the cipher must return the original text.
            Assert.Equal(text, MD5Crypt.Descriptografar(cipher));
        }
    }
}
