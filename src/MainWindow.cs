/*
 * Keeps a local game install in step with a server copy and launches the game after a web login.
 * At construction the window fetches the server's version file, compares its MD5 with the local
 * ver.ini, and on a mismatch or a missing local file saves it as ver.ini.new and downloads the 7z
 * archive on a pool thread, extracting it with an external 7z32.exe. Meanwhile an embedded browser
 * shows the login page, and each completed navigation is scanned for query parameters that become
 * the game's command line. The downloading and pendingArg fields pass a login that finishes early
 * over to the download's completion callback, which starts the game once extraction succeeds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using xj_launcher.Properties;

namespace xj_launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Browser created by WebBrowserWindow inside BdBrowser; its LoadCompleted event drives
        /// GetLauncherArg_8090.
        /// </summary>
        private WebBrowser web;
        //资源下载地址
        private string downVerUrl = Settings.Default.DownVerUrl;
        private string downZipUrl = Settings.Default.DownZipUrl;
        //资源下载到本地路径
        private string saveVerPath = Directory.GetCurrentDirectory() + "/ver.ini";
        //新版本文件, 解压成功后才替换ver.ini
        private string saveNewVerPath = Directory.GetCurrentDirectory() + "/ver.ini.new";
        /// <summary>
        /// The archive is deleted only after a successful extraction, so after a failed one it
        /// stays here.
        /// </summary>
        private string saveZipPath = Directory.GetCurrentDirectory() + "/XuanJi.7z";
        //GAME_DIR游戏文件夹路径
        private string saveGamePath = Directory.GetCurrentDirectory();
        //开始游戏启动路径
        private string startGamePath = Directory.GetCurrentDirectory() + "/XuanJi/玄机.exe";
        //解压工具路径
        private static string _7z32InstallPath = Directory.GetCurrentDirectory() + "/7z32.exe";
        //下载解压未完成时, 登录后的启动参数留到完成后再启动游戏
        private bool downloading = false;
        /// <summary>
        /// Last argument string passed to StartGame while downloading is true; a later login
        /// overwrites an earlier one.
        /// </summary>
        private string pendingArg = null;
        public MainWindow()
        {
            this.InitializeComponent();
            this.bgImg.MouseDown += new MouseButtonEventHandler(this.OnMouseDown);
            this.role.MouseDown += new MouseButtonEventHandler(this.OnMouseDown);
            this.title.MouseDown += new MouseButtonEventHandler(this.OnMouseDown);
            this.title_name.MouseDown += new MouseButtonEventHandler(this.OnMouseDown);
            pbLbl.Content = "";

            // Must be assigned before WebBrowserNavigate, which uses web.
            web = new WebBrowserWindow(this.BdBrowser).WebBrowser;//初始化web控件

            // Runs on the UI thread, so the constructor waits for the version request and the
            // archive's response before the login page is requested.
            DownloadVersion(File.Exists(saveVerPath));
            WebBrowserNavigate();
        }

        private void WebBrowserNavigate()
        {
            web.Navigate(new Uri(Settings.Default.LoginUrl));
            web.LoadCompleted += LoadCompletedEvent;
        }
        //鼠标按下事件
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //判断左键是否按下
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //拖动
                DragMove();
            }
        }
        //最小化按扭单击事件
        private void minBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        //关闭按扭单击事件
        private void closeBrn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Decides whether the archive is needed. With a local ver.ini it reads the whole server
        /// file into memory and compares lowercase hex MD5 strings; equal hashes fill the progress
        /// bar and stop. Otherwise, or with no local file, the server bytes are written to
        /// ver.ini.new and DownloadHttpFile is called. A WebException leaves response null and the
        /// method returns silently, leaving the game as it is.
        /// </summary>
        private void DownloadVersion(bool haveVer)
        {
            WebRequest request = WebRequest.Create(downVerUrl);
            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException)
            {
            }
            if (response == null)
            {
                return;
            }
            Stream sm = response.GetResponseStream();
            if(haveVer)
            {
                byte[] localVer = File.ReadAllBytes(saveVerPath);
                string localVerMd5 = BitConverter.ToString(MD5.Create().ComputeHash(localVer)).Replace("-", "").ToLower();
                MemoryStream ms = new MemoryStream();
                byte[] buffer = new byte[1024];
                int read = sm.Read(buffer, 0, buffer.Length);
                while(read > 0)
                {
                    ms.Write(buffer, 0, read);
                    read = sm.Read(buffer, 0, buffer.Length);
                }
                buffer = ms.ToArray();
                string serverVerMd5 = BitConverter.ToString(MD5.Create().ComputeHash(buffer)).Replace("-", "").ToLower();

                sm.Close();

                if(serverVerMd5.Equals(localVerMd5))
                {
                    // Maximum is set to 100 so SetProgressBar(100) shows "100.00%".
                    pbDown.Maximum = 100;
                    SetProgressBar(100);
                    return;
                }
                else
                {
                    Stream fileWriter = new FileStream(saveNewVerPath, FileMode.Create);
                    fileWriter.Write(buffer, 0, buffer.Length);
                    fileWriter.Flush();
                    fileWriter.Close();
                }
            }
            else
            {
                // Without a local version there is nothing to compare, so the file is streamed
                // straight to disk.
                byte[] buffer = new byte[1024];

                Stream downFile = new FileStream(saveNewVerPath, FileMode.Create);
                int read = sm.Read(buffer, 0, buffer.Length);

                while(read > 0)
                {
                    downFile.Write(buffer, 0, read);
                    read = sm.Read(buffer, 0, buffer.Length);
                }
                sm.Close();
                downFile.Close();
            }

            DownloadHttpFile();
        }

        /// <summary>
        /// Gets the response on the calling thread, then copies the body to XuanJi.7z on a
        /// thread-pool thread. Progress updates and the final state change go back through the
        /// dispatcher, because WPF controls can only be touched on their own thread.
        /// </summary>
        private void DownloadHttpFile()
        {
            WebResponse response = null;
            WebRequest request = WebRequest.Create(downZipUrl);
            try
            {
                response = request.GetResponse();
            }
            catch (WebException)
            {
            }
            if (response == null)
            {
                return;
            }

            // The byte count from the response becomes the bar's scale, so SetProgressBar reports
            // the running total as a percentage of it.
            pbDown.Maximum = response.ContentLength;
            // Set before the work item is queued, so any login completing during the download is
            // parked in pendingArg.
            downloading = true;

            ThreadPool.QueueUserWorkItem(new WaitCallback((object obj) =>
            {
                Stream sm = response.GetResponseStream();
                Stream zipFile = new FileStream(saveZipPath, FileMode.Create);
                byte[] buffer = new byte[1024];

                long total = 0;
                int read = sm.Read(buffer, 0, buffer.Length);
                while (read > 0)
                {
                    //进度条-当前下载大小
                    zipFile.Write(buffer, 0, read);
                    total += read;
                    pbDown.Dispatcher.BeginInvoke(new ProgressBarSetter(SetProgressBar), total);//进度条
                    read = sm.Read(buffer, 0, buffer.Length);
                }
                sm.Close();
                zipFile.Close();
                // Extraction runs on the pool thread and blocks it until 7z32.exe exits.
                bool done = DecompressFileToDestDirectory(saveZipPath, saveGamePath);
                if (done)
                {
                    // ver.ini is replaced only after extraction succeeds; if it fails, the old
                    // ver.ini (or none) remains, so the next start sees a mismatch and downloads
                    // again.
                    File.Delete(saveVerPath);
                    File.Move(saveNewVerPath, saveVerPath);
                }
                pbDown.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // On failure downloading stays true, so a pending or later login is held and
                    // the game is not started in this session.
                    if (!done)
                    {
                        pbLbl.Content = "解压失败";
                        return;
                    }
                    downloading = false;
                    // Replays a login that arrived during the download.
                    if (pendingArg != null)
                    {
                        StartGame(pendingArg);
                    }
                }));
            }), null);
        }

        private delegate void ProgressBarSetter(double value);
        private void SetProgressBar(double value)
        {
            pbDown.Value = value;
            // Example: Maximum 2048 and value 512 give 512 / 2048 * 100 = 25, shown as "25.00%".
            pbLbl.Content = (value / pbDown.Maximum * 100).ToString("f2") + "%";
        }

        /// <summary>
        /// Runs the 7z tool hidden and blocks until it exits. "x" extracts with full paths, "-y"
        /// answers yes to prompts such as overwrites, "-o" sets the output directory and "-r"
        /// recurses. A zero exit code counts as success and deletes the archive; any other code
        /// returns false and keeps it.
        /// </summary>
        public static bool DecompressFileToDestDirectory(string strInFilePath, string strOutDirectoryPath)
        {
            Process process = new Process();
            process.StartInfo.FileName = _7z32InstallPath;
            process.StartInfo.Arguments = " x -y \"" + strInFilePath + "\" -o\"" + strOutDirectoryPath + "\" -r ";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Close();
            if (exitCode != 0)
            {
                return false;//解压失败, 保留压缩包
            }
            File.Delete(strInFilePath);//删除压缩包
            return true;
        }

        private void LoadCompletedEvent(object sender, NavigationEventArgs e)
        {
            // Each completed navigation is checked, including later pages reached within the login
            // flow.
            string _url = ((WebBrowser)sender).Source.ToString();
            if (string.IsNullOrEmpty(_url))
            {
                return;
            }
            GetLauncherArg_8090(_url);
        }

        private void GetLauncherArg_8090(string _url)
        {
            // Only URLs containing "platform=31" carry launch parameters; all others are ignored.
            if (!_url.Contains("platform=31"))
            {
                return;
            }
            //
            string token = "";
            string openId = "";
            string platform = "";
            string skey = "";
            // Parses only the text between the first and second '?'. Keys are matched by
            // substring, not equality, so any pair merely containing "uid" also sets openId, and a
            // later matching pair overwrites an earlier one. The value is the part after the first
            // '='. Keys that are absent leave their value empty.
            foreach (string str in _url.Split('?')[1].Split('&'))
            {
                if (str.Contains("token_8090"))
                {
                    token = str.Split('=')[1];
                }
                if (str.Contains("uid"))
                {
                    openId = str.Split('=')[1];
                }
                if (str.Contains("platform"))
                {
                    platform = str.Split('=')[1];
                }
                if (str.Contains("skey"))
                {
                    skey = str.Split('=')[1];
                }
            }

            //
            StringBuilder sb = new StringBuilder();
            // The order token, uid, platform, skey is the positional command line the game
            // receives; each value is followed by a space, which leaves a trailing space.
            sb.Append(SafeArg(token)).Append(" ");
            sb.Append(SafeArg(openId)).Append(" ");
            sb.Append(SafeArg(platform)).Append(" ");
            sb.Append(SafeArg(skey)).Append(" ");
            this.StartGame(sb.ToString());
        }

        /// <summary>
        /// Removes quotes, spaces and tabs so each value stays a single argument once joined with
        /// spaces; for example a"b c becomes abc.
        /// </summary>
        private static string SafeArg(string value)
        {
            return value.Replace("\"", "").Replace(" ", "").Replace("\t", "");
        }

        private void StartGame(string arg)
        {
            // While the archive is downloading or extracting, the arguments are stored instead of
            // launching, and the download callback calls this method again.
            if (downloading)
            {
                pendingArg = arg;
                return;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = startGamePath;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.Arguments = arg;
            Process proc = new Process();
            proc.StartInfo = startInfo;
            // A successful start ends the launcher process at once with exit code 0; if the start
            // fails, the window stays open.
            if (proc.Start())
            {
                Environment.Exit(0);
            }
        }
    }
}
