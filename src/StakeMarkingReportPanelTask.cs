/*
 * Builds a workflow panel that shows a stakeout point report and collects the name and code under
 * which the staked point is saved. OnCreatePanel lays out the controls, proposes a name through
 * GetDefaultPointName and fills two report controls through RefreshStakePointsInTolReport, which
 * filters items with IsReportItemEnabled against the StakeoutPointValueTypes bit mask. Ctrl+T
 * regenerates the report, and the code-list buttons run a nested stakeout workflow whose PointName
 * result is copied into the code field. OnValidateData checks the name and writes the chosen name,
 * code and naming mode back to shared data and parameters; OnAction fills in defaults when the
 * diagram flag is still set.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.FeatureSet;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Model;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using UI = Brimeto.SCS900.UI;

class StakeMarkingReportPanelTask : WorkflowPanelTask
{
  /// <summary>
  /// Created only when bit 8 of StakeoutPointValueTypes is set and a report exists, so these two
  /// fields can stay null.
  /// </summary>
  UI.IGCCompoundControl m_ptInTolCompound = null;
  UI.IGCBitmapControl m_ptInTolBitmap = null;

  UI.IGCEditableTextControl m_ptEditCtl = null;
  UI.IGCEditableTextControl m_ptCodeEditCtl = null;
  /// <summary>
  /// Stays null unless the code list file has entries, a measurement module is licensed and the
  /// panel is not in the isNonImperialTeleDeg layout.
  /// </summary>
  UI.IGCButtonGroupControl m_fxlBtnsCtl = null;
  UI.IGCStaticSpacerControl m_fxlBtnsSpaceCtl = null;
  /// <summary>
  /// Created only when isNonImperialTeleDeg is false; later code treats null as the read-only
  /// layout.
  /// </summary>
  UI.IGCCheckBoxGroupControl m_UseDesignNameCheckCtl = null;

  /// <summary>
  /// Second report control placed below the name and code fields; RefreshStakePointsInTolReport
  /// routes selected items here instead of m_reportCtl.
  /// </summary>
  UI.IGCReportControl m_ptInTolReportCtl = null;
  UI.IGCReportControl m_reportCtl = null;
  /// <summary>
  /// Report generated by the Ctrl+T handler, kept so it can be disposed when the next one replaces
  /// it; the report read from data at creation is never stored here.
  /// </summary>
  Report m_prevReport;
  /// <summary>
  /// Handle returned by AddCheckBox, needed for SetChecked, IsChecked and AttachControls on the
  /// same check box.
  /// </summary>
  int m_iNameGrpHandle;

  public override NLSmartString TaskName
  {
    get { return SCS900Strings.Lbl_Report; }
  }

  public StakeMarkingReportPanelTask(IWorkflowArgs args) : base(args)
  {
    m_prevReport = null;
  }


  /// <summary>
  /// Setting 0 is always shown; 64, 512 and 1024 are shown only when that same bit is set in
  /// StakeoutPointValueTypes; any other value is hidden. Overrides can widen this set.
  /// </summary>
  protected virtual bool IsReportItemEnabled(uint report_setting)
  {
    uint enabledItems = (uint)GetData(SCS900Data.StakeoutPointValueTypes);

    switch (report_setting)
    {
      case 0:
        return true;
      case 64:
        if ((enabledItems & 64) != 0)
          return true;
        break;
      case 512:
        if ((enabledItems & 512) != 0)
          return true;
        break;
      case 1024:
        if ((enabledItems & 1024) != 0)
          return true;
        break;
    }

    return false;
  }

  protected void RunStakeMarkingWorkflow()
  {
    // The Feature and HeightMode flags are set before execution and reset to null afterwards, so
    // the nested workflow sees them only for this run.
    IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.StakeoutPoints);

    workflow.Args.SetData(StakeMarkingWorkflowArgs.Feature, true);
    workflow.Args.SetData(StakeMarkingWorkflowArgs.HeightMode, true);

    IFeature feature = (IFeature)Args.GetData(BaseWorkflowArgs.Feature_Data);
    // Only a successful run with a non-null PointName changes the code field; a cancelled run
    // leaves the field and the flag as they were.
    if (feature.ExecuteWorkflow(workflow))
    {
      string name = null;
      if (workflow.Args.GetData(StakeMarkingWorkflowArgs.PointName) != null)
      {
        name = (string)workflow.Args.GetData(StakeMarkingWorkflowArgs.PointName);
        m_ptCodeEditCtl.ValueText = NLSmartString.FromFixedText(name);
        // Cleared after the assignment, so if setting ValueText raises TextChanged and
        // OnPointCodeChanged sets the flag, it still ends up false.
        SetBoolParamValue(StakeMarkingWorkflowArgs.LastStkCodeEntered, false);
      }
    }

    workflow.Args.SetData(StakeMarkingWorkflowArgs.Feature, null);
    workflow.Args.SetData(StakeMarkingWorkflowArgs.HeightMode, null);
  }

  protected void OnPointCodeChanged(object s, EventArgs e)
  {
    // Writes the parameter only on the first change, not on every keystroke.
    if (!StakeMarkingWorkflowArgs.LastStkCodeEntered.BoolValue)
      SetBoolParamValue(StakeMarkingWorkflowArgs.LastStkCodeEntered, true);
  }

  /// <summary>
  /// Returns a point name chosen from the naming mode. With UseDesignName 0 it starts from
  /// LastStakePointName; otherwise from SelectedDesignPointName with the suffix appended. Each loop
  /// stops only when GetNextAvailablePointName returns the candidate unchanged.
  /// </summary>
  public NLSmartString GetDefaultPointName()
  {
    string name = string.Empty;
    string suffix = string.Empty;

    if (StakeMarkingWorkflowArgs.UseDesignName.IntValue == 0)
    {
      name = StakeMarkingWorkflowArgs.LastStakePointName.Value.ToString();

      // When the last name ends with the suffix, the suffix is stripped and kept, so incrementing
      // acts on the base and the result falls through to the suffixed path below.
      if (name.Length >= SCS900Strings.Format_PointNameSuffix.Length)
      {
        suffix = name.Substring(name.Length - SCS900Strings.Format_PointNameSuffix.Length);
        if (suffix.Equals(SCS900Strings.Format_PointNameSuffix))
        {
          name = name.Substring(0, name.Length - SCS900Strings.Format_PointNameSuffix.Length);
        }
        else
        {
          suffix = string.Empty;
        }
      }

      // A last name without the suffix is incremented until free and returned as is, skipping the
      // length cap applied further down.
      if (suffix.Length == 0)
      {
        while (string.Compare(name, SCS900ShapeObjectDB.Instance.GetNextAvailablePointName(name)) != 0)
        {
          name = SCS900ShapeObjectDB.Instance.IncrementPointName(name);
        }
        return NLSmartString.FromFixedText(name);
      }
    }
    else
    {
      name = (GetData(SCS900Data.SelectedDesignPointName) as NLSmartString).ToString();
    }

    suffix = SCS900Strings.Format_PointNameSuffix;

    // The base, not the combined string, is incremented so the suffix stays at the end while
    // searching for a free name.
    while (string.Compare(name + suffix, SCS900ShapeObjectDB.Instance.GetNextAvailablePointName(name + suffix)) != 0)
    {
      name = SCS900ShapeObjectDB.Instance.IncrementPointName(name);
    }

    string result = name + suffix;
    // Matches MaxLength 15 on m_ptEditCtl. For example, a 13-character base with a 3-character
    // suffix gives 16 characters, cut to 15, which drops the suffix's last character.
    if (result.Length > 15)
    {
      result = result.Substring(0, 15);
    }

    // Truncation can produce a name already in use, so the shortened result is checked and
    // incremented again.
    while (string.Compare(result, SCS900ShapeObjectDB.Instance.GetNextAvailablePointName(result)) != 0)
    {
      result = SCS900ShapeObjectDB.Instance.IncrementPointName(result);
    }

    return NLSmartString.FromFixedText(result);
  }

  protected override bool OnCreatePanel(UI.IGCExpandablePanel panel, UI.IGCUIFactory UIFactory)
  {
    Report inToleranceReport = GetData(SCS900Data.Report) as Report;
    bool isNonImperialTeleDeg = (bool)Args.GetData(StakeMarkingWorkflowArgs.IsNonImperialTeleDeg);

    /***************************************************************************/
    /// Point In Tolerance Panel
    /// In tolerance report
    /***************************************************************************/
    if (((uint)GetData(SCS900Data.StakeoutPointValueTypes) & 8) != 0)
    {
      if (inToleranceReport != null)
      {
        /*********************************************************************/
        /// Point In Tolerance status layout
        m_ptInTolCompound = UIFactory.CreateCompoundControl();

        ReportGroupDataItem<bool> inTolDataItem = inToleranceReport.GetReportGroupItem(8) as ReportGroupDataItem<bool>;

        // A missing or non-bool item 8 shows the out-of-tolerance bitmap.
        bool bInTol = false;
        if (inTolDataItem != null)
        {
          bInTol = inTolDataItem.Data;
        }

        m_ptInTolBitmap = UIFactory.CreateBitmapControl();
        m_ptInTolBitmap.SetBitmap((bInTol) ? SCS900Bitmaps.In_Tolerance : SCS900Bitmaps.Out_Of_Tolerance, true, SCS900Bitmaps.In_Out_Tolerance_Layout);
        m_ptInTolCompound.AddLeftControl(m_ptInTolBitmap);

        UI.IGCStaticTextControl ptInTolText = UIFactory.CreateStaticTextControl();
        ptInTolText.StaticText = (inToleranceReport.GetReportGroupItem(8)).Name;
        ptInTolText.IsMultiLine = true;
        ptInTolText.HasBorder = false;
        ptInTolText.TextFontType = UIFontType.Bold;

        ptInTolText.AutoWidth = 85;
        m_ptInTolCompound.AddLeftControl(ptInTolText);
        panel.AddControl(m_ptInTolCompound);
      }
    }
    /***************************************************************************/

    /***************************************************************************/
    /// Stakeout point panel report control
    m_reportCtl = UIFactory.CreateReportControl();
    panel.AddControl(m_reportCtl);

    /***************************************************************************/
    /// Stakepoint name control
    UI.IGCEditableTextControl designPtEditCtl = null;
    // Bit 16 adds a disabled field showing the selected design point name.
    if (((uint)GetData(SCS900Data.StakeoutPointValueTypes) & 16) != 0)
    {
      designPtEditCtl = UIFactory.CreateEditableTextControl();
      designPtEditCtl.Enabled = false;
      designPtEditCtl.LabelText = SCS900Strings.Lbl_DesignPoint;
      designPtEditCtl.ValueWidthType = UIControlWidthType.Wide;
      designPtEditCtl.ValueText = NLSmartString.FromFixedText(GetData(SCS900Data.SelectedDesignPointName).ToString());
      panel.AddControl(designPtEditCtl);
    }

    // In the isNonImperialTeleDeg layout no check box, code-list buttons or TextChanged handler
    // are created, and name and code are shown further down as read-only report rows.
    if (!isNonImperialTeleDeg)
    {
      m_UseDesignNameCheckCtl = UIFactory.CreateCheckBoxGroupControl();
      m_UseDesignNameCheckCtl.ItemClick += new ItemClickHandler(OnUsePlannedPointName);
      m_iNameGrpHandle = m_UseDesignNameCheckCtl.AddCheckBox(SCS900Strings.Lbl_EditStakeoutPointNames);
      // Checked means the user edits their own names, which is stored as UseDesignName 0.
      m_UseDesignNameCheckCtl.SetChecked(m_iNameGrpHandle, StakeMarkingWorkflowArgs.UseDesignName.IntValue == 0);
      panel.AddControl(m_UseDesignNameCheckCtl);
    }

    // Created in both layouts, because OnValidateData and OnUsePlannedPointName read and write its
    // value.
    m_ptEditCtl = UIFactory.CreateEditableTextControl();
    m_ptEditCtl.LabelText = SCS900Strings.Lbl_PointName;
    m_ptEditCtl.ValueWidthType = UIControlWidthType.Wide;
    m_ptEditCtl.MaxLength = 15;
    m_ptEditCtl.ValueText = GetDefaultPointName();

    /***************************************************************************/
    /// Stakeout "point code" control
    m_ptCodeEditCtl = UIFactory.CreateEditableTextControl();
    m_ptCodeEditCtl.LabelText = SCS900Strings.Lbl_PointCode;
    m_ptCodeEditCtl.ValueWidthType = UIControlWidthType.Wide;

    string code = ((GetData(SCS900Data.LastRCSEntered) == null) ? string.Empty : GetData(SCS900Data.LastRCSEntered).ToString());
    m_ptCodeEditCtl.ValueText = NLSmartString.FromFixedText(code);

    if (!isNonImperialTeleDeg)
    {
      bool bFxlButtonAdded = false;
      // First branch: on the platform whose internal name equals SCS420Name, the button gets width
      // 1000 and a zero-width spacer and uses OnSelectFXL.
      if (SCS900ShapeObjectDB.Instance.GetFxlFile().m_CodeLists.Count() > 0)
      {
        if (GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.AdvancedMeasurement) ||
            GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.Measure))
        {
          if (String.Compare(UIFactory.Application.PlatformInternalName, SCS900Application.SCS420Name) == 0)
          {
            m_fxlBtnsCtl = UIFactory.CreateButtonGroupControl();
            m_fxlBtnsCtl.Width = 1000;
            m_fxlBtnsCtl.AddButton(SCS900Strings.Btn_SelectFXLCode, OnSelectFXL);

            // This a workaround to display this button on the right of the text box.
            m_fxlBtnsSpaceCtl = UIFactory.CreateStaticSpacerControl();
            m_fxlBtnsSpaceCtl.AutoWidth = 0;
            bFxlButtonAdded = true;
          }
        }
      }

      // Same list and licence test as above, so this runs only when the platform check failed; it
      // uses 50-wide spacer and button with OnFXLStake. Both handlers run the same workflow.
      if (!bFxlButtonAdded && SCS900ShapeObjectDB.Instance.GetFxlFile().m_CodeLists.Count() > 0)
      {
        if (GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.AdvancedMeasurement) ||
            GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.Measure))
        {
          m_fxlBtnsSpaceCtl = UIFactory.CreateStaticSpacerControl();
          m_fxlBtnsSpaceCtl.AutoWidth = 50;
          m_fxlBtnsCtl = UIFactory.CreateButtonGroupControl();
          m_fxlBtnsCtl.AutoWidth = 50;
          m_fxlBtnsCtl.AddButton(SCS900Strings.Btn_SelectFXLCode, OnFXLStake);
        }
      }
      m_ptCodeEditCtl.TextChanged += new EventHandler(OnPointCodeChanged);
    }

    // Attached controls are tied to the check box handle; the spacer is passed together with the
    // buttons because both are set in either branch.
    if (m_UseDesignNameCheckCtl != null)
    {
      if (m_fxlBtnsCtl != null)
      {
        m_UseDesignNameCheckCtl.AttachControls(m_iNameGrpHandle, new IGCUIControl[] { m_ptEditCtl, m_ptCodeEditCtl, m_fxlBtnsSpaceCtl, m_fxlBtnsCtl });
      }
      else
      {
        m_UseDesignNameCheckCtl.AttachControls(m_iNameGrpHandle, new IGCUIControl[] { m_ptEditCtl, m_ptCodeEditCtl });
      }
    }
    else
    {
      /*******************************************************************************/
      /// "Point" Line Panel - Wizard Prompt
      UI.IGCReportControl pointReportCtl = UIFactory.CreateReportControl();

      ReportGroupItem item = new ReportGroupItem();

      // Takes a snapshot of the current label and value; later changes to the edit controls are
      // not reflected in these rows.
      item.AddItem(m_ptEditCtl.LabelText, m_ptEditCtl.ValueText);
      item.AddItem(m_ptCodeEditCtl.LabelText, m_ptCodeEditCtl.ValueText);

      ///indent "Point:" from parent group headers for highlighting purposes
      item.ForceSubItemsIndent = true;
      pointReportCtl.AddReportItem(item);

      panel.AddControl(pointReportCtl);
    }

    /***************************************************************************/
    /// Current stakeout statistics layout
    /***************************************************************************/
    m_ptInTolReportCtl = UIFactory.CreateReportControl();
    panel.AddControl(m_ptInTolReportCtl);

    // Must come after both report controls exist, since it clears and fills them.
    RefreshStakePointsInTolReport(inToleranceReport);
    /*******************************************************************************/

    panel.SetMainControl(m_reportCtl, true);

    /// Set the keyboard input to the panel
    panel.KeyUp += new System.Windows.Forms.KeyEventHandler(PointKeyUpHandler);

    return true;
  }

  /// <summary>
  /// Ctrl+T runs the text report workflow and, on success, rebuilds the report from the map model
  /// at the stored report location.
  /// </summary>
  private void PointKeyUpHandler(object sender, System.Windows.Forms.KeyEventArgs e)
  {
    if (e.Control)
    {
      if (e.KeyCode == Keys.T)
      {
        //Show text report.
        IWorkflow wf = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.PointTextReport);
        if (ExecuteWorkflow(wf))
        {
          // Refresh the report
          NLLocation reportLocation = GetData(SCS900Data.StakePointReportLocation) as NLLocation;
          IPositionMapModel mapModel = GetData(SCS900Data.PositionMapModel) as IPositionMapModel;

          if (mapModel != null && reportLocation != null)
          {
            Report report = mapModel.GenerateReport(reportLocation);
            // The previous generated report is disposed before being replaced, so only the latest
            // stays alive in m_prevReport.
            if (m_prevReport != null)
            {
              m_prevReport.Dispose();
            }
            m_prevReport = report;
            // The new report is published to shared data and the panel redrawn only if the refresh
            // accepted it, which fails only for a null report.
            if (RefreshStakePointsInTolReport(report))
            {
              SetData(SCS900Data.Report, report);
              RefreshPanelDisplay();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Clears both controls, then adds each non-empty item that IsReportItemEnabled accepts, sending
  /// settings 1024, 16384, 8192 and 65536 to m_ptInTolReportCtl. Returns false without touching the
  /// controls when report is null.
  /// </summary>
  private bool RefreshStakePointsInTolReport(Report report)
  {
    if (report == null)
    {
      return false;
    }

    m_reportCtl.RemoveAllItems();
    m_ptInTolReportCtl.RemoveAllItems();
    UI.IGCReportControl reportCtl = m_reportCtl;

    foreach (ReportGroupItem item in report.GetReportGroupItems())
    {
      if (!item.IsEmpty())
      {
        if (IsReportItemEnabled(item.DisplaySetting))
        {
          if (item.DisplaySetting == 1024 ||
              item.DisplaySetting == 16384 ||
              item.DisplaySetting == 8192 ||
              item.DisplaySetting == 65536)
          {
            reportCtl = m_ptInTolReportCtl;
          }
          reportCtl.AddReportItem(item);
        }
      }
    }

    return true;
  }


  private void OnUsePlannedPointName(int itemId)
  {
    // Must be written before GetDefaultPointName, which reads UseDesignName to pick the naming
    // mode.
    SetIntParamValue(StakeMarkingWorkflowArgs.UseDesignName, (!m_UseDesignNameCheckCtl.IsChecked(itemId)) ? 1 : 0);

    m_ptEditCtl.ValueText = GetDefaultPointName();

    // The code field is reloaded from LastRCSEntered only when a value is stored; otherwise the
    // typed code is kept.
    if (GetData(SCS900Data.LastRCSEntered) != null)
    {
      string value = ((GetData(SCS900Data.LastRCSEntered) == null) ? string.Empty : GetData(SCS900Data.LastRCSEntered).ToString());
      m_ptCodeEditCtl.ValueText = NLSmartString.FromFixedText(value);
    }
  }

  /// <summary>
  /// Rejects an empty or invalid name first. A name already in use is replaced in the field by the
  /// next available one and validation fails, so the user confirms it on the next attempt; if that
  /// candidate is also taken, only an error is shown.
  /// </summary>
  protected override bool OnValidateData(out NLSmartString errorMsg)
  {
    ///check if the input for StakeOut name is valid
    errorMsg = NLSmartString.Empty;

    if (m_ptEditCtl.ValueText.IsEmpty())
    {
      errorMsg = SCS900Strings.Err_DisplayName;
      return false;
    }

    if (SCS900ShapeObjectDB.Instance.IsValidPointName(m_ptEditCtl.ValueText.ToString(), true) == false)
    {
      errorMsg = SCS900Strings.Err_NotAValidValue;
      return false;
    }

    if (SCS900ShapeObjectDB.Instance.GetPointByName(m_ptEditCtl.ValueText.ToString()) != null)
    {
      string candidateName = SCS900ShapeObjectDB.Instance.GetNextAvailablePointName(m_ptEditCtl.ValueText.ToString());
      IShapeObject nextPt = SCS900ShapeObjectDB.Instance.GetPointByName(candidateName);
      if (nextPt != null)
      {
        errorMsg = SCS900Strings.Err_PtNameFailAnyways;
      }
      else
      {
        errorMsg = SCS900Strings.Err_PtNameExistsNextIsFormat(m_ptEditCtl.ValueText);
        m_ptEditCtl.ValueText = NLSmartString.FromFixedText(candidateName);
      }
      return false;
    }

    // Shared data and parameters are written only after every check passes, so a failed validation
    // changes nothing but the name field.
    if (m_UseDesignNameCheckCtl != null)
    {
      SetIntParamValue(StakeMarkingWorkflowArgs.UseDesignName, m_UseDesignNameCheckCtl.IsChecked(m_iNameGrpHandle) ? 0 : 1);
    }

    SetData(SCS900Data.SelectedStakePointName, m_ptEditCtl.ValueText);

    // Save last entered value here, so next time the dialog is shown,
    // it will show the point name that was actually used, and user doesn't have to select the next string again.
    SetParamValue(StakeMarkingWorkflowArgs.LastStakePointName, m_ptEditCtl.ValueText);

    // Clearing this flag makes OnAction keep the values saved here instead of overwriting them
    // with defaults.
    GlobalData.bStakeReportDiagram = false;  // do not show report diagram

    SetData(SCS900Data.LastRCSEntered, m_ptCodeEditCtl.ValueText);

    return true;
  }

  /// <summary>
  /// When OnValidateData has not cleared the diagram flag, saves a default name and the last code
  /// without user input, and updates LastStakePointName so the next default follows on from it.
  /// </summary>
  protected override bool OnAction()
  {
    if (GlobalData.bStakeReportDiagram)
    {
      NLSmartString name = GetDefaultPointName();

      string code = ((GetData(SCS900Data.LastRCSEntered) == null) ? string.Empty : GetData(SCS900Data.LastRCSEntered).ToString());

      SetData(SCS900Data.SelectedStakePointName, name);
      SetData(SCS900Data.LastRCSEntered, NLSmartString.FromFixedText(code));
      SetParamValue(StakeMarkingWorkflowArgs.LastStakePointName, name);
    }

    return true;
  }

  private void OnSelectFXL(object o, EventArgs e)
  {
    this.RunStakeMarkingWorkflow();
  }

  private void OnFXLStake(object o, EventArgs e)
  {
    this.RunStakeMarkingWorkflow();
  }
}
