// Stand-in for PCLStorage (not served here): a small working replacement on System.IO,
// with only the members that BellaNo.Util.FileOperation.SaveImage calls.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    /// <summary>
    /// Only ReplaceExisting is defined here, unlike PCLStorage, which also has GenerateUniqueName,
    /// FailIfExists and OpenIfExists; both create methods ignore the option and always replace.
    /// </summary>
    public enum CreationCollisionOption { ReplaceExisting }

    /// <summary>
    /// Only ReadAndWrite is defined here, unlike PCLStorage, which also has Read; OpenAsync ignores
    /// its argument and always opens for reading and writing.
    /// </summary>
    public enum FileAccess { ReadAndWrite }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }

    class DesktopFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new FileSystemFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
    }

    class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path) { Path = path; }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                : File.Exists(path) ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            string path = System.IO.Path.Combine(Path, desiredName);
            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }
    }

    class FileSystemFile : IFile
    {
        readonly string path;

        public FileSystemFile(string path) { this.path = path; }

        public Task<Stream> OpenAsync(FileAccess fileAccess)
        {
            return Task.FromResult<Stream>(new FileStream(path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }
    }
}
