/*
 * Keeps a process-wide list of download cache entries, each tying a download link to a local file
 * path and a version, and mirrors that list in per-user registry subkeys named by entry id.
 * initialize must run first to load the existing subkeys. getInfo then looks up a link ignoring
 * case: for an existing entry it checks that the file can be opened for writing and recreates it
 * if not, and otherwise it creates a new entry. createFile and save write the empty file and the
 * registry record, and remove deletes both and drops the entry from the list.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstallerLogic
{
    /// <summary>
    /// Singleton: list of downloaded packages
    /// </summary>
    class DownloadInfo
    {
        internal string Id { get; private set; }
        internal string Link { get; private set; }
        internal VersionWrap Version { get; private set; }
        internal string Path { get; private set; }

        /// <summary>
        /// Filled by initialize and createInfo, and emptied one entry at a time by remove.
        /// </summary>
        static private List<DownloadInfo> _infos = new List<DownloadInfo>(); 

        /// <summary>
        /// Must be called on start - this class is singletone
        /// </summary>
        internal static void initialize()
        {
            RegistryKey rootKey = null;
            try
            {
                rootKey = getRootKey();
                if(rootKey == null)
                    return;

                var subKeys = rootKey.GetSubKeyNames();
                foreach(var id in subKeys)
                {
                    RegistryKey subKey = null;
                    try
                    {
                        // A subkey that fails to read is logged and skipped, so one bad record
                        // does not stop the rest from loading.
                        subKey = rootKey.OpenSubKey(id);
                        var info = new DownloadInfo() {
                            Id = id,
                            Link = subKey.GetValue("link") as string,
                            Path = subKey.GetValue("path") as string,
                            Version = VersionWrap.fromString(subKey.GetValue("version") as string)

                        };
                        _infos.Add(info);
                    }
                    catch(Exception ex)
                    {
                        Logging.Log(string.Format("Failed to read info {0}", ex));
                    }
                    finally
                    {
                        if(subKey != null)
                            subKey.Dispose();
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("Failed to read download's info {0}", ex));
            }
            finally
            {
                if(rootKey != null)
                    rootKey.Dispose();
            }
        }
        internal static RegistryKey getRootKey()
        {
            try
            {
                // CreateSubKey opens the key and creates it if it is missing; the caller owns the
                // returned key and must dispose it. On failure this logs and returns null.
                return Registry.CurrentUser.CreateSubKey(ProductResources.RegistrySettingsCommon + '\\' + ProductResources.ApplicationId);
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("Failed to create root for download's infos {0}", ex));
                return null;
            }
        }
        internal static DownloadInfo[] getAll()
        {
            return _infos.ToArray();
        }
        internal static DownloadInfo getInfo(string link)
        {
            var lowerLink = link.ToLower();
            // Both sides are lowered, so links that differ only in case share one entry.
            var info = _infos.FirstOrDefault(x => x.Link.ToLower() == lowerLink);
            if(info == null)
            {
                info = createInfo(link);
            }
            else
            {
                info.validate();
            }
            
            return info;
        }

        private bool validate()
        {
            // Check file accessibility
            if(checkFile())
                return true;

            // Rebuild file if failed
            createFile();
            return true;
        }
        private bool checkFile()
        {
            try
            {
                // File.OpenWrite creates a missing file and fails if the path is locked, read-only
                // or its folder is gone; any such failure returns false, so validate recreates the
                // file.
                using(var f = File.OpenWrite(Path))
                {
                    f.Close();
                    return true;
                }
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("Validation check failed: {0}", ex));
            }
            return false;
        }
        private static DownloadInfo createInfo(string link)
        {
            // The id is the MD5 of the lowered link, so it stays the same for a given link and
            // serves as both the registry subkey name and the fallback folder name.
            var info = new DownloadInfo() {
                Id = Utils.getMd5(link.ToLower()),
                Link = link
            };
            info.createFile();
            _infos.Add(info);
            return info;
        }
        private void createFile()
        {
            // The file is created in the current directory under the link's last path segment; when
            // another entry's file has that name, in a folder named by this Id, so that file is kept.
            var filename = System.IO.Path.GetFileName(Link);

            // The version comes from the file name alone and replaces whatever was read from the
            // registry.
            Version = Utils.versionFromFilename(filename);
            if(_infos.Any(x => x != this && string.Equals(x.Path, System.IO.Path.GetFullPath(filename), StringComparison.OrdinalIgnoreCase)))
                filename = System.IO.Path.Combine(Directory.CreateDirectory(Id).FullName, filename);

            // File.Create empties any existing file of that name; Path is taken from the opened
            // stream so that it names the file actually created.
            using(var f = File.Create(filename))
            {
                Path = f.Name;
                f.Close(); 
            }
            save();
        }
        private void save()
        {
            RegistryKey rootKey = null;
            try
            {
                rootKey = getRootKey();
                // Values are written under a subkey named by Id, the same layout that initialize
                // reads back.
                using(var subKey = rootKey.CreateSubKey(Id))
                {
                    subKey.SetValue("link", Link);
                    subKey.SetValue("path", Path);
                    subKey.SetValue("Version", Version.ToString());
                }
            }
            catch(Exception ex)
            {
                Logging.Log(string.Format("Failed to save download info {0}", ex));
            }
            finally
            {
                if(rootKey != null)
                    rootKey.Dispose();
            }
        }
        
        internal void remove()
        {
            // File
            try
            {
                // Each step is tried on its own: a failed file delete is logged, and the registry
                // key and the list entry are still removed.
                File.Delete(Path);
            }
            catch(Exception ex)
            {
                Logging.LogExt("Failed to remove cache file: " + ex.Message);
            }

            // Registry
            try
            {
                using(var rootKey = getRootKey())
                {
                    rootKey.DeleteSubKeyTree(Id);
                }
            }
            catch(Exception ex)
            {
                Logging.LogExt("Failed to remove registry key " + Id + ": " + ex.Message);
            }

            _infos.Remove(this);
        }
    }
}
