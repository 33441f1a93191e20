/*
 * Drives a self-update in three steps. IsUpdateAvailable fetches a JSON app cast, compares its
 * Windows version with the built-in one and stores the parsed info in Info. DownloadUpdate streams
 * Info.WinDownloadURL to a file, reports percent progress to AppState and sets ReadyToInstall at
 * the end. InstallUpdate unzips that file into its own folder, launches the extracted executable
 * and quits the app. The calls must run in this order, because DownloadUpdate reads Info and
 * InstallUpdate reads DownloadedFile.
 */
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json;
using TorsaVel.Classes;
using TorsaVel.Update;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorsaVel.Update
{
    class Updater
    {
        public UpdateInfo? Info { get; set; }
        HttpClient? _httpClient;
        string? DownloadedFile { get; set; }
        public bool ReadyToInstall { get; set; }

        AppState _appState;
        
        public Updater(HttpClient httpClient, AppState appState) {
            _httpClient = httpClient;
            _appState = appState;
        }

        /// <summary>
        /// Returns "download" when a newer Windows build exists. Returns an empty string when no
        /// build is newer or the status is not a success. Returns the exception message for any
        /// thrown error, including a version string that fails to parse.
        /// </summary>
        public async Task<string> IsUpdateAvailable()
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, Globals.APP_CAST_URL);
                using (var response = await _httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonStr = await response.Content.ReadAsStringAsync();
                        var info = JsonConvert.DeserializeObject<UpdateInfo>(jsonStr);

                        // Versions are compared as invariant-culture doubles. For example, "2.5"
                        // against a built-in "2.4" gives 2.5 > 2.4, so the method goes on to offer
                        // the download.
                        var newerWinVersion = double.Parse(info.WinVersion, CultureInfo.InvariantCulture);
                        var currentWinVersion = double.Parse(Globals.WIN_VERSION_STRING, CultureInfo.InvariantCulture);

                        if(newerWinVersion <= currentWinVersion)
                        {
                            return string.Empty;
                        }

                        
                        var tempFile = Path.Combine(System.IO.Path.GetTempPath(), Globals.TEMP_DOWNLOAD_FOLDER, Globals.APP_NAME+".zip");
                        // A zip left from an earlier run causes the whole temp download folder to
                        // be removed, so that old zip is not left behind.
                        if (File.Exists(tempFile))
                        {
                            CleanUpTempFolder();
                        }

                        this.Info = info;
                        return "download";
                    }

                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public void CleanUpTempFolder()
        {
            try
            {
                string tempDownloadDirectory = Path.Combine(System.IO.Path.GetTempPath(), Globals.TEMP_DOWNLOAD_FOLDER);
                if (Directory.Exists(tempDownloadDirectory))
                {
                    Directory.Delete(tempDownloadDirectory, true);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Failed to clean up temp folder: {ex.Message}");
            }
        }

        public async Task DownloadUpdate(string filePath)
        {
            var downloadClient = new HttpClient();
            ReadyToInstall = false;

            // Reads only the headers first, so the body is streamed to disk in 8192-byte chunks
            // instead of being buffered whole.
            using var response = await downloadClient.GetAsync(Info.WinDownloadURL, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var totalBytes = response.Content.Headers.ContentLength;
            DownloadedFile = filePath;

            using var contentStream = await response.Content.ReadAsStreamAsync();
            using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 8192, useAsync: true);

            var totalRead = 0L;
            var buffer = new byte[8192];
            var isMoreToRead = true;

            do
            {
                var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                // A zero-byte read marks the end of the stream. ReadyToInstall is set, and the
                // continue drops to the loop condition, which is now false.
                if (read == 0)
                {
                    isMoreToRead = false;
                    // Handle completion
                    DownloadFinished();
                    continue;
                }

                await fileStream.WriteAsync(buffer, 0, read);
                totalRead += read;

                // Gives the percent of Content-Length written so far; for example, 16384 of 65536
                // bytes gives 25. When the response has no Content-Length, totalBytes is null and
                // the progress passed on is null.
                double? progress = ((totalRead * 1d) / (totalBytes * 1d) * 100);

                _appState.ProgressUpdate(progress);

            } while (isMoreToRead);
        }

        void DownloadFinished()
        {
            ReadyToInstall = true; 
        }

        public bool InstallUpdate()
        {
            var dir = Path.GetDirectoryName(DownloadedFile);
            var fileName = Path.Combine(dir, Globals.APP_NAME + ".exe");

            // An executable already in the download folder is reused. Otherwise the zip is
            // extracted there, and a failed extraction deletes the temp folder and returns false
            // without launching anything.
            if (File.Exists(fileName))
            {
                /* the file already gets extracted. No need to extract*/
            }
            else
            {
                try
                {
                    ZipFile.ExtractToDirectory(DownloadedFile, dir);
                }
                catch (Exception ex)
                {
                    CleanUpTempFolder();
                    return false;
                }
            }

            ReadyToInstall = false;


            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(dir, Globals.APP_NAME + ".exe"),
                UseShellExecute = true
            };
            Process process = new Process
            {
                StartInfo = startInfo
            };
            process.Start();

            CleanUpTempFolder();

            Application.Current.Quit();

            return true;
        }

        #region helper classes
        public class UpdateInfo
        {
            public string Name { get; set; }
            public string WinVersion { get; set; }
            public string MacVersion { get; set; }
            public string WinDownloadURL { get; set; }
            public string MacDownloadURL { get; set; }
    }

        #endregion helper classes
    }



}
