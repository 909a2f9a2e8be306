/*
 * Declares the operations a hosts view needs: counting, loading, adding, editing and deleting
 * favorite hosts keyed by an int, stepping through hosts and LDAP hosts, logging in to a server,
 * and reading file details. Most lookups hand back their data through ref parameters rather than
 * return values, so callers pass in initialized variables that the implementation may overwrite.
 * Failures are read separately as an int code or a string.
 */
using System;

namespace WindowsUI
{
    public interface IHostsViewManagedModelWrapper
    {
        int CountOfFavoriteHosts();
        /// <summary>
        /// Returns the favorite's key through a ref int, the same kind of value that
        /// DeleteFavoriteHost and EditFavoriteHost take.
        /// </summary>
        void LoadFavoriteHostInfo(int inIndex, ref string displayName, ref string hostName, ref string fileNames, ref string portAddress, ref bool requiresHostData, ref int key);
        /// <summary>
        /// Returns a bool alongside the ref outputs, so callers can check it before using the
        /// filled-in values.
        /// </summary>
        bool GetNextHost(ref string displayName, ref string hostName, ref string fileNames, ref string ipAddress, ref bool requiresHostData);
        void InitalizeHostFiles(string displayName, string hostName, string fileNames, string portAddress, bool requiresHostData, bool temporarilyTrustHost, bool allowNonSSL);
        int GetLastError();
        int NumberOfHostFiles();
        bool ServerLogin(string ipAddress, int loginAttempts);
        void DeleteFavoriteHost(int key);
        void AddFavoriteHostWithoutDialog(string displayName, string hostName, string fileNames, string portAddress, ref int key);
        bool AddFavoriteHost(ref string displayName, ref string hostName, ref string fileNames, ref string portAddress, ref bool localRequiresHostData, ref int key);
        bool SpecifyLDAP();
        int GetLDAPHostCount();
        void LoadLDAPHost(int x, ref string displayName, ref string hostName, ref string fileNames, ref string portAddress);
        void EditFavoriteHost(ref string displayName, ref string hostName, ref string fileNames, ref string portAddress, ref bool requiestHostData, int key);
        bool DoNetworkFilePath(string ipAddress, string fileName);
        void FileInfo(uint x, ref string fileName, ref string filePath, ref string largeThumbnailPath, ref string miniThumbnailPath, ref bool isFavorite);
        IRegistryHelperManagedModel GetRegistryHelper();
        void ResetDBAuthInfo();
        string GetLastErrorString();
        /// <summary>
        /// Takes an int error code, such as one returned by GetLastError.
        /// </summary>
        bool IsConnectionEncryptionError(int err);
        bool IsFavorite(string filePath);
        void WriteThumbnailToCache(byte[] image, Int64 imageSize, string filepath, bool largeIcon);
        bool ConfirmConnection(ref bool temporarilyTrustHost, ref bool allowNonSSL);
    }
}
