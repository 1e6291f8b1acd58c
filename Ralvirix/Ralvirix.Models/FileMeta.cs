/*
 * Describes a file by a path from which the absolute path, file name, extension and bare name are
 * derived whenever Path changes. Equality and hashing use the absolute path. Copy duplicates the
 * file on disk and returns a clone pointing at the target, and it reports failures through
 * DealMessageError instead of throwing them.
 */
using at2.DotNet;
using System;
using System.IO;
using System.Runtime.Serialization;
using static at2.DotNet.ExceptionErrorHandling;

namespace Ralvirix.Models
{
    /// <summary>
    /// Data object containing information about a file
    /// </summary>
    [DataContract]
    public class FileMeta : ModelValidatableBase
    {
        protected FileMeta(FileMeta pOrig) { }
        public FileMeta() { }
        public FileMeta(string pPath) { Path = pPath; }

        private string _Path = "";
        [DataMember(Name = "path")]
        public string Path
        {
            get { return _Path; }
            set
            {
                // Derived values refresh only when SetProperty reports a change; for "scans/a.stl"
                // they become "a.stl", the full path, "stl" without its dot, and "a".
                if (SetProperty(ref _Path, value))
                {
                    FileName = System.IO.Path.GetFileName(_Path);
                    // Relative paths resolve against the process's current directory, so the same
                    // Path can yield different absolute paths over time.
                    PathAbsolute = System.IO.Path.GetFullPath(_Path);
                    Extension = System.IO.Path.GetExtension(_Path).TrimStart('.');
                    FileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(_Path);
                }
            }
        }
        // GetFullPath will accept relative path input and return an absolutized full path
        private string _PathAbsolute;
        public string PathAbsolute { get => _PathAbsolute; protected set => SetProperty(ref _PathAbsolute, value); }

        private string _FileName;
        public string FileName { get => _FileName; protected set => SetProperty(ref _FileName, value); }

        private string _Extension;
        public string Extension { get => _Extension; protected set => SetProperty(ref _Extension, value); }

        private string _FileNameWithoutExtension;
        public string FileNameWithoutExtension { get => _FileNameWithoutExtension; protected set => SetProperty(ref _FileNameWithoutExtension, value); }

        public FileMeta Copy(string pTargetPath, bool pOverwrite)
        {
            try
            {
                File.Copy(PathAbsolute, pTargetPath, pOverwrite);
                // Clone is virtual so that subclasses can carry their own state. The base copy
                // constructor copies nothing, so the target's values come from assigning Path.
                FileMeta vTargetMeta = this.Clone();
                vTargetMeta.Path = pTargetPath;
                return vTargetMeta;
            }
            catch (Exception e)
            {
                DealMessageError(e);
            }
            return null;
        }

        protected virtual FileMeta Clone()
        {
            return new FileMeta(this);
        }

        public override bool Equals(object obj)
        {
            // Two relative paths that resolve to the same absolute path compare equal, which
            // matches GetHashCode.
            return Equals((obj as FileMeta)?.PathAbsolute, PathAbsolute);
        }

        public override int GetHashCode()
        {
            return PathAbsolute?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
