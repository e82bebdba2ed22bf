/*
 * Uses SharpZipLib to pack a folder tree into a zip archive and to extract an archive into a
 * folder. ZipFiles collects paths with the recursive GenerateFileList and stores each one relative
 * to the input folder's parent. Empty folders become entries whose names end in a slash.
 * UnZipFiles streams each entry into the output folder. It skips folder entries, Thumbs.db, names
 * containing .ini, and any entry whose path resolves outside the output folder, then it can delete
 * the archive.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace UpdateVersion
{
    internal class ZipUnzipFiles
    {
        public void ZipFiles(string inputFolderPath, string outputPathAndFile)
        {
            var ArrFiles = GenerateFileList(inputFolderPath);
            // For the input C:\Data\Logs, the parent C:\Data has length 7, so the file
            // C:\Data\Logs\a.txt is stored as \Logs\a.txt.
            int TrimLength = Directory.GetParent(inputFolderPath).ToString().Length;

            FileStream ObjFileStream;
            var ObjZipOutputStream = new ZipOutputStream(File.Create(outputPathAndFile));
            // Level 9 is the maximum compression.
            ObjZipOutputStream.SetLevel(9);

            foreach (string fl in ArrFiles)
            {
                ZipEntry theEntry = new ZipEntry(fl.Remove(0, TrimLength));

                ObjZipOutputStream.PutNextEntry(theEntry);

                // Empty-folder markers get an entry but no data.
                if (!fl.EndsWith("/"))
                {
                    ObjFileStream = File.OpenRead(fl);

                    // Each file is read into memory whole before it is written to the archive.
                    var arrObjFileStream = new byte[ObjFileStream.Length];
                    ObjFileStream.Read(arrObjFileStream, 0, arrObjFileStream.Length);
                    ObjZipOutputStream.Write(arrObjFileStream, 0, arrObjFileStream.Length);
                    ObjFileStream.Close();
                    ObjFileStream.Dispose();
                }
                theEntry = null;
            }

            ObjZipOutputStream.Finish();
            ObjZipOutputStream.Close();
            ObjZipOutputStream.Dispose();
            ArrFiles = null;
        }

        /// <summary>
        /// Lists the files of Dir, then recurses into each subfolder. A folder with neither files
        /// nor subfolders is listed as its own path plus "/" so it survives as an empty entry.
        /// </summary>
        private ArrayList GenerateFileList(string Dir)
        {
            var fils = new ArrayList();
            bool Empty = true;
            foreach (string file in Directory.GetFiles(Dir))
            {
                fils.Add(file);
                Empty = false;
            }

            if (Empty && (Directory.GetDirectories(Dir).Length == 0))
            {
                fils.Add(Dir + "/");
            }

            foreach (string dirs in Directory.GetDirectories(Dir))
            {
                foreach (object obj in GenerateFileList(dirs))
                {
                    fils.Add(obj);
                }
            }
            return fils;

        }


        public void UnZipFiles(string zipPathAndFile, string outputFolder, bool deleteZipFile)
        {
            ZipInputStream s = new ZipInputStream(File.OpenRead(zipPathAndFile));

            // A trailing separator is ensured so the prefix check below cannot match a sibling
            // folder such as C:\TempDownloadX against C:\TempDownload\.
            string baseFolder = Path.GetFullPath(outputFolder + "\\");
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFolder += Path.DirectorySeparatorChar;
            }

            ZipEntry theEntry;

            while ((theEntry = s.GetNextEntry()) != null)
            {

                // Always the output folder; the entry's own subfolders come from its name when the
                // full path is built.
                string directoryName = outputFolder;
                string fileName = Path.GetFileName(theEntry.Name);

                if (directoryName != "")
                {
                    Directory.CreateDirectory(directoryName);
                }

                // GetFileName returns an empty string for folder entries, whose names end in a
                // slash.
                if ((fileName != String.Empty) && (fileName != "Thumbs.db") && theEntry.Name.IndexOf(".ini") < 0)
                {
                    string strFilename = directoryName + "\\" + theEntry.Name;

                    // A backslash followed by a space becomes a plain backslash, so path segments
                    // lose one leading space.
                    strFilename = strFilename.Replace("\\ ", "\\");

                    string fullFilename = Path.GetFullPath(strFilename);
                    // Entries whose full path falls outside the output folder, for example through
                    // "..", are skipped without being written.
                    if (!fullFilename.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string strDirectoryname = Path.GetDirectoryName(strFilename);
                    if (!Directory.Exists(strDirectoryname))
                    {
                        Directory.CreateDirectory(strDirectoryname);
                    }


                    FileStream streamWriter = File.Create(strFilename);

                    int size = 2048;
                    byte[] data = new byte[size];
                    // ZipInputStream.Read returns 0 at the end of the current entry, which ends
                    // this copy loop.
                    while (true)
                    {
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                            streamWriter.Write(data, 0, size);
                        else
                            break;
                    }
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
            }
            s.Close();
            s.Dispose();
            theEntry = null;
            if (deleteZipFile)
                File.Delete(zipPathAndFile);
        }

    }
}
