/*
 * The window's constructor does all the work as soon as it is built. It applies a dark or light
 * style from the first line of theme.txt and reads the install folder from path.txt. It then
 * downloads each top-level file named in an HTML directory listing into a new temp folder, deletes
 * the install folder's top-level files and moves the downloaded ones in. Next it downloads the lib
 * listing's entries that the install's lib folder lacks, starts Verton.exe and shuts down.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;

namespace VertonUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Only the exact latest-build URL is recognised; any other URL throws
        /// NotSupportedException. The pattern captures each link's visible text in the group
        /// "name", which is what the caller downloads.
        /// </summary>
        public static string GetDirectoryListingRegexForUrl(string url)
        {
            if (url.Equals("http://downloads.example/builds/latest/"))
            {
                return "<a href=\".*\">(?<name>.*)</a>";
            }
            throw new NotSupportedException();
        }    
        /// <summary>
        /// Same rule as the top-level helper, but for the lib listing URL.
        /// </summary>
        public static string GetDirectoryListingRegexForUrlLib(string url)
        {
            if (url.Equals("http://downloads.example/builds/latest/lib/"))
            {
                return "<a href=\".*\">(?<name>.*)</a>";
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rejects empty names, "." and "..", and names with invalid file-name characters. Path
        /// separators count as invalid, so a folder link such as "lib/" fails this check.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return name.Length > 0 && name != "." && name != ".." &&
                   name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public MainWindow()
        {
            InitializeComponent();
            // First() throws if theme.txt is empty; any value other than "0" or "1" leaves the
            // default style in place.
            String theme = File.ReadLines("theme.txt").First();
            if (theme == "0")
            {
                ThemeManager.ChangeAppStyle(Application.Current,
                                            ThemeManager.GetAccent("Blue"),
                                            ThemeManager.GetAppTheme("BaseDark")); 
            }
            if (theme == "1")
            {
                ThemeManager.ChangeAppStyle(Application.Current,
                                            ThemeManager.GetAccent("Blue"),
                                            ThemeManager.GetAppTheme("BaseLight")); 
            }
            // The text is joined to file names by plain concatenation, so it must end with a
            // backslash.
            string path = File.ReadAllText(@"path.txt");
            // The new build comes into a folder of its own first; the install is emptied only once all of it is here.
            string newpath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "\\";

            var url = "http://downloads.example/builds/latest/";
            var req = (HttpWebRequest)WebRequest.Create(url);
            using (var resp = (HttpWebResponse)req.GetResponse())
            {
                using (var stream = new StreamReader(resp.GetResponseStream()))
                {
                    var html = stream.ReadToEnd();
                    var r = new Regex(GetDirectoryListingRegexForUrl(url));
                    var matches = r.Matches(html);

                    if (matches.Count > 0)
                    {
                        foreach (Match match in matches)
                        {
                            // Skips the listing's header links and the lib/ folder, which gets its
                            // own pass below.
                            if (match.Success && match.Groups["name"].ToString() != "Description" &&
                                match.Groups["name"].ToString() != "Parent Directory" &&
                                match.Groups["name"].ToString() != "lib/" &&
                                IsPlainFileName(match.Groups["name"].ToString()))
                            {
                                using (var Client = new WebClient())
                                {
                                    Client.DownloadFile(url + match.Groups["name"],
                                                newpath + match.Groups["name"]);
                                    Console.WriteLine("Downloaded: " + match.Groups["name"]);
                                }
                            }
                        }
                    }
                }
            }
            // Only top-level files are removed; subfolders such as lib stay, which the lib pass
            // relies on.
            string[] allfiles = Directory.GetFiles(path);
            foreach (var file in allfiles)
            {
                File.Delete(file);

                Console.WriteLine("Deleted: " + file);
            }
            foreach (var file in Directory.GetFiles(newpath))
            {
                // Because of the concatenation, a path.txt value of "C:\App\" plus "Verton.exe"
                // gives "C:\App\Verton.exe".
                File.Move(file, path + Path.GetFileName(file));
            }
            // The non-recursive delete succeeds only because every file has just been moved out.
            Directory.Delete(newpath);

            // Captured before any lib download, so the name comparison below sees only files
            // already installed.
            string[] libfiles = Directory.GetFiles(path + "lib\\");
            url = "http://downloads.example/builds/latest/lib/";
            req = (HttpWebRequest)WebRequest.Create(url);
            using (var resp = (HttpWebResponse)req.GetResponse())
            {
                using (var stream = new StreamReader(resp.GetResponseStream()))
                {
                    var html = stream.ReadToEnd();
                    var r = new Regex(GetDirectoryListingRegexForUrlLib(url));
                    var matches = r.Matches(html);

                    if (matches.Count > 0)
                    {
                        foreach (Match match in matches)
                        {
                            Boolean DoDownload = true;
                            if (match.Success && match.Groups["name"].ToString() != "Description" &&
                                match.Groups["name"].ToString() != "Parent Directory" &&
                                IsPlainFileName(match.Groups["name"].ToString()))
                            {
                                foreach (var libfile in libfiles)
                                {
                                    // Example: "C:\App\lib\core.dll" is cut at its first "lib" to
                                    // give "lib\core.dll", and the next line drops the four
                                    // characters "lib\" to leave "core.dll".
                                    string libpath = libfile.Substring(libfile.IndexOf("lib"));
                                    string libname = libpath.Substring(4, libpath.Length - 4);

                                    // Matching is by name only, so a lib file already present is
                                    // never fetched again, even if it changed on the server.
                                    if (match.Groups["name"].ToString() == libname)
                                    {
                                        DoDownload = false;
                                    }
                                }
                                if (DoDownload)
                                {
                                    using (var Client = new WebClient())
                                    {
                                        Client.DownloadFile(url + match.Groups["name"],
                                                        path + "lib\\" + match.Groups["name"]);
                                        Console.WriteLine("Downloaded: lib/" + match.Groups["name"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The freshly installed program is launched before the updater exits.
            System.Diagnostics.Process.Start(path + "Verton.exe");


            Console.WriteLine("Done");
            // Ends the updater straight after the launch, so the window is never used
            // interactively.
            Application.Current.Shutdown();
        }
    }
}
