namespace WindowsUI
{
    /// <summary>
    /// Panel setup contract. The active panel index is bounded by GetTotalPanelNumber().
    /// </summary>
    public interface IWPFDotControlSetupModelWrapper
    {
    int GetActivePanelIndex();
    int GetTotalPanelNumber();
    void AddPanel();
    void RemovePanel();
    void NextPanel();
    void PreviousPanel();

    // whether to show Dot panel indicator
    bool GetShowDots();
    void SetShowDots(bool show);

    // size of dot
    int GetDotSize();
    void SetDotSize(int dotSize);

    // State change gestures
    bool GetEnableGestures();
    void SetEnableGestures(bool enable);

        // close the window via the model
    void CloseWindow();
    }
}
