/*
 * Each test works in its own temp install folder. The constructor points both the client's AppPath
 * and the updater's MainAppPath there and writes an installed BrisaLin.cfg at version 1.0.0.0.
 * Dispose restores the path, clears the update flag and tip window, and deletes the folder. The
 * tests cover receiving a package over the socket, choosing and unzipping it, and running the
 * updater both silently and with its window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using ErpClient.Update;
using ErpCommon.Net;
using Ionic.Zip;
using Newtonsoft.Json;
using UpdateAuto;
using Xunit;

namespace ErpClient.Tests
{
    /// <summary>Self-update from the Erp server, and the updater, in an install folder of their own.</summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "erp-update-" + Guid.NewGuid().ToString("N"));
        readonly string appPath = ErpClient.AppUtil.AppPath;

        public UpdateTests()
        {
            Directory.CreateDirectory(Temp);
            // Both paths end in a backslash, the form that AppUtil.GetMainAppPath returns on
            // Windows.
            ErpClient.AppUtil.AppPath = dir + "\\";
            UpdateAuto.AppUtil.MainAppPath = dir + "\\";
            Cfg(Path.Combine(dir, "BrisaLin.cfg"), "1.0.0.0", 0);
        }

        public void Dispose()
        {
            ErpClient.AppUtil.AppPath = appPath;
            ErpClient.AppUtil.StratUpdateFlag = 0;
            UpdateAuto.AppUtil.CurFrmUpdateTip = null;
            Directory.Delete(dir, true);
        }

        string Temp { get { return Path.Combine(dir, "update", "temp"); } }

        static void Cfg(string path, string version, int autoUpdate)
        {
            File.WriteAllText(path, "[RsErpClient]\r\nExeVersion=" + version + "\r\nAutoUpdate=" + autoUpdate + "\r\nBrisaLinPackage=p.zip\r\n");
        }

        static byte[] Zip(params string[] namesAndTexts)
        {
            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                // Arguments come in name and content pairs: Zip("filelist.ini", "a.txt", "a.txt",
                // "new") gives a filelist.ini listing a.txt, and an a.txt holding "new".
                for (int i = 0; i < namesAndTexts.Length; i += 2) zip.AddEntry(namesAndTexts[i], namesAndTexts[i + 1]);
                zip.Save(stream);
                return stream.ToArray();
            }
        }

        [Fact]
        public void UpdatePackageIsReceivedFromTheErpServer()
        {
            using (FakeErpServer erp = new FakeErpServer())
            {
                byte[] zip = Zip("filelist.ini", "a.txt", "a.txt", "new");
                erp.Package["BrisaLin.cfg"] = Encoding.ASCII.GetBytes("[RsErpClient]\r\nExeVersion=1.0.0.1\r\n");
                erp.Package["p.zip"] = zip;
                // Connecting starts the client's update check; StratUpdateFlag turns 1 once the
                // package has been received.
                Assert.True(new ClientSocketOpt("127.0.0.1", erp.Port).ConnectServer());
                Ui.Until(() => ErpClient.AppUtil.StratUpdateFlag == 1);
                // The only request is 110 followed by the installed version; the zip lands in
                // update, and the received cfg reports 1.0.0.1.
                Assert.Equal(new[] { "1101.0.0.0" }, erp.Messages);
                Assert.Equal(zip, File.ReadAllBytes(Path.Combine(dir, "update", "p.zip")));
                Assert.Equal("1.0.0.1", UpdateOpt.GetUpdateVersion());
            }
        }

        [Fact]
        public void PackageFileNamesOutsideTheUpdateFolderAreRefused()
        {
            using (FakeErpServer erp = new FakeErpServer())
            {
                // This name would resolve outside update; the file must not be written and no
                // update may be flagged.
                erp.Package["../escaped.txt"] = new byte[] { 1 };
                Assert.True(new ClientSocketOpt("127.0.0.1", erp.Port).ConnectServer());
                Ui.Until(() => erp.Messages.Count == 1);
                System.Threading.Thread.Sleep(1000);
                Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
                Assert.Equal(0, ErpClient.AppUtil.StratUpdateFlag);
            }
        }

        [Fact]
        public void AFileCutShortEndsTheTransferSoTheNextCheckAsksAgain()
        {
            // A server driven by hand: it reads the request, waits until the client's Status is
            // true, announces p.zip as 100 bytes, sends only 10 and then closes.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                ClientSocketOpt client = new ClientSocketOpt("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
                Assert.True(client.ConnectServer());
                using (Socket socket = server.AcceptSocket())
                {
                    TransferFiles.ReceiveVarData(socket);
                    Ui.Until(() => client.Status);
                    TransferFiles.SendVarData(socket, Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(new TransferFileJson { FileName = "p.zip", FileLenth = 100 })));
                    TransferFiles.SendVarData(socket, new byte[10]);
                }
                // The short file must end the connection with Status false and leave the update
                // unflagged.
                Ui.Until(() => !client.Status);
                Assert.Equal(0, ErpClient.AppUtil.StratUpdateFlag);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void TheUpdaterIsStartedAgainOnceTheLastOneHasEnded()
        {
            string started = Path.Combine(dir, "started.log");
            // A shell script named as the updater appends its first argument to started.log, so
            // each launch leaves one line.
            File.WriteAllText(Path.Combine(dir, "AlraLiaUpdateAuto.exe"), "#!/bin/sh\necho \"$1\" >> " + started + "\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "AlraLiaUpdateAuto.exe")).WaitForExit();
            // Reads the private static p, the last updater process started, so the test can wait
            // for it.
            Func<Process> updater = () => (Process)typeof(UpdateOpt).GetField("p", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            UpdateOpt.ExeUpdateTipShow(false);
            updater().WaitForExit();
            UpdateOpt.ExeUpdateTipShow(false);
            updater().WaitForExit();
            Assert.Equal(2, File.ReadAllLines(started).Length);
        }

        [Fact]
        public void OnlyANewerAutomaticPackageIsUnzipped()
        {
            string update = Path.Combine(dir, "update", "BrisaLin.cfg");
            Cfg(update, "1.0.0.0", 0);
            Assert.False(UpdateOpt.IsUpdate());
            Cfg(update, "1.0.0.1", 1);
            Assert.False(UpdateOpt.IsUpdate());
            Cfg(update, "1.0.0.10", 0);
            Cfg(Path.Combine(dir, "BrisaLin.cfg"), "1.0.0.9", 0);
            Assert.True(UpdateOpt.IsUpdate());

            // The package unzips into update\temp; an entry leading out of it makes UnZipPackage
            // return false, and nothing is written outside.
            File.WriteAllBytes(Path.Combine(dir, "update", "p.zip"), Zip("filelist.ini", "a.txt", "a.txt", "new"));
            Assert.True(UpdateOpt.UnZipPackage());
            Assert.Equal("new", File.ReadAllText(Path.Combine(Temp, "a.txt")));
            File.WriteAllBytes(Path.Combine(dir, "update", "p.zip"), Zip("../escaped.txt", "x"));
            Assert.False(UpdateOpt.UnZipPackage());
            Assert.False(File.Exists(Path.Combine(dir, "update", "escaped.txt")));
        }

        /// <summary>The package as UnZipPackage leaves it in update\temp, and the installed updater ThreadUpate starts.</summary>
        void Package(string fileList)
        {
            // The updater, its config and the System.*.dll files are copied into the install
            // folder, since the resolve hook loads System.Resources.Extensions.dll from there.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "AlraLiaUpdateAuto.exe*").Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "System.*.dll")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Temp, "filelist.ini"), fileList);
            File.WriteAllText(Path.Combine(Temp, "a.txt"), "new a");
            Directory.CreateDirectory(Path.Combine(Temp, "sub"));
            File.WriteAllText(Path.Combine(Temp, "sub", "b.txt"), "new b");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "old a");
            Cfg(Path.Combine(dir, "update", "BrisaLin.cfg"), "1.0.0.1", 0);
        }

        void RunSilentUpdate()
        {
            // Three arguments select the silent path: Restarted is the program to restart, and the
            // third argument is the title.
            using (Process updater = Ui.Run(Ui.Launcher("AlraLiaUpdateAuto"), "AlraLiaUpdateAuto.exe \"Restarted\" \"AlraLia\" \"Erp网民端升级工具\"", dir))
            {
                Assert.True(updater.WaitForExit(30000));
                Assert.Equal(0, updater.ExitCode);
            }
        }

        [Fact]
        public void SilentUpdateReplacesTheListedFilesAndTheVersionThenRestartsTheClient()
        {
            Package("a.txt\r\nsub\\b.txt\r\n");
            RunSilentUpdate();
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.Equal("1.0.0.1", UpdateOpt.GetAppVersion());
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Log"), "Update_*.log").Single());
            // The restart is checked through the log: the logged path is the install folder plus
            // the first argument and ".exe".
            Assert.Contains("StartInfo.FileName =" + Path.Combine(dir, "Restarted.exe"), log);
        }

        [Fact]
        public void SilentUpdateWithAMissingOrEscapingFileKeepsTheOldVersion()
        {
            // With missing.txt listed but absent, a.txt before it is still replaced, but the
            // version stays 1.0.0.0.
            Package("a.txt\r\nmissing.txt\r\n");
            RunSilentUpdate();
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("1.0.0.0", UpdateOpt.GetAppVersion());

            // An entry leading out of update\temp is refused: update\a.txt keeps its text and the
            // version is unchanged.
            File.WriteAllText(Path.Combine(dir, "update", "a.txt"), "escaped");
            File.WriteAllText(Path.Combine(Temp, "filelist.ini"), "../a.txt\r\n");
            RunSilentUpdate();
            Assert.Equal("escaped", File.ReadAllText(Path.Combine(dir, "update", "a.txt")));
            Assert.Equal("1.0.0.0", UpdateOpt.GetAppVersion());

            File.WriteAllText(Path.Combine(Temp, "filelist.ini"), "a.txt\r\n");
            // Without the update cfg there is no new version, so the installed one stays.
            File.Delete(Path.Combine(dir, "update", "BrisaLin.cfg"));
            RunSilentUpdate();
            Assert.Equal("1.0.0.0", UpdateOpt.GetAppVersion());

            Cfg(Path.Combine(dir, "update", "BrisaLin.cfg"), "1.0.0.1", 0);
            File.Delete(Path.Combine(Temp, "filelist.ini"));
            // The tip window runs in this process so its message box can be read: without
            // filelist.ini it reports the error, disposes itself and keeps the old version.
            UpdateAuto.AppUtil.StartExeName = "Restarted";
            Assert.Equal(new[] { "读取filelist.ini发送错误！" }, Ui.Boxes(() =>
            {
                FrmUpdateTip tip = UpdateAuto.AppUtil.CurFrmUpdateTip = new FrmUpdateTip();
                tip.Show();
                Ui.Until(() => tip.IsDisposed);
            }));
            Assert.Equal("1.0.0.0", UpdateOpt.GetAppVersion());
        }

        [Fact]
        public void UpdateWindowShowsTheFailedFileInRedAndRetries()
        {
            Package("a.txt\r\nmissing.txt\r\n");
            FrmUpdate form = Ui.Open(new FrmUpdate());
            Button restart = Ui.Field<Button>(form, "btnRestart");
            MyListBox list = Ui.Field<MyListBox>(form, "listBoxUpdateFile");
            Ui.Until(() => restart.Enabled);
            Assert.Equal("重新升级", restart.Text);
            // The failed file shows as a red line starting with its name, and the button offers a
            // retry.
            Assert.Contains(list.Items.Cast<MyListBox.LogItem>(), item => item.Color == Color.Red && item.Text.StartsWith("missing.txt"));
            Assert.Equal("1.0.0.0", UpdateOpt.GetAppVersion());

            // The missing file is supplied but the update cfg is hidden, so the retry fails on the
            // cfg instead; the button is disabled while the retry runs.
            File.WriteAllText(Path.Combine(Temp, "missing.txt"), "found");
            string cfg = Path.Combine(dir, "update", "BrisaLin.cfg");
            File.Move(cfg, cfg + ".bak");
            restart.PerformClick();
            Assert.False(restart.Enabled);
            Ui.Until(() => restart.Enabled);
            Assert.Equal("重新升级", restart.Text);
            Assert.Contains(list.Items.Cast<MyListBox.LogItem>(), item => item.Color == Color.Red && item.Text.StartsWith("BrisaLin.cfg"));

            File.Move(cfg + ".bak", cfg);
            restart.PerformClick();
            Ui.Until(() => restart.Text == "立即重启");
            Assert.DoesNotContain(list.Items.Cast<MyListBox.LogItem>(), item => item.Color == Color.Red);
            Assert.Equal("found", File.ReadAllText(Path.Combine(dir, "missing.txt")));
            Assert.Equal("1.0.0.1", UpdateOpt.GetAppVersion());
            form.Hide();
        }
    }
}
