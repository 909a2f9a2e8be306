/*
 * Declares the model behind a server picker tree addressed by string key paths. Callers walk the
 * tree with GetCountOfChildrenForKey and then either KeyForChildAtIndexForKey or
 * DataForChildAtIndexForKey, which fills eleven ref values for one child. Search results, added
 * nodes, edited nodes and sign-in report back through System.Action callbacks registered here.
 * Persistent state is read and written as ints keyed by state, as strings for the last host, and
 * per organization ID for expansion.
 */
using System;

namespace WindowsUI
{
    public interface IServerPickerManagedModel
    {
    bool IsBonjourNode(string keyPath);
    bool IsFavoritesNode(string keyPath);
    bool IsFMIDNode(string keyPath);
    bool IsSignInNode(string keyPath);
    string DisplayName(string keyPath);
    string GetHostName(string keyPath);
    string GetHostAddress(string keyPath);
    string GetServerID(string keyPath);
    /// <summary>
    /// The index is a uint, so a negative index cannot be passed.
    /// </summary>
    string KeyForChildAtIndexForKey(uint index, string parentKeyPath);

    void Initialize();
    /// <summary>
    /// Returns bool and passes the new node's full key path back through the ref string.
    /// </summary>
    bool AddFavoriteHost(string displayName, string inHostAddress, ref string outFullKeyPath);
    /// <summary>
    /// Reports through the ref reloadFiles flag instead of a return value.
    /// </summary>
    void EditFavoriteHost(string displayName, string hostAddress, string key, ref bool reloadFiles);

    string NameOfOrganization(uint index);
    bool WantsLocalAndFavoriteHosts();

    void SetRequiresCreateNewInCloud(bool requiresCreateNewInCloud);
    void SetWantsLocalAndFavoriteHosts(bool wantsLocalAndFavoriteHosts);
    void SetRequiresTeamManager(bool requiresTeamManager);
    void DeleteChild(string fullKeyPath);

    uint GetCountOfChildrenForKey(string key);
    /// <summary>
    /// Every output arrives by ref, so callers must supply initialized variables for all eleven
    /// values.
    /// </summary>
    void DataForChildAtIndexForKey(uint index, string key, ref string displayName, 
            ref string hostName, ref string hostAddress, ref string toolTip,
            ref string outKey, ref bool canBeDeleted, ref bool isLeaf, 
            ref bool isSignInNode, ref uint category, ref string orgID, ref bool isSelected);
    /// <summary>
    /// The search result arrives later through the bool callback instead of a return value.
    /// </summary>
    void SetSearchString(string searchString, System.Action<bool> callBack);

    /// <summary>
    /// Organizations are counted first, and CountOfServers takes an organization index as a uint.
    /// </summary>
    uint CountOfOrganizations();
    uint CountOfServers(uint orgranizationIndex);

    void SignIn();
    /// <summary>
    /// The add callback receives a uint, and the edit callback below receives three strings.
    /// </summary>
    void SetAddNodeCallBack(System.Action<uint> callBack);
    void SetEditNodeCallBack(System.Action<string, string, string> callBack);

    /// <summary>
    /// ReadPersistentInformation takes an initial value, and WriterPersistentInformation writes an
    /// int under the same int state key.
    /// </summary>
    int ReadPersistentInformation(int state, int initialValue);
    void WriterPersistentInformation(int state, int value);
    void WriteLastHostSelected(string ipAddress);
    string ReadLastHostSelected();
    string DefaultSelectedHost();
    void WriteCategoryExpandedState(string orgID, int value);
    /// <summary>
    /// Reads pair with WriteCategoryExpandedState by organization ID, with the caller supplying an
    /// initial value.
    /// </summary>
    int ReadCategoryExpandedState(string ordID, int initialValue);
    void SetLastSelectedHost(string keyPath);
    string  LastSelectedHostName();
    bool IsLastSelectedHost(string keyPath);
    void ClearLastSelectedHost();
    bool CanBeDeleted(string keyPath);
    void SetFMIDSignInCallback(System.Action callback);
    string GetOrgID(string keyPath);
    string GetLastSelectedKeyPath();
    bool GetServerPickerExists();
    void SetServerPickerExists(bool serverPickerExists);
    }
}
