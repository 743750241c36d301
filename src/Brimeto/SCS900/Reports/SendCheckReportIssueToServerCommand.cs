/*
 * Gathers the check point's name, code, check type, notes, photo names, fail-all flag and each
 * generic criterion's pass state from the panel task's data as "name: value" lines. It then
 * uploads them as one issue through the inspection data manager, keyed by the point name text.
 * OnStart clears the outcome fields, and OnExecute sets both from the upload result. OnCancel
 * clears only IsSuccess, so an earlier error text stays readable.
 */
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Sends the check report issue stored by the check report panel to the issue server.
    /// </summary>
    internal class SendCheckReportIssueToServerCommand : AsynchronousCommand
    {
        #region Private Members
        /// <summary>
        /// The data source for every line of the issue; the same task is also handed to the base
        /// command.
        /// </summary>
        private CheckReportPanelTask m_panelTask;
        #endregion

        #region Public Properties
        /// <summary>
        /// Whether the last upload succeeded
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// The upload's error text; empty when there is none
        /// </summary>
        public NLSmartString LastErrorMsg { get; private set; } = NLSmartString.Empty;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SendCheckReportIssueToServerCommand(CheckReportPanelTask panelTask)
            : base(panelTask)
        {
            m_panelTask = panelTask;
        }

        protected override bool OnStart()
        {
            IsSuccess = false;
            LastErrorMsg = NLSmartString.Empty;
            return true;
        }

        /// <summary>
        /// Builds the issue from the data stored at validation and uploads it
        /// </summary>
        protected override bool OnExecute()
        {
            List<string> issue = new List<string>();
            // The returned text, which is empty when no name is stored, is the point name later
            // passed to UploadIssue.
            string pointName = AddLine(issue, WorkflowArgsConstants.CheckPointName, m_panelTask.GetData(WorkflowArgsConstants.CheckPointName));
            AddLine(issue, WorkflowArgsConstants.CheckPointCode, m_panelTask.GetData(WorkflowArgsConstants.CheckPointCode));

            object checkType = m_panelTask.GetData(WorkflowArgsConstants.CheckType);
            // Only a KeyValuePair<Guid, NLSmartString> contributes its Value; null or any other
            // type writes "CheckType: " with empty text.
            AddLine(issue, WorkflowArgsConstants.CheckType, checkType is KeyValuePair<System.Guid, NLSmartString> type ? type.Value : null);
            AddLine(issue, WorkflowArgsConstants.Notes, m_panelTask.GetData(WorkflowArgsConstants.Notes));

            string[] photos = m_panelTask.GetData(WorkflowArgsConstants.ImageAssignment) as string[];
            // Photo names are joined as "a.jpg, b.jpg"; data that is not a string[] gives an empty
            // line.
            AddLine(issue, WorkflowArgsConstants.ImageAssignment, photos == null ? null : string.Join(", ", photos));
            AddLine(issue, WorkflowArgsConstants.ResultFailAll, m_panelTask.GetData(WorkflowArgsConstants.ResultFailAll));

            // If the stored list is missing or of another type, no criterion lines are added at
            // all.
            IEnumerable<IGCInspectionDesignCriterion> criteria = m_panelTask.GetData(WorkflowArgsConstants.GenericCriterionList) as IEnumerable<IGCInspectionDesignCriterion>;
            if (criteria != null)
            {
                foreach (IGCInspectionDesignCriterion criterion in criteria)
                {
                    // Each criterion becomes one line named by its question, with bool text True
                    // or False, e.g. "Depth ok: True".
                    AddLine(issue, criterion.CriteriaQuestion.ToString(), criterion.PassedInspection);
                }
            }

            IsSuccess = SCS900ShapeObjectDB.Instance.InspectionDataManager.UploadIssue(pointName, issue, out string errorText);
            // Set even when the upload succeeds, so it carries whatever text the manager returned.
            LastErrorMsg = NLSmartString.FromFixedText(errorText);
            return IsSuccess;
        }

        protected override bool OnFinish()
        {
            return true;
        }

        protected override bool OnCancel()
        {
            IsSuccess = false;
            return true;
        }

        /// <summary>
        /// Null values become empty text, so ("Notes", null) adds "Notes: " and returns "".
        /// </summary>
        private static string AddLine(List<string> issue, string name, object value)
        {
            string text = value == null ? string.Empty : value.ToString();
            issue.Add(name + ": " + text);
            return text;
        }
    }
}
