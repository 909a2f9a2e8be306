/*
 * Holds the data for one add-on: its identifiers, display text, file and resource names, raw icon
 * bytes, and the width and height it uses when dragged. Every field is public and writable, and
 * every string starts as null.
 */
namespace WindowsUI.Addon
{
    public class AddonInfo
    {
        public string mAddonID = null;
        public string mSourceID = null;
        public string mCategory = null;
        public string mName = null;
        public string mDescription = null;
        public string mSourcePath = null;
        public string mFileName = null;
        public string mIconName = null;
        public string mPreviewImg = null;
        public byte[] mIcon;
        public string mCopyrightStr = null;
        public string mUrlStr = null;
        public string mScriptListNames = null;
        public string mLayoutListNames = null;
        public string mTableListNames = null;
        public bool mRequireRelationship;
        public float mDragWidth;
        public float mDragHeight;
    }
}
