/*
 * Names four edges, left, top, right and bottom, valued 0 to 3 in that order.
 */
namespace WindowsUI {
    public enum Edge {
        kLeft, kTop, kRight, kBottom
    }
}
