// Stand-in for the SystemInterface library: thin wrappers over System.IO (File, Directory, Path).
using System.IO;

namespace SystemInterface.IO
{
    public interface IFile
    {
        bool Exists(string path);
        string[] ReadAllLines(string path);
        string ReadAllText(string path);
        void WriteAllText(string path, string contents);
        void Delete(string path);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
    }

    public interface IDirectory
    {
        void CreateDirectory(string path);
        void Delete(string path);
    }

    public interface IPath
    {
        string GetTempFileName();
        string GetTempPath();
        string Combine(string path1, string path2);
    }

    public class FileWrap : IFile
    {
        public bool Exists(string path) => File.Exists(path);
        public string[] ReadAllLines(string path) => File.ReadAllLines(path);
        public string ReadAllText(string path) => File.ReadAllText(path);
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
        public void Delete(string path) => File.Delete(path);
        public void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);
    }

    public class DirectoryWrap : IDirectory
    {
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public void Delete(string path) => Directory.Delete(path);
    }

    public class PathWrap : IPath
    {
        public string GetTempFileName() => Path.GetTempFileName();
        public string GetTempPath() => Path.GetTempPath();
        public string Combine(string path1, string path2) => Path.Combine(path1, path2);
    }

    /// <summary>
    /// Path joining that does not check the characters (unlike Path.Combine), so long or unusual
    /// paths pass through unchanged.
    /// </summary>
    public static class PathSafe
    {
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
                return path2 ?? "";
            if (string.IsNullOrEmpty(path2))
                return path1;
            if (path2[0] == Path.DirectorySeparatorChar || path2[0] == Path.AltDirectorySeparatorChar
                || (path2.Length > 1 && path2[1] == Path.VolumeSeparatorChar))
                return path2;

            return path1.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar + path2;
        }
    }
}
