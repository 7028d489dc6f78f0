/*
 * Defines the XML-serializable description of a cleanable program. An XmlProgram holds attributes
 * and a list of XmlPath entries, and each XmlPath holds its own exclusion list of XmlNotIcludeFile
 * items. The path setters resolve values through SpecificPaths.GetFullPath unless the static
 * DontUseGetFullPath flag is set. Because that flag is shared by all instances, it has to be set
 * before deserializing to take effect. The Create and Empty helpers assign the stored path
 * directly, so paths built that way are kept as given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace SearchHelper
{
    public class XmlProgram
    { /// <summary>
        /// Не использовать SpecificPaths.GetFullPath при присваивании пути. Тем самым не резолвить слега заковыристые пути для Third Party приложений.
        /// </summary>
        public static bool DontUseGetFullPath=false;
        public XmlProgram()
        {
        }
        private List<XmlPath> _paths;
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("Type")]
        public string Type { get; set; }
        [XmlAttribute("ByDefaultEnabled")]
        public bool ByDefaultEnabled { get; set; }
        [XmlElement("CloseProgramBeforeClean")]
        public bool? CloseProgramBeforeClean { get; set; }
        [XmlAttribute("ExePath")]
        public string ExePath { get; set; }
        [XmlArray("Paths")]
        public List<XmlPath> Paths
        {
            // The list is created on first read, so callers and the serializer never see null
            // here. A null passed to the setter or to Create becomes an empty list at the next
            // read.
            get { return _paths ?? (_paths = new List<XmlPath>()); }
            set { _paths = value; }
        }
        [XmlElement("Description")]
        public string Description { get; set; }

        public static XmlProgram Create(string name, string type, string description, List<XmlPath> paths,
                                        bool byDefaultEnable, string exePath, bool? closeProgramBeforeClean)
        {
            var programElement = new XmlProgram();
            programElement.Name = name;
            programElement.Paths = paths;
            programElement.Type = type;
            programElement.Description = description;
            programElement.ByDefaultEnabled = byDefaultEnable;
            programElement.ExePath = exePath;
            programElement.CloseProgramBeforeClean = closeProgramBeforeClean;
            return programElement;
        }
        
    }
    [XmlType("Path")]
    public class XmlPath
    {
        public XmlPath() { }
        /// <summary>
        /// This constructor writes _path directly, so it skips GetFullPath. Only values assigned
        /// through the Path setter, such as those from deserialization, get resolved.
        /// </summary>
        public XmlPath(string path, string exstension, bool searchInSubDirs, List<XmlNotIcludeFile> notIncludeList, bool? toshow, string regExp)
        {
            _path = path;
            Extension = exstension;
            NotIncludeList = notIncludeList;
            SearchInSubDirectories = searchInSubDirs;
            ToShow = toshow;
            RegExp = regExp;
        }
        [XmlAttribute("Extension")]
        public string Extension { get; set; }
        [XmlElement("Show")]
        public bool? ToShow { get; set; }
        [XmlAttribute("SearchInSubDirectories")]
        public bool SearchInSubDirectories { get; set; }

        private string _regExp;

        [XmlAttribute("RegExp")] 
        public string RegExp
        {
            // A missing attribute reads as an empty string rather than null.
            get { return _regExp ?? ""; }
            set { _regExp = value; }
        }

        private string _path;

        [XmlAttribute("path")]
        public string Path
        {
            get { return _path ?? ""; }
            set
            {
                if (XmlProgram.DontUseGetFullPath)
                {
                    _path = value;
                    return;
                }
                // If GetFullPath throws, the raw value is stored instead of failing the
                // assignment.
                try
                {
                    _path = SpecificPaths.GetFullPath(value);
                }
                catch
                {
                    _path = value;
                }
            }
        }
        private List<XmlNotIcludeFile> _notIncludeList;
        [XmlArray("NotIncludeList")]
        public List<XmlNotIcludeFile> NotIncludeList
        {
            get { return _notIncludeList ?? (_notIncludeList = new List<XmlNotIcludeFile>()); }
            set { _notIncludeList = value; }
        }

        public static XmlPath Empty
        {
            get
            {
                // A new instance is built on each access. Here Path = "" goes through the setter
                // and its resolution.
                return new XmlPath() { Extension = "", Path = "", RegExp = "", SearchInSubDirectories = false };
            }
        }
        public static XmlPath Create(string path, string exstension, bool searchInSubDirs, List<XmlNotIcludeFile> notIncludeList, bool? toshow, string regExp)
        {
            // For a null or empty path, every other argument is ignored and Empty is returned.
            if (string.IsNullOrEmpty(path))
                return XmlPath.Empty;
            return new XmlPath(path, exstension, searchInSubDirs, notIncludeList, toshow, regExp);
        }
    }

    [XmlType("File")]
    public class XmlNotIcludeFile
    {
        private string _path;

        public XmlNotIcludeFile() { }
        [XmlAttribute("name")]
        public string Path
        {
            get { return _path ?? ""; }
            set
            {
                if (XmlProgram.DontUseGetFullPath)
                {
                    _path = value;
                    return;
                }
               
                // This setter has no catch, so an exception from GetFullPath propagates to whoever
                // assigns the value, including the XML serializer.
                _path = SpecificPaths.GetFullPath(value);
            }
        }
        [XmlAttribute("fullPath")]
        public bool IsFullPath { get; set; }
        [XmlAttribute("type")]
        public bool IsDirectory { get; set; }
        public static XmlNotIcludeFile Empty
        {
            get
            {
                // Writes _path directly, bypassing the setter, and marks the empty entry as both a
                // directory and a full path.
                return new XmlNotIcludeFile() {_path = "", IsDirectory = true, IsFullPath = true};
            }
        }
        public static XmlNotIcludeFile Create(string path, bool isFullPath, bool isDirectory)
        {
            if (string.IsNullOrEmpty(path))
                return XmlNotIcludeFile.Empty;
            // Stores the path as given without resolving it, unlike a value assigned through the
            // Path setter.
            return new XmlNotIcludeFile() { _path = path, IsDirectory = isDirectory, IsFullPath = isFullPath };
        }
    }
}
