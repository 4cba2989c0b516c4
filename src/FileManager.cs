/*
 * Sets up the program's working folders and reads and writes the JSON files that describe
 * projects, screens and playlists. getRootFolder has to run first, since it fills
 * MainWindow.rootFolder and projectFolder, which getRelativePath, SaveJsonFile and the config
 * writers then use to turn absolute paths into paths relative to the root and back. Each writer
 * builds a string-keyed dictionary through the JSON helper and saves it, and readJsonFile parses
 * one back. SearchForAMainFile picks the file a project shows, and when a folder holds only a .pkg
 * it unpacks it and searches once more, showing progress on mainWindow's taskbar item.
 */
using System.IO;
using System.Collections.Generic;
using JSON;
using System;
using PkgExtractor;

namespace Wallpaper_Animator
{
    public static class FileManager
    {
        /// <summary>
        /// Written as the "Version" entry into every project, screen and playlist file this class
        /// creates.
        /// </summary>
        public const string Version = "0.2";

        /// <summary>
        /// Must be set before SearchForAMainFile reaches a .pkg, because that step uses its
        /// dispatcher and taskbar item.
        /// </summary>
        public static MainWindow mainWindow;//For loading progressbar

        /// <summary>
        /// Uses the working directory as root when it has a src folder, and otherwise a fixed
        /// fallback folder if that one exists. It then creates the Projects, Display Data and
        /// Playlists folders under the root when they are missing, and checks for src once more
        /// after the fallback has been tried.
        /// </summary>
        public static void getRootFolder()
        {
            MainWindow.rootFolder = Directory.GetCurrentDirectory();
            if(!Directory.Exists(MainWindow.rootFolder+ "\\src"))
            {
                if(Directory.Exists("C:\\Users\\Taltelio\\Desktop\\Wallpaper Animator"))
                {
                    MainWindow.rootFolder = "C:\\Users\\Taltelio\\Desktop\\Wallpaper Animator";
                    User32Dll.msg("Failed to find Rootfolder\nFallback to "+MainWindow.rootFolder);
                }
                else
                {
                    User32Dll.error("Rootfolder couldn't be found", true, "The program run into an exception");
                }
            }
            // Stored with a leading separator and no root, so it is always appended to rootFolder,
            // as in rootFolder + projectFolder.
            MainWindow.projectFolder = "\\Projects";
            if (!Directory.Exists(MainWindow.rootFolder + MainWindow.projectFolder))
            {
                Directory.CreateDirectory(MainWindow.rootFolder + MainWindow.projectFolder);
            }
            // Windows path calls accept both / and \ as separators, so the mixed styles here all
            // name folders directly under the root.
            if (!Directory.Exists(MainWindow.rootFolder + "/Display Data"))
            {
                Directory.CreateDirectory(MainWindow.rootFolder + "/Display Data");
            }
            if (!Directory.Exists(MainWindow.rootFolder + "\\Playlists"))
            {
                Directory.CreateDirectory(MainWindow.rootFolder + "\\Playlists");
            }
            if(!Directory.Exists(MainWindow.rootFolder + "/src"))
            {
                User32Dll.error("Src directiory not found", true, "Not found");
            }
        }

        public static bool checkForFile(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Cuts rootFolder.Length characters off the front when the path contains the root. For
        /// root C:\App and path C:\App\Projects\Rain it returns \Projects\Rain, keeping the leading
        /// separator. Any other path, including an already relative one, comes back unchanged.
        /// </summary>
        public static string getRelativePath(string path)
        {
            if (path.Contains(MainWindow.rootFolder))
                return path.Remove(0, MainWindow.rootFolder.Length);
            else
                return path;
        }

        /// <summary>
        /// Writes a project file at path with default audio mode, volume and fade time. The main
        /// file and the preview are looked up in the folder that holds path and stored relative to
        /// the root. Because SearchForAMainFile may unpack a .pkg into that folder, writing this
        /// file can also add files beside it.
        /// </summary>
        public static void createConfigFileForProject(string path, string projectName)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            JSON.JSON.addString(dict, "Version", Version);
            JSON.JSON.addString(dict, "Name", projectName);
            // SearchForAMainFile already returns a relative path or an empty string, and
            // getRelativePath leaves both as they are.
            JSON.JSON.addString(dict, "Main File", getRelativePath(SearchForAMainFile(Path.GetDirectoryName(path))));
            JSON.JSON.addString(dict, "Preview", getRelativePath(Overview.getImages(Path.GetDirectoryName(path))));
            JSON.JSON.addInt(dict, "Audio Mode", 0);
            JSON.JSON.addDouble(dict, "Volume", 1);
            JSON.JSON.addDouble(dict, "FadeTime", 1);

            JSON.JSON.Save(dict, path);
        }

        /// <summary>
        /// Records which project or playlist a screen shows, with its flags; the selection is
        /// stored relative to the root so it can be joined with rootFolder again when read back.
        /// </summary>
        public static void createConfigFileForScreen(string path, int screenNumber, string selectedProject, bool enabled, bool mirrored, bool isPlaylist)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            JSON.JSON.addString(dict, "Version", Version);
            JSON.JSON.addInt(dict, "Screen", screenNumber);
            JSON.JSON.addString(dict, "Project", getRelativePath(selectedProject));
            JSON.JSON.addBool(dict, "Enabled", enabled);
            JSON.JSON.addBool(dict, "Mirrored", mirrored);
            JSON.JSON.addBool(dict, "IsPlaylist", isPlaylist);

            JSON.JSON.Save(dict, path);
        }

        /// <summary>
        /// Stores the list under a nested "Projects" object keyed by index strings plus a "Length"
        /// entry, so three paths give "Length" = 3 and keys "0", "1" and "2". Unlike the other
        /// writers, the paths are written exactly as given.
        /// </summary>
        public static void createPlaylistFile(string path, string name, string[] paths, int playmode)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            JSON.JSON.addString(dict, "Version", Version);
            JSON.JSON.addString(dict, "Name", name);

            JSON.JSON.addJson(dict, "Projects");
            JSON.JSON.addInt(dict["Projects"] as Dictionary<string,object>, "Length", paths.Length);
            for (int i = 0; i < paths.Length; i++)
            {
                JSON.JSON.addString(dict["Projects"] as Dictionary<string, object>, i.ToString(), paths[i]);
            }

            JSON.JSON.addInt(dict, "Mode", playmode);

            JSON.JSON.Save(dict, path);
        }

        /// <summary>
        /// Reads the whole file as text and hands it to the JSON parser. The values come back as
        /// dynamic, so callers index them by key, as with data["Preview"]. A missing file is
        /// reported before the read is tried.
        /// </summary>
        public static Dictionary<string, dynamic> readJsonFile(string path)
        {
            if(!File.Exists(path))
            {
                User32Dll.error("File at "+path+" not found.\n(Error at readJsonFile)", true, "The program run into an exception");
            }

            StreamReader streamReader = File.OpenText(path);
            string content = streamReader.ReadToEnd();
            streamReader.Close();

            return JSON.JSON.getData(content);
        }

        /// <summary>
        /// A path that doesn't contain the root is treated as relative and the root is put in front
        /// of it, so \Playlists\a.json is saved as rootFolder + \Playlists\a.json.
        /// </summary>
        public static void SaveJsonFile(Dictionary<string,object> dict,string path)
        {
            if(!path.Contains(MainWindow.rootFolder))
            {
                path = MainWindow.rootFolder + getRelativePath(path);
            }

            JSON.JSON.Save(dict, path);
        }

        /// <summary>
        /// Accepts only existing files whose extension is one of the listed image or video types; a
        /// missing file returns false before its extension is looked at.
        /// </summary>
        public static bool checkForValidFormat(string path)
        {
            if (!checkForFile(path))
                return false;

            string extension = Path.GetExtension(path).ToLowerInvariant();

            // The extension is compared in lower case, so ".PNG" is accepted as ".png".
            switch (extension)
            {
                case ".png":
                    return true;
                case ".jpeg":
                    return true;
                case ".jpg":
                    return true;
                case ".webp":
                    return true;
                case ".bmp":
                    return true;
                case ".gif":
                    return true;
                case ".jfif":
                    return true;
                case ".exif":
                    return true;
                case ".mp4":
                    return true;
                case ".mov":
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Searches only the top level of path, in priority order: the first .html file, else the
        /// first .mp4 or .mov, else the first image whose full path doesn't contain "preview" in
        /// any letter case. It returns a path relative to the root, or an empty string after the
        /// user has been told that nothing was found.
        /// </summary>
        public static string SearchForAMainFile(string path, bool isRecursive = false)
        {
            List<string> files = new List<string>();
            files.AddRange(Directory.GetFiles(path, "*.html"));
            string result;
            // files[0] is whichever match Directory.GetFiles lists first; that order isn't
            // guaranteed, so with several matches the pick depends on the file system.
            if (files.Count > 0)
            {
                result = getRelativePath(files[0]);
            }
            else
            {
                files.AddRange(Directory.GetFiles(path, "*.mp4"));
                files.AddRange(Directory.GetFiles(path, "*.mov"));
                if (files.Count > 0)
                {
                    result = getRelativePath(files[0]);
                }
                else
                {
                    files.AddRange(Directory.GetFiles(path, "*.png"));
                    files.AddRange(Directory.GetFiles(path, "*.bmp"));
                    files.AddRange(Directory.GetFiles(path, "*.jpeg"));
                    files.AddRange(Directory.GetFiles(path, "*.jpg"));
                    files.AddRange(Directory.GetFiles(path, "*.webp"));
                    files.AddRange(Directory.GetFiles(path, "*.gif"));
                    files.AddRange(Directory.GetFiles(path, "*.jfif"));
                    files.AddRange(Directory.GetFiles(path, "*.exif"));

                    foreach (string s in files)
                    {
                        // Keeps a preview picture from being chosen as the content. The check
                        // covers the whole path, folder names included.
                        if (!s.ToLower().Contains("preview"))
                        {
                            return getRelativePath(s);
                        }
                    }
                    // isRecursive marks the second pass after a package was unpacked; ending here
                    // keeps the search from extracting and recursing a second time.
                    if (isRecursive)
                    {
                        User32Dll.error("Failed to detect the main file in\n" + path + "\nPlease select it manually",false,"The program run into an exception");
                        result = "";
                    }
                    else
                    {
                        files = new List<string>();
                        // A .pkg archive is only looked for when no html, video or image file was
                        // found.
                        files.AddRange(Directory.GetFiles(path, "*.pkg"));
                        if (files.Count > 0)
                        {
                            // The taskbar state belongs to the window's thread, so it is changed
                            // through its dispatcher: set to indeterminate for the extraction and
                            // reset once it is done.
                            mainWindow.Dispatcher.Invoke(new Action(() => {
                                mainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
                            }));
                            // Only the first .pkg is read. FilterAllShaders runs before it is
                            // extracted into the same folder, and the folder is then searched
                            // again with isRecursive set.
                            Package extractor = new Package();
                            extractor.ReadFromFile(files[0]);
                            extractor.FilterAllShaders();
                            extractor.ExtractToLocation(path);
                            mainWindow.Dispatcher.Invoke(new Action(() => {
                                mainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                            }));
                            result = SearchForAMainFile(path, true);
                        }
                        else
                        {
                            User32Dll.error("Failed to detect the main file in\n" + path + "\nPlease select it manually", false, "The program run into an exception");
                            result = "";
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every file first and then each subfolder recursively, so the whole tree under
        /// path is rebuilt under destDirName. CopyTo is called with overwrite false, so a file that
        /// already exists at the destination throws an IOException and stops the copy there.
        /// </summary>
        public static void CopyDirectory(string path, string destDirName)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(path);

            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }


            foreach (DirectoryInfo subdir in dirs)
            {
                // Create the subdirectory.
                string temppath = Path.Combine(destDirName, subdir.Name);

                // Copy the subdirectories.
                CopyDirectory(subdir.FullName, temppath);
            }
        }
    }
}
