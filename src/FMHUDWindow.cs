namespace WindowsUI
{
    /// <summary>
    /// Base of the heads-up setup windows that a HUD context shows beside the layout.
    /// </summary>
    public partial class FMHUDWindow : FMWindow
    {
        public FMHUDWindow(int id, IModelessBase model)
            : base(id, false, false, false, model)
        {
        }
    }
}
