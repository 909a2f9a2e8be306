/*
 * Declares the model for choosing a team and then a workflow from two indexed lists. Each list has
 * a count, a validity check, a selection getter and setter, and a name getter. Query progress is
 * reported through IsQueryActive and the two query-finished calls.
 */
namespace WindowsUI
{
    // 101020, Mediates.
    public interface ISelectConnectWorkflowManagedModel
    {
        string GetDialogPreamble();
        string GetWorkflowListTitle();

        int GetNumberOfTeamItems();
        bool TeamIdxIsValid(int whichIdx);
        int GetSelectedTeamIndex();
        void SetSelectedTeam(int whichIdx);
        string GetTeam(int whichIdx);

        int GetNumberOfFlowItems();
        bool RowIsValid(int whichIdx);
        int GetSelectedItemIndex();
        void SetSelectedItem(int whichIdx);
        string GetFlowName(int whichIdx);

        string GetWorkflowItemTitle();
        string GetWorkflowItemDescription();

        bool IsQueryActive();
        /// <summary>
        /// Cancels the outstanding queries, the same ones that IsQueryActive reports on.
        /// </summary>
        void CancelAllQueries();

        // Pseudo-observer methods
        void TeamsQueryFinished();
        /// <summary>
        /// This call and TeamsQueryFinished are meant to be called when the model's queries
        /// complete, rather than by the dialog.
        /// </summary>
        void WorkflowsQueryFinished();
        void Disconnect();
    };

}
