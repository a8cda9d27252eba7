/*
 * Writes a byte array to a file through PCLStorage. It first creates the named subfolder under the
 * given root, or under local storage when no root is given, if that subfolder is missing.
 */
using System.IO;
using System.Threading.Tasks;
using PCLStorage;

namespace BellaNo.Util
{
    public static class FileOperation
    {
        public static async Task SaveImage(this byte[] image, string fileName, string childPath, IFolder rootFolder = null)
        {
            //create folder if new file 
            IFolder folder = rootFolder ?? FileSystem.Current.LocalStorage;

            // childPath must not be null, because Trim is called on it. An empty or blank value
            // writes the file into the root folder itself.
            if (!string.IsNullOrEmpty(childPath.Trim()))
            {
                ExistenceCheckResult existence = await folder.CheckExistsAsync(childPath);

                if (existence == ExistenceCheckResult.NotFound)
                    await folder.CreateFolderAsync(childPath, CreationCollisionOption.ReplaceExisting);
            }

            IFolder subFolder = string.IsNullOrEmpty(childPath.Trim()) ? folder : await folder.GetFolderAsync(childPath);
            // ReplaceExisting overwrites a file of the same name. The using block disposes the
            // stream after the whole array is written.
            IFile file = await subFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                stream.Write(image, 0, image.Length);
            }
        }
    }
}
