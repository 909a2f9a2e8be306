/*
 * Declares team and file listing for a signed-in account. Teams are addressed by uint index, and
 * files are read one at a time per team through five ref strings. Sign-in, sign-out and file-load
 * results arrive through callbacks registered with System.Action delegates.
 */
using System;

namespace WindowsUI
{
    public interface ISignInManagedModelWrapper
    {
    bool  InitializeTeams();

    string[] Teams();
    string[] FilesForTeams();
    int DefaultSelectedTeam(); // which team should be opened by default
    /// <summary>
    /// DefaultSelectedTeam returns int while SelectTeam takes uint, so a value must be cast, and a
    /// negative one does not fit.
    /// </summary>
    void SelectTeam(uint index);
    uint GetNumberOfFilesForTeam(uint index);

    bool IsLoggedIntoFMID();
    string GetFMID();
    uint GetNumberOfTeams();
    void SetSearchString(string searchString);
    string GetSearchString();

    void AddFavorites(string[] favoritesToAdd);
    void SignIntoFMID();
    void SignOutOfFMID();

    /// <summary>
    /// Each file's details are returned through five ref strings for a team index and a file index.
    /// </summary>
    void GetFileInfoAtIndexForTeam(uint teamIndex, uint fileIndex, ref string fileName,
            ref string serverName, ref string serverPath, ref string largeThumbnailPath,
            ref string smallThumbnailPath);

    string GetFMIDUserName();
    /// <summary>
    /// The notification count is an unsigned 64-bit value.
    /// </summary>
    UInt64 GetUserNotificationCount();

    void SetSignOutCallback(System.Action<bool> callback);
    void SetSignInCallback(System.Action<bool> callback);
    void SetLoadFilesCallback(System.Action<uint> callback);
    string GetProfileURL();
    string GetNotificationURL();
    }
}
