/*
 * Thin static wrappers over System.IO paths, directories and files, plus a recursive copy. Its
 * folder-creating helper is what lets the database create category folders on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalriTia
{
    public class FileManager
    {
        /// <summary>
        /// Mirrors the whole tree: all subfolders first, then every file. Each destination path is
        /// made by replacing the source prefix in the text, and files that already exist are
        /// overwritten.
        /// </summary>
        public static void CopyAll(String sourcePath, String destinationPath)
        {
            if (!PathExists(sourcePath)) throw new Exception("Source path does not exist: " + sourcePath);
            CheckDirectory(destinationPath);

            //Now Create all of the directories
            foreach (String dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));

            //Copy all the files & Replaces any files with the same name
            foreach (String newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sourcePath, destinationPath), true);
        }

        public static void Delete(String path)
        {
            File.Delete(path);
        }

        public static Boolean PathExists(String path)
        {
            return Directory.Exists(path);
        }

        public static Boolean FileExists(String file)
        {
            return File.Exists(file);
        }

        /// <summary>
        /// Creates the folder only if it is missing. Directory.CreateDirectory also creates any
        /// missing parent folders.
        /// </summary>
        public static void CheckDirectory(String path)
        {
            if (!PathExists(path)) Directory.CreateDirectory(path);
        }

        public static String Combine(String path1, String path2)
        {
            return Path.Combine(path1, path2);
        }

        public static String CurrentPath()
        {
            return Directory.GetCurrentDirectory();
        }

        public static String DesktopPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public static String UserPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        /// Returns full paths of the files directly in the folder. Subfolders and their contents
        /// are not included.
        /// </summary>
        public static String[] List(String path)
        {
            return Directory.GetFiles(path);
        }

        public static String FolderPath(String fullFilePath)
        {
            return Path.GetDirectoryName(fullFilePath);
        }

        public static String FileName(String fullFilePath)
        {
            return Path.GetFileName(fullFilePath); 
        }


    }
}
