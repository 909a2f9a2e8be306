namespace WindowsUI
{
    /// <summary>
    /// What a template tile does when chosen (CustomAppInfo.actionType). CreateNew builds the
    /// file from a starter solution and uses its bundled images (action type 4 in TileView).
    /// </summary>
    public enum ActionType : uint
    {
        kActionTypeCreateCopy = 1,
        kActionTypeUpdateFromTemplate = 2,
        kActionTypeOpenMarketPlaceURL = 3,
        kActionTypeCreateNew = 4
    }
}
