using System.IO;
namespace ApplicationsCenter
{
    /// <summary>
    /// Copies a feature's folder into SharePoint's FEATURES folder for DeployManager.
    /// </summary>
    public static class DirectorCopyClass
    {
        /// <summary>
        /// Creates destDirName when missing and copies every file of sourceDirName into it. With
        /// copySubDirs every subfolder is copied the same way, recursively. A missing source
        /// throws DirectoryNotFoundException before anything is created.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();
            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                file.CopyTo(Path.Combine(destDirName, file.Name));
            }
            if (copySubDirs)
            {
                foreach (DirectoryInfo subDirectory in subDirectories)
                {
                    DirectoryCopy(subDirectory.FullName, Path.Combine(destDirName, subDirectory.Name), copySubDirs);
                }
            }
        }
    }
}
