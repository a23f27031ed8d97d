/*
 * Checks that DirectoryCopy with copySubDirs set reproduces a feature folder's top file and a file
 * one subfolder down, with the same text, under a new FEATURES path.
 */
using System;
using System.IO;
using Xunit;
namespace ApplicationsCenter.Tests
{
    public class DirectorCopyClassTests
    {
        [Fact]
        public void DirectoryCopy_CopiesFeatureFolderWithSubfolders()
        {
            // A fresh Guid root keeps runs apart, so CopyTo, which does not overwrite, finds no
            // old files.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string source = Path.Combine(root, "MyFeature");
            string destination = Path.Combine(root, "FEATURES", "MyFeature");
            Directory.CreateDirectory(Path.Combine(source, "Elements"));
            File.WriteAllText(Path.Combine(source, "feature.xml"), "<Feature AlwaysForceInstall='TRUE' />");
            File.WriteAllText(Path.Combine(source, "Elements", "elements.xml"), "<Elements />");
            try
            {
                // FEATURES does not exist yet; DirectoryCopy creates the whole destination path.
                DirectorCopyClass.DirectoryCopy(source, destination, true);

                Assert.Equal("<Feature AlwaysForceInstall='TRUE' />", File.ReadAllText(Path.Combine(destination, "feature.xml")));
                Assert.Equal("<Elements />", File.ReadAllText(Path.Combine(destination, "Elements", "elements.xml")));
            }
            finally
            {
                // Runs even when an assertion fails.
                Directory.Delete(root, true);
            }
        }
    }
}
