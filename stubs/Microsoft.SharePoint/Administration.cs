// Stand-in for the SharePoint server object model (Microsoft.SharePoint.Administration). The farm
// keeps its state in the Farm folder under the program's base directory and does its work at once,
// so no timer job is ever pending.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        internal readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Farm");

        public SPFarm()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "Solutions"));
            Directory.CreateDirectory(Path.Combine(Folder, "Deployed"));
        }

        public static SPFarm Local
        {
            get { return new SPFarm(); }
        }

        public List<SPAlternateUrlCollection> AlternateUrlCollections
        {
            get { return new List<SPAlternateUrlCollection> { new SPAlternateUrlCollection { new SPAlternateUrl(SPWebApplication.Local.Url) } }; }
        }

        public SPSolutionCollection Solutions
        {
            get { return new SPSolutionCollection(Folder); }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return new SPFeatureDefinitionCollection(Folder); }
        }
    }

    public class SPAlternateUrlCollection : Collection<SPAlternateUrl>
    {
    }

    public class SPAlternateUrl
    {
        internal SPAlternateUrl(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    /// <summary>
    /// The farm's one web application, http://localhost/ on this machine.
    /// </summary>
    public class SPWebApplication
    {
        internal static readonly SPWebApplication Local = new SPWebApplication();

        internal readonly Uri Url = new Uri("http://localhost/");

        private SPWebApplication()
        {
        }
    }

    /// <summary>
    /// Each file in Farm/Solutions is one stored solution.
    /// </summary>
    public class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly string _farmFolder;

        internal SPSolutionCollection(string farmFolder)
        {
            _farmFolder = farmFolder;
        }

        public int Count
        {
            get { return Directory.GetFiles(Path.Combine(_farmFolder, "Solutions")).Length; }
        }

        /// <summary>
        /// Stored names are lower case, so the lookup ignores the case of name. Null when no such
        /// solution is stored.
        /// </summary>
        public SPSolution this[string name]
        {
            get
            {
                SPSolution solution = new SPSolution(_farmFolder, name.ToLower());
                return File.Exists(solution.SolutionFile.Path) ? solution : null;
            }
        }

        /// <summary>
        /// Stores a copy of the file under its file name in lower case.
        /// </summary>
        public SPSolution Add(string path)
        {
            SPSolution solution = new SPSolution(_farmFolder, Path.GetFileName(path).ToLower());
            File.Copy(path, solution.SolutionFile.Path);
            return solution;
        }

        public IEnumerator<SPSolution> GetEnumerator()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(_farmFolder, "Solutions")))
            {
                yield return new SPSolution(_farmFolder, Path.GetFileName(file));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A stored solution. An empty file of the same name in Farm/Deployed marks it deployed.
    /// </summary>
    public class SPSolution
    {
        private readonly string _marker;

        internal SPSolution(string farmFolder, string name)
        {
            Name = name;
            SolutionFile = new SPPersistedFile(Path.Combine(farmFolder, "Solutions", name));
            _marker = Path.Combine(farmFolder, "Deployed", name);
        }

        public string Name { get; private set; }

        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Derived from the name, so it is the same at every run.
        /// </summary>
        public Guid SolutionId
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Name)));
                }
            }
        }

        public SPPersistedFile SolutionFile { get; private set; }

        public bool Deployed
        {
            get { return File.Exists(_marker); }
        }

        public bool JobExists
        {
            get { return false; }
        }

        public Collection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                Collection<SPWebApplication> webApplications = new Collection<SPWebApplication>();
                if (Deployed)
                {
                    webApplications.Add(SPWebApplication.Local);
                }
                return webApplications;
            }
        }

        public void Deploy(DateTime jobTime, bool globalInstallWPPackDlls, bool force)
        {
            File.WriteAllText(_marker, string.Empty);
        }

        public void Deploy(DateTime jobTime, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            Deploy(jobTime, globalInstallWPPackDlls, force);
        }

        public void Retract(DateTime jobTime)
        {
            File.Delete(_marker);
        }

        public void Retract(DateTime jobTime, Collection<SPWebApplication> webApplications)
        {
            Retract(jobTime);
        }

        public void Delete()
        {
            File.Delete(SolutionFile.Path);
            File.Delete(_marker);
        }
    }

    public class SPPersistedFile
    {
        internal readonly string Path;

        internal SPPersistedFile(string path)
        {
            Path = path;
        }

        public void SaveAs(string path)
        {
            File.Copy(Path, path, true);
        }
    }

    /// <summary>
    /// Registers a feature by appending its path and solution id to Farm/Features.txt.
    /// </summary>
    public class SPFeatureDefinitionCollection
    {
        private readonly string _farmFolder;

        internal SPFeatureDefinitionCollection(string farmFolder)
        {
            _farmFolder = farmFolder;
        }

        public void Add(string featurePath, Guid solutionId, bool force)
        {
            File.AppendAllText(Path.Combine(_farmFolder, "Features.txt"), featurePath + "\t" + solutionId + Environment.NewLine);
        }
    }
}
