/*
 * Assigns fixed unsigned 32-bit numbers to menu commands so that they can be matched by value.
 * Most names stand for one command. A few mark the start or end of a block of consecutive numbers,
 * and those ends are computed from ID_GO_TO_WINDOW so that the blocks meet without a gap.
 */
namespace WindowsUI
{
    public enum FMMenuCmd : uint {
      ID_SLC_GET_PRODUCT_NAME          = 1,
      ID_SLC_DEVELOPER_MODE            = 2,
      ID_SHOW_WINDOW                   = 34816,
      ID_FAVORITE_FILE = 38912,
      ID_FAVORITE_HOST = 40192,
      /// <summary>
      /// Changing this value also moves both range ends that are computed from it below.
      /// </summary>
      ID_GO_TO_WINDOW = 42752,
      /// <summary>
      /// Range ends, compared with less-than: favourite hosts run from ID_FAVORITE_HOST up to the
      /// next range, and the window list takes 255 commands from ID_GO_TO_WINDOW.
      /// </summary>
      ID_FM_FILE_HOSTS_LAST = ID_GO_TO_WINDOW - 1,
      /// <summary>
      /// For example, 42752 + 255 is 43007, so window commands run from 42752 to 43006.
      /// </summary>
      ID_FM_WINDOW_LAST = ID_GO_TO_WINDOW + 255,
      ID_FM_APPLICATION_PREFS = 49153,
      ID_FM_NETWORK_OPEN = 49222,
      ID_FM_RECOVER = 49223,
      ID_DESIGN_DEBUG_SCRIPTS = 49260,
      ID_FM_SHARING_XDBC = 49287,
      ID_FM_REGISTER_NOW = 49288,
      ID_FM_BROWSER_SETTINGS = 49293,
      /// <summary>
      /// Values are not declared in numeric order, since 49272 comes before 49287, so look names up
      /// by value.
      /// </summary>
      ID_FM_DEV_UTILITIES                            = 49272,
      ID_FM_DOWNLOADS_UPDATES = 49289,
      ID_FM_KEYBOARD_COMMANDS = 49290,
      ID_FM_SHARING_FM_NET = 49291,
      ID_FM_DATA_VIEWER = 49297,
      ID_DEBUG_PAUSE_ON_ERROR = 49308,
      ID_HELP_GETTING_STARTED = 49311,
      ID_HELP_DOCS_FORUM = 49312,
      ID_HELP_DOCS_MOREDOCS = 49316,
      ID_HELP_SEND_FEEDBACK = 49317,
      ID_DEBUG_TOGGLE_TRIGGERS = 49318,
      ID_FM_FILE_NEW                             = 57600,
      ID_FM_CLEAR_RECENT_FILES = 49332,
      ID_FM_FILE_MRU_FIRST = 49333,
      ID_FILE_OPEN                       = 57601,
      ID_FILE_CLOSE                      = 57602,
      ID_FM_CONSULTANTS_AND_SOLUTIONS = 49366,
      ID_FM_SERVICE_AND_SUPPORT = 49367,
      ID_BUY_FILEMAKER_PRO = 49368,
      ID_FM_EDIT_MY_APPS = 49370,
      ID_FM_SHOW_RECENT_FILES = 49371,
      ID_FM_SIGN_INTO_FMID = 49381,
      ID_FM_SIGN_OUT_FMID = 49382,
      ID_FM_SHARING_SERVER_UPLOAD_INTERNAL = 49415,
      ID_FM_GO_TO_TOOLS_MARKETPLACE = 49416,
      ID_FM_WEB_HELP = 50268,
      ID_FM_MINIMIZE_WINDOW = 50279,
      ID_FM_BRING_ALL_WINDOWS_TO_FRONT = 50280,
      ID_WINDOW_CASCADE               = 57650,
      ID_WINDOW_TILE_HORZ             = 57651,
      ID_WINDOW_TILE_VERT             = 57652,
      ID_APP_ABOUT                    = 57664,
      ID_APP_EXIT                     = 57665,
      ID_HELP                         = 57670,

      /// <summary>
      /// Declared last but numerically right after ID_DEBUG_TOGGLE_TRIGGERS; no two names share a
      /// value.
      /// </summary>
      ID_FM_QUICK_OPEN_ACTIVATE = 49319
    }
}
