/*
 * Helpers for notification images. They provide a tempImages folder under Documents, list or
 * delete its files, download a file into memory together with a name, and write log lines to the
 * console.
 */
using System;
using System.IO;
using System.Net.Http;
using Foundation;
using UserNotifications;

namespace VellaLia
{
    public class Utils
    {
        /// <summary>
        /// Creates the folder whenever it is missing and returns its path, for example
        /// Documents/tempImages.
        /// </summary>
        public static string GetImageTempPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "tempImages");
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        // Clear all the files in the specified path
        public static void ClearAllFilesInPath(string path)
        {
            // GetFiles is not recursive, so only the top-level files are deleted and subfolders
            // are left in place.
            DirectoryInfo dir = new DirectoryInfo(path);
            Log("---> Clear All Files In Path: " + path);
            foreach (var file in dir.GetFiles())
            {
                file.Delete();
            }
        }

        public static void LogAllFilesInPath(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            Log("---> List All Files In Path: " + path);
            foreach (var file in dir.GetFiles())
            {
                Log("  File : " + file.Name);
            }
        }

        /// <summary>
        /// Returns null for any status other than 200 and for any exception, including the
        /// 60-second timeout. Other 2xx statuses such as 204 also give null.
        /// </summary>
        public static async System.Threading.Tasks.Task<DownloadFileResponse> DownloadFileAsync(Uri url)
        {
            var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) };
            try 
            {
                using (var httpResponse = await httpClient.GetAsync(url))
                {

                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var bytes = await httpResponse.Content.ReadAsByteArrayAsync();

                        var filename = "";

                        // Get the filename from headers
                        var headers = httpResponse.Content.Headers;
                        // A Content-Disposition file name is used only when it is present and not
                        // blank.
                        if (headers.ContentDisposition != null && headers.ContentDisposition.FileName != null &&
                            headers.ContentDisposition.FileName.Trim() != "" )
                        {
                            filename = headers.ContentDisposition.FileName;
                        }
                        else // Extract the file name from the URL
                        {
                            // LocalPath leaves out the query string, so .../img/icon.png?x=1 gives
                            // icon.png.
                            filename = System.IO.Path.GetFileName(httpResponse.RequestMessage.RequestUri.LocalPath);
                        }

                        return new DownloadFileResponse { data = bytes, fileName = filename };
                    }
                    else
                    {
                        Log("Download File Error: URL is invalid!");
                        return null;
                    }
                }
            }            
            catch (Exception ex)
            {
                Log("Download File Error: " + ex);
                return null;
            }
        }

        public static void Log(string text)
        {
            Console.WriteLine(text);
        }
    }
}
