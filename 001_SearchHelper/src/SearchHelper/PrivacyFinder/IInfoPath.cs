/*
 * Defines the removable unit that privacy records hold. An InfoPath deletes a file tree, the files
 * in a folder root or a registry key named by its Pattern, while an ExecInfoPath runs a delegate
 * instead. Both start with NeedsToBeDeleted set to true; callers can change it, but Remove does
 * not read it.
 */
using System;
using Common.Win32;

namespace SearchHelper.PrivacyFinder
{
    public interface IInfoPath
    {
        string Pattern { get; }
        /// <summary>
        /// Removes information on the current info path
        /// </summary>
        void Remove();
        bool NeedsToBeDeleted { get; set; }
    }

    public abstract class BaseInfoPath : IInfoPath
    {
        /// <summary>
        /// Defaults to true, so every new path starts marked for deletion.
        /// </summary>
        private bool needsToBeDeleted = true;

        protected BaseInfoPath()
        {}

        public bool NeedsToBeDeleted
        {
            get { return needsToBeDeleted; }
            set { needsToBeDeleted = value; }
        }

        /// <summary>
        /// Declared with a setter so that InfoPath can store the pattern it is given; ExecInfoPath
        /// overrides it with a setter that ignores the value.
        /// </summary>
        public abstract string Pattern { get; set; }
        public abstract void Remove();
    }

    public class InfoPath : BaseInfoPath
    {
        public InfoPath(InfoPathType type, string pattern)
        {
            Type = type;
            Pattern = pattern;
        }

        public InfoPathType Type { get; set; }

        public override string Pattern { get; set; }

        /// <summary>
        /// Dispatches on Type to the matching RemovingHelper call; any other Type value makes
        /// Remove do nothing.
        /// </summary>
        public override void Remove()
        {
            if (Type == InfoPathType.FileRecursive) // FileRecursive;
            { RemovingHelper.DeleteFile(Pattern); }
            else if (Type == InfoPathType.FileDirect) // FileDirect: remove files in root directory of Pattern;
            { RemovingHelper.DeleteFileInRoot(Pattern); }
            else if (Type == InfoPathType.Registry)
            { RemovingHelper.DeleteRegKey(Pattern); }
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, Value: {1}", Type, Pattern);
        }
    }

    public class ExecInfoPath : BaseInfoPath
    {
        public ExecInfoPath(ExecInfoPathAction action)
        {
            RemoveAction = action;
        }

        /// <summary>
        /// An ExecInfoPath has no pattern: the getter always returns null and the setter discards
        /// its value, so code that reads Pattern must handle null.
        /// </summary>
        public override string Pattern
        {
            get { return null; }
            set {  }
        }

        public ExecInfoPathAction RemoveAction { get; set; }

        public override void Remove()
        {
            // A null action makes Remove a no-op instead of throwing.
            if(RemoveAction != null)
            {
                RemoveAction();
            }
        }

        public override string ToString()
        {
            return "Exec Action";
        }
    }
}
