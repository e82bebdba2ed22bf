/*
 * When the window loads, a background thread downloads a zip archive from a fixed address into a
 * temporary folder. If a partial file is already there, the download resumes from its length with
 * a range request. Progress and shutdown requests are raised as events from that thread, and their
 * handlers re-post themselves to the UI thread. After the download, the UI thread unzips the
 * archive and moves the extracted tree into the install folder, setting existing exe and dll files
 * aside first. On I/O or web errors the download restarts on a new thread after five seconds, and
 * stops when the shared failure count reaches five.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using UpdateVersion.Properties;

namespace UpdateVersion
{

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private ZipUnzipFiles zipUnzipFiles;
        /// <summary>
        /// Holds the most recently started download thread so OnClosed can abort it; each retry
        /// replaces it with a new thread.
        /// </summary>
        Thread thread = null;
        public delegate void MessageRecievedDelegate(Object sender, StringEventArgs eventArgs);
        public event MessageRecievedDelegate MessageRecieved;
        public delegate void ShutdownAppDelegate(Object sender, StringEventArgs eventArgs);
        public event ShutdownAppDelegate ShutdownRecieved;

        string StrFileName = string.Empty;
        string StrUrl = string.Empty;
        /// <summary>
        /// Temporary download folder; funResumeDownload and the unzip step also hardcode paths
        /// inside it, so changing this value alone does not move the download.
        /// </summary>
        string strTempFileLoc = "C:\\TempDownload";

        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            MessageRecieved += new MessageRecievedDelegate(MainWindow_MessageRecieved);
            ShutdownRecieved += new ShutdownAppDelegate(MainWindow_ShutdownRecieved);
        }

        private void MainWindow_ShutdownRecieved(object sender, StringEventArgs eventArgs)
        {
            // When raised from the download thread, BeginInvoke raises the same event again on the
            // UI thread, and that second call closes the window.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke(ShutdownRecieved, sender, eventArgs);
                return;
            }
            txtstatus.Text = eventArgs.Text;
            Close();
        }

        private void MainWindow_MessageRecieved(object sender, StringEventArgs eventArgs)
        {
            // Same marshalling as the shutdown handler: the first call posts the event to the UI
            // thread and returns, and the second call updates the controls.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                Dispatcher.BeginInvoke(MessageRecieved, sender, eventArgs);
                return;
            }

            // Text holds the number of bytes now on disk. Because len is a double, the division
            // keeps its fraction: 512000 of 1024000 gives 0.5 * 100 = 50.
            int downloadedBytes = Convert.ToInt32(eventArgs.Text);
            txtstatus.Text = Convert.ToString(Convert.ToInt32((downloadedBytes / len) * 100)) + "% downloaded";
            progressBar1.Value = Convert.ToInt32((downloadedBytes / len) * 100);
        }
        /// <summary>
        /// Expected final size of the file in bytes, set by funResumeDownload before any progress
        /// event is raised.
        /// </summary>
        double len;
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            thread = new Thread(funResumeDownload);
            thread.IsBackground = true;
            thread.Start();            
        }


        /// <summary>
        /// Moves an existing destination file aside to the name built by GetNewFileName, first
        /// deleting any older copy at that name, so the new file can be copied in afterwards;
        /// nothing is moved if the destination does not exist.
        /// </summary>
        private void RenameFiles(string extension, FileInfo fileLocation)
        {
            string newFileName = GetNewFileName(fileLocation, extension);
            if (File.Exists(newFileName))
            {
                File.Delete(newFileName);
            }

            if (File.Exists(fileLocation.FullName))
            {
                File.Move(fileLocation.FullName, newFileName);
            }
        }

        /// <summary>
        /// The extension passed in includes its dot, so C:\PCM\App.exe with ".exe" becomes
        /// C:\PCM\App_.exe.
        /// </summary>
        private static string GetNewFileName(FileInfo fleInfo, string extension)
        {
            string fleDir_Path = fleInfo.DirectoryName;
            string fleName = fleInfo.Name;
            string newFileName = Path.Combine(fleDir_Path, Path.GetFileNameWithoutExtension(fleName) + "_" + extension);
            return newFileName;
        }


        #region version update

        /// <summary>
        /// Copies this folder's files, then recurses into each subfolder after making sure the
        /// matching destination subfolder exists. Each level deletes its own source folder once it
        /// has no subfolders left, so the extracted tree is removed from the bottom up.
        /// </summary>
        private void funSetFileLocations(DirectoryInfo sourceDir, DirectoryInfo destinationDir)
        {
            if (sourceDir.GetDirectories() != null)
            {
                
                funCopyFiles(sourceDir, destinationDir);
                DirectoryInfo[] subSourceDir = sourceDir.GetDirectories();

                if (subSourceDir != null)
                {
                    foreach (var directory in subSourceDir)
                    {
                        DirectoryInfo[] destDirectoryArray = destinationDir.GetDirectories();
                        if (!destDirectoryArray.Contains(directory))
                        {
                            Directory.CreateDirectory(destinationDir.FullName + "\\" + directory);
                        }
                        DirectoryInfo nextDestDir = new DirectoryInfo(Path.Combine(destinationDir.FullName, directory.Name));
                        funSetFileLocations(directory, nextDestDir);
                    }
                }
            }
            // Delete(true) also removes any files still in the folder, such as those funCopyFiles
            // kept out of the copy.
            DirectoryInfo[] remainingDirs = sourceDir.GetDirectories();
            if (remainingDirs.Length == 0)
                sourceDir.Delete(true);

            // The temp folder has no subfolders once the top extracted folder is gone. It is then
            // deleted, together with any files left in it, and the client executable is started.
            DirectoryInfo tempDirInfo = new DirectoryInfo(strTempFileLoc);
            if (tempDirInfo.GetDirectories().Length == 0)
            {
                // delete temporary folder
                Directory.Delete(strTempFileLoc, true);
                Process objPCMClient = new Process();
                objPCMClient.StartInfo = new ProcessStartInfo("C:\\Pcm\\PcmClient.exe");
                objPCMClient.Start();
            }
            // This runs at the end of every recursive call, not only the outermost one.
            Close();
        }

        /// <summary>
        /// Each source file except Thumbs.db is copied over its destination, and every source file,
        /// Thumbs.db included, is then deleted from the extracted tree.
        /// </summary>
        private void funCopyFiles(DirectoryInfo sourceDir, DirectoryInfo destinationDir)
        {
            if (sourceDir.GetFiles() != null)
            {

                foreach (var fileInformation in sourceDir.GetFiles())
                {
                    string strFleName = fileInformation.Name;
                    if (strFleName != "Thumbs.db")
                    {
                        string strDestFileName = Path.Combine(destinationDir.FullName, strFleName);
                        FileInfo destFileLocation = new FileInfo(strDestFileName);
                        string exten = Path.GetExtension(strDestFileName);
                        //checking for exe and dll
                        if (exten == ".exe" || exten == ".dll")
                        {
                            // An existing exe or dll is renamed aside rather than overwritten, so
                            // the earlier copy stays next to the new one.
                            RenameFiles(exten, destFileLocation);
                        }
                        fileInformation.CopyTo(strDestFileName, true);
                    }
                    fileInformation.Delete();
                }
            }
        }

        #endregion        

        
        /// <summary>
        /// Failure count shared by all retry threads; it is reset to zero each time a response
        /// stream is obtained.
        /// </summary>
        int reconnectCounter;
        /// <summary>
        /// Runs on a background thread, and each retry starts it again on a new one. The partial
        /// file is kept between attempts, so every retry resumes where the last one stopped.
        /// </summary>
        private void funResumeDownload()
        {
            Directory.CreateDirectory(strTempFileLoc);
            StrFileName = "C:\\TempDownload\\PCM.zip";
            StrUrl = "https://app.updates.example/WPFVersionUpdate/pcm.zip";
            long intStartPos;
            FileStream objFileStream = null;

            if (File.Exists(StrFileName))
            {
                // OpenWrite starts at position 0, so the seek moves to the end: a 300000-byte
                // partial file is appended to from byte 300000.
                objFileStream = File.OpenWrite(StrFileName);
                intStartPos = objFileStream.Length;
                objFileStream.Seek(intStartPos, SeekOrigin.Current);
            }
            else
            {
                objFileStream = new FileStream(StrFileName, FileMode.Create);
                intStartPos = 0;
            }
            try
            {
                HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(StrUrl);

                if (intStartPos > 0)
                {
                    // Asks the server for the bytes from this offset to the end of the file.
                    objHttpWebRequest.AddRange(Convert.ToInt32(intStartPos));
                }

                Stream objStream = objHttpWebRequest.GetResponse().GetResponseStream();
                if (intStartPos > 0 && ((HttpWebResponse)objHttpWebRequest.GetResponse()).StatusCode != HttpStatusCode.PartialContent)
                {
                    //server sent the whole file: download it again from the start
                    objFileStream.SetLength(0);
                    intStartPos = 0;
                }

                if (objStream != null)
                {
                    reconnectCounter = 0;
                }
                FileInfo objFleInformation = new FileInfo(StrFileName);
                //Code for Resuming Download
                if (intStartPos > 0)
                {
                    // A partial response's length covers only the remaining bytes, so the bytes
                    // already on disk are added: 700000 + 300000 gives a total of 1000000.
                    len = objHttpWebRequest.GetResponse().ContentLength + objFleInformation.Length;
                   
                }
                else
                {
                    len = objHttpWebRequest.GetResponse().ContentLength;
                }

                // Data is copied in 1 KB chunks, and a progress event is raised after each write
                // with the file's current length on disk.
                byte[] arrDownLoadData = new byte[1024];
                int intSize = objStream.Read(arrDownLoadData, 0, arrDownLoadData.Length);
                while (intSize > 0)
                {
                    objFileStream.Write(arrDownLoadData, 0, intSize);
                    intSize = objStream.Read(arrDownLoadData, 0, arrDownLoadData.Length);
                    objFleInformation = new FileInfo(StrFileName);
                    MessageRecieved(this, new StringEventArgs(objFleInformation.Length.ToString()));
                }

                objFileStream.Close();
                objStream.Dispose();
                objStream.Close();                

                Thread.Sleep(TimeSpan.FromMilliseconds(1));
                // Unzipping and moving are posted to the UI thread because funSetFileLocations
                // ends by calling Close on the window.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                zipUnzipFiles = new ZipUnzipFiles();
                // Extracts into the temp folder and deletes the zip afterwards. The next line
                // expects the archive's contents under a PCM folder inside it.
                zipUnzipFiles.UnZipFiles(StrFileName, "C:\\TempDownload\\", true);
                funSetFileLocations(new DirectoryInfo("C:\\TempDownload\\PCM"), new DirectoryInfo("C:\\PCM"));
            }
 ));
            }
            catch (IOException)
            {
               // The partial file is closed but kept. On the fifth failure the user is told and
               // the window shuts down. Otherwise, after five seconds a new thread reopens the
               // file and resumes, and this thread ends.
               reconnectCounter ++;
                objFileStream.Close();
                if (reconnectCounter == 5)
                {
                    MessageBox.Show("Check internet conn, and try after sometime");
                    ShutdownRecieved(this, new StringEventArgs("Check internet conn, and try after sometime"));
                    return;
                }
                Thread.Sleep(5000);
                thread = new Thread(funResumeDownload);
                thread.IsBackground = true;
                thread.Start();
            }
            catch (WebException)
            {
                // Handled the same way as I/O errors: it counts toward the same limit of five and
                // retries with the same delay.
                reconnectCounter++;
                objFileStream.Close();
                if (reconnectCounter == 5)
                {
                    MessageBox.Show("Check internet conn, and try after sometime");
                    ShutdownRecieved(this, new StringEventArgs("Check internet conn, and try after sometime"));
                    return;
                }
                Thread.Sleep(5000);
                thread = new Thread(funResumeDownload);
                thread.IsBackground = true;
                thread.Start();
            }

        }

        /// <summary>
        /// Stops any download thread still running when the window closes; any exception from the
        /// abort or from the base call is discarded.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                if (thread != null)
                {
                    thread.Abort();
                }
                base.OnClosed(e);
            }
            catch (Exception excep)
            {
                excep.Message.ToString();
            }
        }
    }
}
