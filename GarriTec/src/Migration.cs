/*
 * Copies leftover data from the program's earlier name into the current locations. CopyOldFile
 * handles one file at a time and does nothing if the new file already exists or no old copy is
 * found. CopyOldPrefs copies the old PlayerPrefs registry tree into the current one, only on
 * Windows. Afterwards it sets a "tt.migrated" flag, so it runs only once. The two methods share no
 * state and can be called in any order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace GarriTec
{
    /// <summary>
    /// Разовый перенос наследия (Taskbar Town): файлы из старой папки и PlayerPrefs
    /// из старого ключа реестра.
    /// </summary>
    public static class Migration
    {
        /// <summary>
        /// Used twice in the old file path, as both the folder and its subfolder.
        /// </summary>
        private const string OldName = "Taskbar Town";

        /// <summary>
        /// Win32 registry calls return 0 on success and a nonzero error code otherwise, which is
        /// why every result is compared with 0.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegOpenKeyEx(nuint hKey, string subKey, int dwOptions, int samDesired, out nuint phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCreateKey(nuint hKey, string subKey, out nuint phkResult);
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCopyTree(nuint hKeySrc, string subKey, nuint hKeyDest);
        [DllImport("advapi32.dll")]
        static extern int RegCloseKey(nuint hKey);

        /// <summary>
        /// The standard Win32 KEY_READ access mask, so the old key is opened read-only.
        /// </summary>
        const int KEY_READ = 0x20019;

        public static void CopyOldFile(string newPath)
        {
            try
            {
                // An existing new file is never overwritten, so repeat calls are harmless.
                if (File.Exists(newPath)) return;
                var appData = Directory.GetParent(Application.persistentDataPath)?.Parent?.FullName;
                if (appData == null) return;
                var oldPath = Path.Combine(appData, OldName, OldName, Path.GetFileName(newPath));
                if (!File.Exists(oldPath)) return;
                Directory.CreateDirectory(Path.GetDirectoryName(newPath));
                File.Copy(oldPath, newPath);
                Debug.Log("Migration: перенесён " + Path.GetFileName(newPath));
            }
            catch (IOException e)
            {
                Debug.LogWarning("Migration: не удалось перенести файл: " + e.Message);
            }
        }

        public static void CopyOldPrefs()
        {
            // GetInt returns 0 when the key is missing, so a fresh install goes on to the copy.
            if (PlayerPrefs.GetInt("tt.migrated") == 1) return;

            // The predefined HKEY_CURRENT_USER handle, the hive where Unity's Windows player keeps
            // PlayerPrefs.
            nuint hkcu = new UIntPtr(0x80000001);
            nuint srcKey;
            // The registry exists only in the Windows player.
            if (StripWindow.IsNative && RegOpenKeyEx(hkcu, @"Software\Taskbar Town\Taskbar Town", 0, KEY_READ, out srcKey) == 0)
            {
                nuint dstKey;
                // RegCreateKey opens the key for this company/product or creates it if it is
                // missing.
                if (RegCreateKey(hkcu, @"Software\" + Application.companyName + @"\" + Application.productName, out dstKey) == 0)
                {
                    // A null subKey copies every value and subkey under srcKey into dstKey.
                    var rc = RegCopyTree(srcKey, null, dstKey);
                    if (rc != 0)
                        Debug.LogWarning("Migration: RegCopyTree вернул " + rc);
                    // Each handle is closed only on the branch where it was opened.
                    RegCloseKey(dstKey);
                }
                RegCloseKey(srcKey);
            }

            // The flag is set even when the old key was missing or the copy failed, so the
            // registry is checked only once.
            PlayerPrefs.SetInt("tt.migrated", 1);
            PlayerPrefs.Save();
        }
    }
}
