using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using at2.DotNet;
using at2.Update.Implementations;
using at2.Update.Interfaces;

namespace at2.Update
{
    /// <summary>
    /// A version: its name, where it is downloaded from, and the folder it is installed in.
    /// </summary>
    public class Version_UriAndPath
    {
        public string Name { get; set; }
        public Uri Uri { get; set; }
        public string Path { get; set; }
    }

    public class OperationState
    {
        public OperationState(string pName, double pCompletion)
        {
            Name = pName;
            Completion = pCompletion;
        }

        public string Name { get; set; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double Completion { get; set; }
    }

    public static class ProposedUsage
    {
        public static class ProposedUpdaterCreation00
        {
            /// <summary>
            /// An updater of this program: installed is its product version in its own folder.
            /// </summary>
            public static Updater<Version_UriAndPath> Create(HttpClient pClient, Uri pFeed, IUpdateStrategy<Version_UriAndPath> pStrategy)
            {
                Version_UriAndPath lInstalled = new Version_UriAndPath
                {
                    Name = AssemblyExtensions.GetApplicationInfo()?.ProductVersion ?? "",
                    Path = AppContext.BaseDirectory
                };
                return new Updater<Version_UriAndPath>(pClient, pFeed, pStrategy, lInstalled);
            }
        }
    }
}

namespace at2.Update.Interfaces
{
    public interface IUpdateStrategy<T>
    {
        Task<bool> CheckIsUpdateNeededAsync(T pFrom, T pTo);
    }

    public interface IUpdater<T>
    {
        Task UpdateAsync(T pTarget, IProgress<OperationState> pProgress);
    }
}

namespace at2.Update.Implementations
{
    /// <summary>
    /// Updates from a feed: a text with one "name uri" line per version, newest last (relative URIs count from
    /// the feed). A version is a zip of the program's files, unpacked over the installed folder; files it
    /// replaces are moved aside as *.old first, so files in use can be replaced.
    /// </summary>
    public class Updater<T> : IUpdater<T> where T : Version_UriAndPath, new()
    {
        readonly HttpClient _Client;
        readonly Uri _Feed;
        readonly IUpdateStrategy<T> _Strategy;

        public Updater(HttpClient pClient, Uri pFeed, IUpdateStrategy<T> pStrategy, T pInstalled)
        {
            _Client = pClient;
            _Feed = pFeed;
            _Strategy = pStrategy;
            Installed = pInstalled;
        }

        public T Installed { get; }

        /// <summary>
        /// The newest version of the feed when the strategy wants it, else null.
        /// </summary>
        public async Task<T> DetermineTargetVersionAsync(IProgress<OperationState> pProgress)
        {
            pProgress?.Report(new OperationState("Checking for updates", 0));
            string lFeed = await _Client.GetStringAsync(_Feed);
            string[] lLast = lFeed.Split('\n').Select(p => p.Trim()).LastOrDefault(p => p.Length > 0)
                                  ?.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            T lLatest = lLast?.Length == 2 ? new T { Name = lLast[0], Uri = new Uri(_Feed, lLast[1]) } : null;
            bool lNeeded = lLatest != null && await _Strategy.CheckIsUpdateNeededAsync(Installed, lLatest);
            pProgress?.Report(new OperationState("Checking for updates", 1));
            return lNeeded ? lLatest : null;
        }

        public async Task UpdateAsync(T pTarget, IProgress<OperationState> pProgress)
        {
            string lZip = System.IO.Path.GetTempFileName();
            using (HttpResponseMessage lResponse = await _Client.GetAsync(pTarget.Uri, HttpCompletionOption.ResponseHeadersRead))
            {
                lResponse.EnsureSuccessStatusCode();
                long lLength = lResponse.Content.Headers.ContentLength ?? 0;
                using Stream lSource = await lResponse.Content.ReadAsStreamAsync();
                using FileStream lTarget = File.Create(lZip);
                byte[] lBuffer = new byte[81920];
                long lDone = 0;
                int lRead;
                while ((lRead = await lSource.ReadAsync(lBuffer)) > 0)
                {
                    await lTarget.WriteAsync(lBuffer.AsMemory(0, lRead));
                    lDone += lRead;
                    pProgress?.Report(new OperationState("Downloading " + pTarget.Name, lLength > 0 ? 0.9 * lDone / lLength : 0));
                }
            }

            pProgress?.Report(new OperationState("Installing " + pTarget.Name, 0.9));
            using (ZipArchive lArchive = ZipFile.OpenRead(lZip))
                foreach (ZipArchiveEntry lEntry in lArchive.Entries.Where(p => p.Name.Length > 0))
                {
                    string lPath = System.IO.Path.Combine(Installed.Path, lEntry.FullName);
                    if (File.Exists(lPath))
                        File.Move(lPath, lPath + ".old", true);
                }
            ZipFile.ExtractToDirectory(lZip, Installed.Path, true);
            File.Delete(lZip);
            pTarget.Path = Installed.Path;
            pProgress?.Report(new OperationState("Installed " + pTarget.Name, 1));
        }
    }
}
