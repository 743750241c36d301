/*
 * Builds and runs the check report panel, where the user answers pass or fail for each inspection
 * criterion, adds notes and up to three photos, sets measurement offsets and names the check
 * point. OnCreatePanel reads the check data model and criteria from the workflow args and lays out
 * the rows, with each criterion handled by a nested CriterionRow that keeps its own pass/fail
 * state. OnValidateData checks the answers and the point name, then writes the results, notes,
 * point name and code, and photo file names back into the args. OnAction then calls the data
 * model's point-creation callback and, when any criterion failed or the report is flagged for
 * upload, sends an issue to the server and offers retries. Photo rows, offset fields and criterion
 * rows are wired to handlers that run other workflows (camera, file picker, image viewer, point
 * search, offset history) and update shared fields such as photoPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.FeatureSet;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.Testing.API;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Reports;

/// <summary>
/// Panel task for one check report; the workflow base calls OnCreatePanel first, then
/// OnValidateData and OnAction when the user confirms.
/// </summary>
internal class CheckReportPanelTask : WorkflowPanelTask
{
    #region Private Members
    private IGCCompoundControl m_checkTypeControl;
    private IGCCompoundControl m_locationControl;
    private IGCStaticTextControl m_inspectionNotCompleteTextControl;
    private IGCCompoundControl m_criteriaControl;

    /// <summary>
    /// One CriterionRow per generic criterion, kept in the criteria's order; it is filled only
    /// once, so rebuilding the controls reuses the same rows and their answers.
    /// </summary>
    private List<CriterionRow> m_CriteriaUIList = new List<CriterionRow>();
    /// <summary>
    /// Controls added to the panel after the copy button, in order: criterion rows, notes, photo
    /// rows, then the fail-all button last, which OnAddPhotoRow relies on when it inserts new photo
    /// rows before that button.
    /// </summary>
    private List<IGCUIControl> m_UIControlList = new List<IGCUIControl>();
    /// <summary>
    /// Photo rows currently on the panel; the first row is created with an add button and later
    /// rows with a delete button.
    /// </summary>
    protected List<IGCEditableTextControl> photoEditors = new List<IGCEditableTextControl>();
    /// <summary>
    /// Non-empty photo file names gathered from photoEditors during validation and passed on as an
    /// array.
    /// </summary>
    private List<string> m_singleShotPhotos = new List<string>();

    private IGCEditableTextControl m_notesTextControl;
    private IGCBitmapButtonControl m_cameraButton;
    private IGCBitmapButtonControl m_fileBrowseButton;
    private IGCBitmapButtonControl m_viewPhotoButton;
    private IGCBitmapButtonControl m_addPhotoRowButton;
    private IGCBitmapButtonControl m_deletePhotoRowButton;
    private IGCButtonGroupControl m_allFailButton;
    private IGCButtonGroupControl m_copyReportButton;

    private IGCEditableTextControl m_pointNameEditTextControl;
    private IGCEditableTextControl m_pointCodeEditTextControl;
    private IGCButtonGroupControl m_selectFxlCodeButton;
    private IGCStaticSpacerControl m_selectFxlCodeSpacer;
    private IGCCheckBoxGroupControl m_editPointNamesCheckBox;
    private IGCReportControl m_reportControl;

    private int m_iEditPointNamesIndex;
    /// <summary>
    /// Set only after the user confirms failing the whole report; it switches validation to require
    /// notes and skip the per-criterion checks, and makes OnAction send an issue.
    /// </summary>
    private bool m_bAllFailClicked;
    /// <summary>
    /// True when the previous report's tolerance states differ from the current ones; it only
    /// decides whether the copy report button is shown.
    /// </summary>
    private bool m_bCriteriaChanged;

    /// <summary>
    /// Path of the photo the user last picked, viewed or took, shared across every photo row; it is
    /// cleared before a new row is made so that row starts empty.
    /// </summary>
    protected string photoPath;
    protected IGCUIFactory uiFactory;
    internal IGCExpandablePanel criteriaPanel;

    /// <summary>
    /// Generic criteria read from the args in CreateCriteriaControls; HaveCriteriaTolerancesChanged
    /// needs it set, so the criteria controls must be built first.
    /// </summary>
    private IEnumerable<IGCInspectionDesignCriterion> m_genericCriteria;
    private List<ICheckReportCriterion> m_previousReportCriteria;
    private ICheckReportDataModel m_CheckData;

    private IGCEditableTextControl m_stationOffsetTextControl;
    private IGCBitmapButtonControl m_btnStationOffsetHistory;
    private IGCEditableTextControl m_inwardOffsetTextControl;
    private IGCBitmapButtonControl m_btnInwardOffsetHistory;
    private IGCEditableTextControl m_verticalOffsetTextControl;
    private IGCBitmapButtonControl m_btnVerticalOffsetHistory;

    /// <summary>
    /// Upper limit on photo rows; OnAddPhotoRow ignores clicks once this many rows exist.
    /// </summary>
    private const int MaxPhotoCount = 3;
    #endregion  // Private Members

    public CheckReportPanelTask(IWorkflowArgs args)
        : base(args)
    {
    }

    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Lbl_Report; }
    }

    /// <summary>
    /// Runs the point search workflow through the current feature and, on success, puts the found
    /// design point name into the point code field.
    /// </summary>
    protected void RunPointSearchWorkflow()
    {
        IWorkflow searchWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SearchForPtsFromCheckLocation);
        // Both flags tell the search workflow which mode to run in; they are reset to null after
        // it finishes so later uses of the same args do not inherit them.
        searchWorkflow.Args.SetData(WorkflowArgsConstants.IndicateSearchFromCheckLocationWorkflow, true);
        searchWorkflow.Args.SetData(WorkflowArgsConstants.IndicateSearchRadiusWorkflow, true);
        IFeature theFeat = (IFeature)Args.GetData(BaseWorkflowArgs.Feature_Data);
        if (theFeat.ExecuteWorkflow(searchWorkflow))
        {
            string strPtName = null;
            object obj = searchWorkflow.Args.GetData(WorkflowArgsConstants.FoundDesignPointName);
            if (obj != null)
            {
                strPtName = (string)obj;
                m_pointCodeEditTextControl.ValueText = NLSmartString.FromFixedText(strPtName);
                // If setting ValueText raises TextChanged, OnPointCodeChanged sets the flag to
                // true; clearing it afterwards leaves it false for a code picked from the search
                // instead of typed.
                SetBoolParamValue(CheckMarkingWorkflowArgs.LastChkCodeEntered, false);
            }
        }
        searchWorkflow.Args.SetData(WorkflowArgsConstants.IndicateSearchFromCheckLocationWorkflow, null);
        searchWorkflow.Args.SetData(WorkflowArgsConstants.IndicateSearchRadiusWorkflow, null);
    }

    /// <summary>
    /// Marks the point code as entered by the user the first time the text changes, writing the
    /// parameter only when it is not already true.
    /// </summary>
    protected void OnPointCodeChanged(object sender, EventArgs e)
    {
        if (!(CheckMarkingWorkflowArgs.LastChkCodeEntered.BoolValue))
        {
            SetBoolParamValue(CheckMarkingWorkflowArgs.LastChkCodeEntered, true);
        }
    }

    #region UI Components
    /// <summary>
    /// Creates a read-only photo row that shows only the file name and carries camera, browse and
    /// view buttons; each button keeps the row in ApplicationData so its handler knows which row to
    /// update.
    /// </summary>
    private IGCEditableTextControl AddPhotoCapturer()
    {
        IGCEditableTextControl theNewControl = GetUIFactory().CreateEditableTextControl();

        theNewControl.LabelText = SCS900Strings.Lbl_Photo;
        theNewControl.ReadOnly = true;
        theNewControl.ValueWidthType = UIControlWidthType.Stretchable;

        // A new row shows the current photoPath's file name, so the first row can display a photo
        // chosen earlier in the task.
        if (!String.IsNullOrEmpty(photoPath))
        {
            theNewControl.ValueText = NLSmartString.FromFixedText(Path.GetFileName(photoPath));
        }

        theNewControl.ValueEditing += ImageValueEditing;

        // The button fields are overwritten on every call, so they always refer to the buttons of
        // the most recently created row.
        m_cameraButton = GetUIFactory().CreateCameraBitmapControl();
        m_cameraButton.Click += OnTakePhotoClicked;
        theNewControl.AddBitmapButton(m_cameraButton);
        m_cameraButton.ApplicationData = theNewControl;

        m_fileBrowseButton = GetUIFactory().CreateFileBrowseBitmapControl();
        m_fileBrowseButton.ApplicationData = theNewControl;
        m_fileBrowseButton.Click += OnChoosePhotoClicked;
        theNewControl.AddBitmapButton(m_fileBrowseButton);

        m_viewPhotoButton = GetUIFactory().CreateViewPhotoBitmapControl();
        m_viewPhotoButton.ApplicationData = theNewControl;
        m_viewPhotoButton.Click += OnViewPhotoClicked;
        theNewControl.AddBitmapButton(m_viewPhotoButton);

        // Only the first row gets the add button; every later row gets a delete button instead, so
        // the first row can never be deleted.
        if (photoEditors.Count == 0)
        {
            m_addPhotoRowButton = GetUIFactory().CreateBitmapButtonControl(UIBitmapButton.AddPhoto);
            theNewControl.AddBitmapButton(m_addPhotoRowButton);
            m_addPhotoRowButton.ApplicationData = theNewControl;
            m_addPhotoRowButton.Click += OnAddPhotoRow;
        }
        else
        {
            m_deletePhotoRowButton = GetUIFactory().CreateBitmapButtonControl(UIBitmapButton.SinglePhotoDelete);
            theNewControl.AddBitmapButton(m_deletePhotoRowButton);
            m_deletePhotoRowButton.ApplicationData = theNewControl;
            m_deletePhotoRowButton.Click += OnDeletePhotoRow;
        }
        return theNewControl;
    }

    protected void OnChoosePhotoClicked(object sender, EventArgs e)
    {
        // the browse button carries its photo row; editing the row hands in the row itself
        IGCEditableTextControl theControl = ((IGCUIControl)sender).ApplicationData as IGCEditableTextControl ?? (IGCEditableTextControl)sender;
        // The row holds only a file name, so this is the name used to preselect the picker entry,
        // not a full path.
        photoPath = theControl.ValueText.ToString();

        // Photos are stored under the project path, then the selected site folder, then a folder
        // named after the work order with a .wo suffix.
        string dir = Path.Combine(AllSiteSettings.ProjectPath, OpenWOWorkflowArgs.SelectedSite.StringValue);
        dir = Path.Combine(dir, OpenWOWorkflowArgs.SelectedWorkOrder.Value + ".wo");

        // The file picker shows only JPEG files, with one display label paired with this extension
        // list.
        string imageExt = ".jpeg;.jpg";
        IWorkflow photoPicker = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.FilePicker);
        List<NLSmartString> filterList = new List<NLSmartString>();
        filterList.Add(SCS900Strings.Filter_Jpeg_Files);
        List<string> filterData = new List<string>();
        filterData.Add(imageExt);
        photoPicker.Args.SetData(WorkflowArgsConstants.FilePickerFilterStrings, filterList);
        photoPicker.Args.SetData(WorkflowArgsConstants.FilePicker_Filter, filterData);
        photoPicker.Args.SetData(WorkflowArgsConstants.FilePicker_StartPathName, dir);
        photoPicker.Args.SetData(WorkflowArgsConstants.FilePicker_UseCustomSsetting, false);
        photoPicker.Args.SetData(WorkflowArgsConstants.FilePicker_FilterString, true);

        if (!String.IsNullOrEmpty(photoPath))
        {
            photoPicker.Args.SetData(WorkflowArgsConstants.FilePicker_Selection, photoPath);
        }

        ExecuteWorkflow(photoPicker);
        string selectedImageFilename = (string)photoPicker.Args.GetData(WorkflowArgsConstants.FilePicker_Selection);

        // Nothing changes if the picker returns no selection or the file no longer exists.
        if (!String.IsNullOrEmpty(selectedImageFilename) && File.Exists(selectedImageFilename))
        {
            IWorkflow chooseImageWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ImageChoose);

            chooseImageWorkflow.Args.SetData(WorkflowArgsConstants.ImageFullFileName, NLSmartString.FromFixedText(selectedImageFilename));
            chooseImageWorkflow.Args.SetData(WorkflowArgsConstants.ImageFileName, NLSmartString.FromFixedText(Path.GetFileNameWithoutExtension(selectedImageFilename)));

            // The image chooser lets the user confirm the selected picture; only on confirmation
            // is it copied and shown in the row.
            if (ExecuteWorkflow(chooseImageWorkflow))
            {
                photoPath = Path.Combine(dir, Path.GetFileName(selectedImageFilename));

                // A file already inside the work-order folder is used where it is; any other file
                // is copied into that folder.
                if (Path.GetFullPath(selectedImageFilename) != Path.GetFullPath(photoPath))
                {
                    // GetUniqueFilename raises the bracketed counter on each pass, so for example
                    // photo.jpg becomes photo(1).jpg, then photo(2).jpg, until a free name is
                    // found.
                    while (File.Exists(photoPath))
                    {
                        string newExt = GetUniqueFilename(Path.GetFileName(photoPath));
                        photoPath = Path.Combine(dir, newExt);
                    }
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    File.Copy(selectedImageFilename, photoPath);
                    // The user is told when the copy had to take a new name because of a clash.
                    if (Path.GetFileName(selectedImageFilename) != Path.GetFileName(photoPath))
                    {
                        uiFactory.ShowMessageBox(SCS900Strings.Msg_RenameCopiedFileFormat(NLSmartString.FromFixedText(Path.GetFileName(selectedImageFilename)), NLSmartString.FromFixedText(Path.GetFileName(photoPath))), MessageBoxType.OkOnly);
                    }
                }

                if (!String.IsNullOrEmpty(photoPath))
                {
                    theControl.ValueText = NLSmartString.FromFixedText(Path.GetFileName(photoPath));
                }
            }
        }
    }

    /// <summary>
    /// Shows the photo named in the clicked row, taking its folder from photoPath, or from the
    /// work-order media path when photoPath is empty.
    /// </summary>
    protected void OnViewPhotoClicked(object sender, EventArgs e)
    {
        IGCEditableTextControl theControl = ((IGCBitmapButtonControl)sender).ApplicationData as IGCEditableTextControl;
        string strPhotoFilename = theControl.ValueText.ToString();

        if (String.IsNullOrEmpty(photoPath))
        {
            photoPath = WOSettings.Instance.MediaPath;
        }

        string strPhotoDir = Path.GetDirectoryName(photoPath);

        // An empty row, or a photoPath with no folder part, shows an error instead of opening the
        // viewer.
        if (strPhotoDir == null || String.IsNullOrEmpty(strPhotoFilename))
        {
            ShowErrorMessage(SCS900Strings.Err_NoPhotoSelected);
            return;
        }

        photoPath = Path.Combine(strPhotoDir, strPhotoFilename);

        if (String.IsNullOrEmpty(photoPath))
        {
            return;
        }

        IWorkflow viewImageWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.ImageChoose);
        viewImageWorkflow.Args.SetData(WorkflowArgsConstants.ImageFullFileName, NLSmartString.FromFixedText(photoPath));
        viewImageWorkflow.Args.SetData(WorkflowArgsConstants.ImageFileName, NLSmartString.FromFixedText(Path.GetFileNameWithoutExtension(photoPath)));
        // The viewer gets the mandatory-photo flag only for this call; it is reset to null
        // afterwards so it does not linger in the workflow's args.
        viewImageWorkflow.Args.SetData(WorkflowArgsConstants.IsMandatoryPhoto, true);
        ExecuteWorkflow(viewImageWorkflow);
        viewImageWorkflow.Args.SetData(WorkflowArgsConstants.IsMandatoryPhoto, null);
    }

    /// <summary>
    /// Takes a photo with the camera workflow; on success the row shows the file name and photoPath
    /// becomes that file inside the media path.
    /// </summary>
    protected void OnTakePhotoClicked(object sender, EventArgs e)
    {
        IGCEditableTextControl theControl = ((IGCBitmapButtonControl)sender).ApplicationData as IGCEditableTextControl;

        IWorkflow cameraWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.CaptureImage);
        if (ExecuteWorkflow(cameraWorkflow))
        {
            string strPhotoFilename = ((TakePhotoArgs)cameraWorkflow.Args).PhotoFilename;
            theControl.ValueText = NLSmartString.FromFixedText(Path.GetFileName(strPhotoFilename));
            photoPath = Path.Combine(WOSettings.Instance.MediaPath, strPhotoFilename);
        }
    }
    #endregion  // UI Components

    /// <summary>
    /// Lays out the whole panel from the workflow args; the order of AddControl calls decides the
    /// on-screen order of the rows.
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        uiFactory = UIFactory;
        criteriaPanel = panel;
        m_CheckData = (ICheckReportDataModel)GetData(WorkflowArgsConstants.CheckReportDataModel);
        // In simple-shot mode there is no edit-point-names checkbox, no FXL code button, and the
        // point name and code are shown read-only.
        bool bSimpleShot = (bool)Args.GetData(WorkflowArgsConstants.SimpleShotWorkFlow);

        // Check type row
        m_checkTypeControl = UIFactory.CreateCompoundControl();
        IGCStaticTextControl checkTypeLabelControl = UIFactory.CreateStaticTextControl();
        checkTypeLabelControl.StaticText = SCS900Strings.Lbl_CheckType;
        m_checkTypeControl.AddLeftControl(checkTypeLabelControl);

        IGCStaticTextControl checkTypeValueControl = UIFactory.CreateStaticTextControl();
        KeyValuePair<Guid, NLSmartString> checkType = (KeyValuePair<Guid, NLSmartString>)GetData(WorkflowArgsConstants.CheckType);
        NLSmartString checkTypeName = checkType.Value;
        if (checkTypeName != null)
        {
            checkTypeValueControl.StaticText = checkTypeName;
        }
        else
        {
            checkTypeValueControl.StaticText = NLSmartString.Empty;
        }
        checkTypeValueControl.AutomationName = checkTypeLabelControl.StaticText.ToUSEnglish();
        m_checkTypeControl.AddRightControl(checkTypeValueControl);
        // The check type row draws the divider only when no measurement location row follows;
        // otherwise the location row draws it.
        if (m_CheckData.MeasurementType == CheckMeasurementType.None)
        {
            m_checkTypeControl.ShouldShowDivider = true;
        }
        panel.AddControl(m_checkTypeControl);

        // Measurement location row
        if (m_CheckData.MeasurementType != CheckMeasurementType.None)
        {
            m_locationControl = UIFactory.CreateCompoundControl();

            IGCStaticTextControl measurementLocTypeControl = UIFactory.CreateStaticTextControl();
            measurementLocTypeControl.StaticText = SCS900Strings.Lbl_MeasurementLocation;
            m_locationControl.AddLeftControl(measurementLocTypeControl);

            IGCStaticTextControl measurementLocValueControl = UIFactory.CreateStaticTextControl();
            // Only these three measurement types set a label; any other non-None type leaves the
            // value text as created.
            if (m_CheckData.MeasurementType == CheckMeasurementType.TopOfPipe)
            {
                measurementLocValueControl.StaticText = SCS900Strings.Txt_TopOfPipe;
            }
            else if (m_CheckData.MeasurementType == CheckMeasurementType.TopOfBell)
            {
                measurementLocValueControl.StaticText = SCS900Strings.Txt_TopOfBell;
            }
            else if (m_CheckData.MeasurementType == CheckMeasurementType.Invert)
            {
                measurementLocValueControl.StaticText = SCS900Strings.Txt_InvertLocation;
            }

            measurementLocValueControl.AutomationName = measurementLocTypeControl.StaticText.ToUSEnglish();
            m_locationControl.AddRightControl(measurementLocValueControl);
            m_locationControl.ShouldShowDivider = true;
            panel.AddControl(m_locationControl);
        }

        if (m_CheckData.AllowUserToOffsetMeasurement)
        {
            AddOffsetControls(panel);
        }

        // Must run before HaveCriteriaTolerancesChanged, which reads m_genericCriteria set here.
        CreateCriteriaControls();

        // The warning control is created here but added after the criterion, notes and photo rows.
        if (!m_CheckData.InspectionComplete)
        {
            m_inspectionNotCompleteTextControl = uiFactory.CreateStaticTextControl();
            m_inspectionNotCompleteTextControl.StaticText = SCS900Strings.Warning_CheckReportInspNotComplete;
            m_inspectionNotCompleteTextControl.IsMultiLine = true;
        }

        m_bCriteriaChanged = HaveCriteriaTolerancesChanged();

        // Copying the last report is offered only when the measurement is tied to the last report
        // and the tolerance states have not changed since that report.
        if (m_CheckData.TieMeasurementToLastReport && !m_bCriteriaChanged)
        {
            m_copyReportButton = uiFactory.CreateButtonGroupControl();
            m_copyReportButton.AddButton(SCS900Strings.Btn_CopyReport, OnCopyReportClicked);
            panel.AddControl(m_copyReportButton);
        }

        foreach (IGCUIControl control in m_UIControlList)
        {
            panel.AddControl(control);
        }

        if (!m_CheckData.InspectionComplete)
        {
            panel.AddControl(m_inspectionNotCompleteTextControl);
        }

        m_reportControl = UIFactory.CreateReportControl();
        panel.AddControl(m_reportControl);

        IGCEditableTextControl designPointControl = null;
        // The design point row is shown only when bit value 8 is set in the selected report
        // options; it is disabled and shows the model's design point name.
        if (((uint)GetData(WorkflowArgsConstants.SelectedReportOptions) & 8u) != 0u)
        {
            designPointControl = UIFactory.CreateEditableTextControl();
            designPointControl.Enabled = false;
            designPointControl.LabelText = SCS900Strings.Lbl_DesignPoint;
            designPointControl.ValueWidthType = UIControlWidthType.Fixed;
            designPointControl.ValueText = NLSmartString.FromFixedText(m_CheckData.DesignPointName);
            panel.AddControl(designPointControl);
        }

        if (!bSimpleShot)
        {
            m_editPointNamesCheckBox = UIFactory.CreateCheckBoxGroupControl();
            m_editPointNamesCheckBox.ItemClick += OnEditPointNamesItemClick;
            m_iEditPointNamesIndex = m_editPointNamesCheckBox.AddCheckBox(SCS900Strings.Lbl_EditStakeoutPointNames);
            // The checkbox starts checked when the UseDesignName parameter is 0, meaning the user
            // edits the names instead of using the design name.
            m_editPointNamesCheckBox.SetChecked(m_iEditPointNamesIndex, CheckMarkingWorkflowArgs.UseDesignName.IntValue == 0);
            panel.AddControl(m_editPointNamesCheckBox);
        }

        m_pointNameEditTextControl = UIFactory.CreateEditableTextControl();
        m_pointNameEditTextControl.LabelText = SCS900Strings.Lbl_PointName;
        m_pointNameEditTextControl.ValueWidthType = UIControlWidthType.Fixed;
        // Point names longer than 15 characters cannot be typed.
        m_pointNameEditTextControl.MaxLength = 15;
        m_pointNameEditTextControl.ValueText = (NLSmartString)GetData(WorkflowArgsConstants.CheckPointName);

        m_pointCodeEditTextControl = UIFactory.CreateEditableTextControl();
        m_pointCodeEditTextControl.LabelText = SCS900Strings.Lbl_PointCode;
        m_pointCodeEditTextControl.ValueWidthType = UIControlWidthType.Fixed;

        string str = "";
        // GetData is read twice: first to test for null, then to turn the code into text; a
        // missing code gives an empty field.
        if (GetData(WorkflowArgsConstants.CheckPointCode) != null)
        {
            str = GetData(WorkflowArgsConstants.CheckPointCode).ToString();
        }
        m_pointCodeEditTextControl.ValueText = NLSmartString.FromFixedText(str);

        if (!bSimpleShot)
        {
            // The FXL code button is offered only when the FXL file has code lists and one of the
            // two measurement modules is licensed.
            if (SCS900ShapeObjectDB.Instance.GetFxlFile().m_CodeLists.Count() > 0 &&
                (GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.AdvancedMeasurement) ||
                 GCDocumentManager.Instance.Application.VerifyLicensedForModule(SCS900AppModules.Measure)))
            {
                // On the platform with this internal name the spacer is zero-width and the button
                // gets a fixed width of 1000; on other platforms the spacer and button have an
                // AutoWidth of 50 each.
                if (string.Compare(UIFactory.Application.PlatformInternalName, "SP60") == 0)
                {
                    m_selectFxlCodeSpacer = UIFactory.CreateStaticSpacerControl();
                    m_selectFxlCodeSpacer.AutoWidth = 0;
                    m_selectFxlCodeButton = UIFactory.CreateButtonGroupControl();
                    m_selectFxlCodeButton.Width = 1000;
                    m_selectFxlCodeButton.AddButton(SCS900Strings.Btn_SelectFXLCode, (sender, e) => RunPointSearchWorkflow());
                }
                else
                {
                    m_selectFxlCodeSpacer = UIFactory.CreateStaticSpacerControl();
                    m_selectFxlCodeSpacer.AutoWidth = 50;
                    m_selectFxlCodeButton = UIFactory.CreateButtonGroupControl();
                    m_selectFxlCodeButton.AutoWidth = 50;
                    m_selectFxlCodeButton.AddButton(SCS900Strings.Btn_SelectFXLCode, (sender, e) => RunPointSearchWorkflow());
                }
            }

            // Typing in the code field is tracked only in the full workflow; in simple shot the
            // code is not editable here.
            m_pointCodeEditTextControl.TextChanged += OnPointCodeChanged;
        }

        // In the full workflow the name and code fields, plus the FXL spacer and button when
        // present, are attached to the checkbox item rather than added to the panel directly.
        if (m_editPointNamesCheckBox != null)
        {
            if (m_selectFxlCodeButton == null)
            {
                m_editPointNamesCheckBox.AttachControls(m_iEditPointNamesIndex, new IGCUIControl[] { m_pointNameEditTextControl, m_pointCodeEditTextControl });
            }
            else
            {
                m_editPointNamesCheckBox.AttachControls(m_iEditPointNamesIndex, new IGCUIControl[] { m_pointNameEditTextControl, m_pointCodeEditTextControl, m_selectFxlCodeSpacer, m_selectFxlCodeButton });
            }
        }
        else
        {
            // In simple shot the name and code appear as a read-only report group holding the
            // values captured at this point; later changes to the edit fields do not update it.
            IGCReportControl pointReportControl = UIFactory.CreateReportControl();
            ReportGroupItem pointGroupItem = new ReportGroupItem();
            pointGroupItem.ForceSubItemsIndent = true;
            pointGroupItem.AddItem(m_pointNameEditTextControl.LabelText, m_pointNameEditTextControl.ValueText);
            pointGroupItem.AddItem(m_pointCodeEditTextControl.LabelText, m_pointCodeEditTextControl.ValueText);
            pointReportControl.AddReportItem(pointGroupItem);
            panel.AddControl(pointReportControl);
        }

        panel.SetMainControl(m_reportControl, false);
        return true;
    }

    /// <summary>
    /// Compares the tolerance states saved with the last report against freshly generated ones,
    /// then stores the current criteria in the args for the next report.
    /// </summary>
    private bool HaveCriteriaTolerancesChanged()
    {
        bool bChanged = false;

        // With low-accuracy GNSS the comparison is skipped and the stored criteria list is left
        // unchanged.
        if (m_CheckData.UsingLowAccuracyGNSS)
        {
            return false;
        }

        m_previousReportCriteria = (List<ICheckReportCriterion>)GetData(WorkflowArgsConstants.DesignCriterionList);

        if (m_CheckData.TieMeasurementToLastReport && m_previousReportCriteria != null)
        {
            // An empty saved list counts as a change, which hides the copy report button.
            if (m_previousReportCriteria.Count == 0)
            {
                bChanged = true;
            }
            else
            {
                foreach (ICheckReportCriterion previousCriterion in m_previousReportCriteria)
                {
                    CheckToleranceStates? previousState = previousCriterion.ToleranceState;
                    // Each saved criterion is matched to the current generic criterion with the
                    // same question text, and the loop stops at the first state that differs.
                    CheckToleranceStates? currentState = m_CheckData.GenerateReportCriterion(
                        m_genericCriteria.FirstOrDefault(c => c.CriteriaQuestion == previousCriterion.DisplayQuestion)).ToleranceState;
                    if (previousState != currentState)
                    {
                        bChanged = true;
                        break;
                    }
                }
            }
        }

        List<ICheckReportCriterion> currentCriteria = new List<ICheckReportCriterion>();
        if (m_genericCriteria != null)
        {
            foreach (IGCInspectionDesignCriterion theCriteria in m_genericCriteria)
            {
                currentCriteria.Add(m_CheckData.GenerateReportCriterion(theCriteria));
            }
        }
        // Always writes the current list, even when the comparison was skipped because the
        // measurement is not tied to the last report.
        SetData(WorkflowArgsConstants.DesignCriterionList, currentCriteria);

        return bChanged;
    }

    /// <summary>
    /// Adds the station, inward and vertical offset fields, each starting at zero in three-digit
    /// format with a history button, grouped under an explanatory label.
    /// </summary>
    private void AddOffsetControls(IGCExpandablePanel panel)
    {
        IGCStaticTextControl orientationTextControl = GetUIFactory().CreateStaticTextControl();
        orientationTextControl.StaticText = m_CheckData.LabelForOffsetControls;
        orientationTextControl.IsMultiLine = true;
        orientationTextControl.Height = 0;

        m_stationOffsetTextControl = GetUIFactory().CreateEditableTextControl(true);
        m_stationOffsetTextControl.AutoWidth = 100;
        m_stationOffsetTextControl.ValueWidthType = UIControlWidthType.Wide;
        m_stationOffsetTextControl.LabelText = SCS900Strings.Lbl_StationOffset;
        m_stationOffsetTextControl.TextChanged += OnStationOffsetTextChanged;
        m_stationOffsetTextControl.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).ToString(0.0, true, true);

        m_btnStationOffsetHistory = GetUIFactory().CreateBitmapButtonControl(UIBitmapButton.History, false);
        // The history button stores which offset it belongs to, and OnOrientationHistoryClicked
        // passes that value into the args.
        m_btnStationOffsetHistory.ApplicationData = CheckReportOffsetHelpType.StationOffset;
        m_btnStationOffsetHistory.Click += new EventHandler(OnOrientationHistoryClicked);
        m_stationOffsetTextControl.AddBitmapButton(m_btnStationOffsetHistory);

        m_inwardOffsetTextControl = GetUIFactory().CreateEditableTextControl(true);
        m_inwardOffsetTextControl.AutoWidth = 100;
        m_inwardOffsetTextControl.ValueWidthType = UIControlWidthType.Default;
        m_inwardOffsetTextControl.LabelText = SCS900Strings.Lbl_InwardOffset;
        m_inwardOffsetTextControl.TextChanged += OnInwardOffsetTextChanged;
        m_inwardOffsetTextControl.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).ToString(0.0, true, true);

        m_btnInwardOffsetHistory = GetUIFactory().CreateBitmapButtonControl(UIBitmapButton.History, false);
        m_btnInwardOffsetHistory.ApplicationData = CheckReportOffsetHelpType.InwardOffset;
        m_btnInwardOffsetHistory.Click += new EventHandler(OnOrientationHistoryClicked);
        m_inwardOffsetTextControl.AddBitmapButton(m_btnInwardOffsetHistory);

        m_verticalOffsetTextControl = GetUIFactory().CreateEditableTextControl(true);
        m_verticalOffsetTextControl.AutoWidth = 100;
        m_verticalOffsetTextControl.ValueWidthType = UIControlWidthType.Compact;
        m_verticalOffsetTextControl.LabelText = SCS900Strings.Lbl_VerticalOffset;
        m_verticalOffsetTextControl.TextChanged += OnVerticalOffsetTextChanged;
        m_verticalOffsetTextControl.ValueText = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).ToString(0.0, true, true);

        m_btnVerticalOffsetHistory = GetUIFactory().CreateBitmapButtonControl(UIBitmapButton.History, false);
        m_btnVerticalOffsetHistory.ApplicationData = CheckReportOffsetHelpType.VerticalOffset;
        m_btnVerticalOffsetHistory.Click += new EventHandler(OnOrientationHistoryClicked);
        m_verticalOffsetTextControl.AddBitmapButton(m_btnVerticalOffsetHistory);

        IGCCompoundControl offsetCompoundControl = GetUIFactory().CreateCompoundControl();
        offsetCompoundControl.AddBottomControl(orientationTextControl);
        offsetCompoundControl.AddBottomControl(m_stationOffsetTextControl);
        offsetCompoundControl.AddBottomControl(m_inwardOffsetTextControl);
        offsetCompoundControl.AddBottomControl(m_verticalOffsetTextControl);
        offsetCompoundControl.ShouldShowDivider = true;
        panel.AddControl(offsetCompoundControl);
    }

    /// <summary>
    /// Rebuilds the list of criterion, notes, photo and fail-all controls that OnCreatePanel adds
    /// to the panel.
    /// </summary>
    private void CreateCriteriaControls()
    {
        m_UIControlList.Clear();
        m_genericCriteria = GetData(WorkflowArgsConstants.GenericCriterionList) as IEnumerable<IGCInspectionDesignCriterion>;

        if (m_genericCriteria != null && m_CriteriaUIList.Count <= 0)
        {
            // The index starts at 1 and gives each row's text an automation ID such as Criteria1,
            // Criteria2 and so on.
            int criteriaIndex = 1;
            foreach (IGCInspectionDesignCriterion theCriteria in m_genericCriteria)
            {
                CriterionRow theRow = new CriterionRow();
                theRow.RefreshRequested += OnCriterionRefreshRequested;
                m_criteriaControl = theRow.Build(uiFactory, theCriteria, m_CheckData, criteriaIndex++);
                m_UIControlList.Add(m_criteriaControl);
                m_CriteriaUIList.Add(theRow);
            }
        }
        else if (m_CriteriaUIList.Count > 0)
        {
            foreach (CriterionRow theRow in m_CriteriaUIList)
            {
                m_UIControlList.Add(theRow.Control);
            }
        }

        // The notes field is created anew on each call, so any earlier notes control is replaced.
        m_notesTextControl = uiFactory.CreateEditableTextControl();
        m_notesTextControl.ValueWidthType = UIControlWidthType.Stretchable;
        m_notesTextControl.WordWrap = true;
        m_notesTextControl.SetHeightNum(3);
        m_notesTextControl.LabelText = SCS900Strings.Lbl_Notes;
        m_UIControlList.Add(m_notesTextControl);

        // A first photo row is made only when none exist; existing rows are re-added in their
        // current order.
        if (photoEditors.Count == 0)
        {
            IGCEditableTextControl theCameraControl = AddPhotoCapturer();
            photoEditors.Add(theCameraControl);
        }

        foreach (IGCEditableTextControl theControl in photoEditors)
        {
            m_UIControlList.Add(theControl);
        }

        m_allFailButton = uiFactory.CreateButtonGroupControl();
        m_allFailButton.AddButton(SCS900Strings.Btn_FailReport, OnAllCriteriaFailed);
        m_UIControlList.Add(m_allFailButton);
    }

    /// <summary>
    /// Returns the file name with its bracketed counter raised by one, or adds one: photo.jpg gives
    /// photo(1).jpg and photo(3).jpg gives photo(4).jpg; a name with no base part gives an empty
    /// string.
    /// </summary>
    private string GetUniqueFilename(string fileName)
    {
        string ext = Path.GetExtension(fileName);
        string name = Path.GetFileNameWithoutExtension(fileName);

        if (String.IsNullOrEmpty(name))
        {
            return "";
        }

        int index = name.Length - 2;
        // Names shorter than three characters, or not ending in a digit followed by ')', get "(0)"
        // appended so the steps below always find a counter.
        if (name.Length < 3 || name[name.Length - 1] != ')' || !char.IsDigit(name[index]))
        {
            name += "(0)";
            index = name.Length - 2;
        }
        else
        {
            // Walks back over the digits before ')'; for photo(3) it stops at '(' and moves
            // forward one, so index points at the first digit.
            while (index >= 0 && char.IsDigit(name[index]))
            {
                index--;
            }
            // Digits in brackets not opened by '(' do not count as a counter, so "(0)" is appended
            // after them.
            if (name[index] != '(')
            {
                name += "(0)";
                index = name.Length - 2;
            }
            else
            {
                index++;
            }
        }

        ulong counter;
        try
        {
            // A counter too large for ulong fails to parse and is treated as 0, so the result gets
            // counter 1.
            counter = ulong.Parse(name.Substring(index, name.Length - index - 1));
        }
        catch (Exception)
        {
            counter = 0;
        }

        // The base name ends just before '('; for photo(3) it is "photo".
        string baseName = name.Substring(0, index - 1);
        // A counter at ulong.MaxValue starts over at 1 instead of overflowing.
        if (counter != ulong.MaxValue)
        {
            counter++;
        }
        else
        {
            counter = 1;
        }

        return baseName + "(" + counter.ToString() + ")" + ext;
    }

    /// <summary>
    /// Asks whether to fail the whole report; on Yes it sets the fail-all flag before posting OK,
    /// so validation and the action see it.
    /// </summary>
    private void ShowQueryFailWholeReport(IGCExpandablePanel panel)
    {
        if (ShowMessageBox(SCS900Strings.Title_Info, SCS900Strings.Query_FailWholeReport, MessageBoxType.YesNo) == MessageBoxResultType.Yes)
        {
            m_bAllFailClicked = true;
            PostOKEvent();
        }
    }

    /// <summary>
    /// Copies the previous report's answers into the rows; if any row already has an answer, the
    /// user is asked once whether to overwrite, and declining leaves every row as it is.
    /// </summary>
    private void CopyLastReport()
    {
        bool bHandled = false;
        foreach (CriterionRow row in m_CriteriaUIList)
        {
            if (row.HasAnswer)
            {
                if (ShowYesNoMessage(SCS900Strings.Warning_OverwriteCheckResults) == MessageBoxResultType.Yes)
                {
                    CopyPreviousInspectionResults();
                }
                bHandled = true;
                break;
            }
        }

        if (!bHandled)
        {
            CopyPreviousInspectionResults();
        }
    }

    /// <summary>
    /// Reads the previous inspection point's stored results and sets the rows in index order; only
    /// a Pass result becomes pass, and every other result becomes fail.
    /// </summary>
    private bool CopyPreviousInspectionResults()
    {
        JOB_INSPECTION_RESULT[] criteriaList = (JOB_INSPECTION_RESULT[])((IGCShapeObject)m_CheckData.PreviousInspectionPoint)[PointAttributes.InspectionCritieraResults];

        var previousCriteria = SCS900ShapeObjectDB.Instance.InspectionDataManager.GetCriteriaCollectionFromResults(criteriaList);

        for (int i = 0; i < previousCriteria.Count; ++i)
        {
            m_CriteriaUIList[i].SetResult(criteriaList[i].eInspectionResult == jobInspectionResultType.Pass);
        }

        return true;
    }

    /// <summary>
    /// Stores UseDesignName as 0 when the box is checked and 1 when not; unchecking also restores
    /// the name and code from the args, with the code taken from the key name entry.
    /// </summary>
    private void OnEditPointNamesItemClick(int index)
    {
        SetIntParamValue(CheckMarkingWorkflowArgs.UseDesignName, m_editPointNamesCheckBox.IsChecked(index) ? 0 : 1);

        if (!m_editPointNamesCheckBox.IsChecked(index))
        {
            m_pointNameEditTextControl.ValueText = (NLSmartString)GetData(WorkflowArgsConstants.CheckPointName);

            string str = "";
            if (GetData(WorkflowArgsConstants.CheckPointKeyName) != null)
            {
                str = GetData(WorkflowArgsConstants.CheckPointKeyName).ToString();
            }
            m_pointCodeEditTextControl.ValueText = NLSmartString.FromFixedText(str);
        }
    }

    /// <summary>
    /// Validation order: fail-all needs notes, otherwise every criterion needs an answer; then the
    /// point name must be non-empty, valid and unused; only then are the results written to the
    /// args.
    /// </summary>
    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        errorMsg = NLSmartString.Empty;

        IDoubleFormatter formatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits);

        // Each offset field present is parsed with the three-digit formatter.
        if (m_stationOffsetTextControl != null)
        {
            formatter.FromString(m_stationOffsetTextControl.ValueText.ToString());
        }
        if (m_inwardOffsetTextControl != null)
        {
            formatter.FromString(m_inwardOffsetTextControl.ValueText.ToString());
        }
        if (m_verticalOffsetTextControl != null)
        {
            formatter.FromString(m_verticalOffsetTextControl.ValueText.ToString());
        }

        if (m_bAllFailClicked)
        {
            if (m_notesTextControl.ValueText.IsEmpty())
            {
                errorMsg = SCS900Strings.Err_NotesRequiredWhenFailAll;
                // The fail-all flag is reset so the user must confirm the fail-all again after
                // adding notes.
                m_bAllFailClicked = false;
                return false;
            }
        }

        if (!m_bAllFailClicked)
        {
            foreach (CriterionRow row in m_CriteriaUIList)
            {
                if (!row.HasAnswer)
                {
                    errorMsg = SCS900Strings.Err_CheckCriterionNeedPassOrFail;
                    return false;
                }
            }
        }

        if (m_pointNameEditTextControl.ValueText.IsEmpty())
        {
            errorMsg = SCS900Strings.Err_ValueCannotBeEmpty;
            return false;
        }

        if (!SCS900ShapeObjectDB.Instance.IsValidPointName(m_pointNameEditTextControl.ValueText.ToString(), true))
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        // A taken name is replaced with the next free one and validation fails, so the user sees
        // and can accept the new name on the next confirm.
        if (SCS900ShapeObjectDB.Instance.GetPointByName(m_pointNameEditTextControl.ValueText.ToString()) != null)
        {
            String nextName = SCS900ShapeObjectDB.Instance.GetNextAvailablePointName(m_pointNameEditTextControl.ValueText.ToString());

            m_pointNameEditTextControl.ValueText = NLSmartString.FromFixedText(nextName);
            errorMsg = SCS900Strings.Err_PtNameExistsNextIsFormat(m_pointNameEditTextControl.ValueText);

            return false;
        }

        if (!m_bAllFailClicked)
        {
            // OverWriteCheckReport ends true only when every row passed, or when there are no
            // rows; the first failed row sets it false and stops the loop.
            if (m_CriteriaUIList.Count > 0)
            {
                foreach (CriterionRow row in m_CriteriaUIList)
                {
                    // IsPassed also writes the pass state onto the row's criterion, so the
                    // criteria list stored just below carries the answers.
                    if (!row.IsPassed)
                    {
                        SetData(WorkflowArgsConstants.OverWriteCheckReport, false);
                        break;
                    }
                    else
                    {
                        SetData(WorkflowArgsConstants.OverWriteCheckReport, true);
                    }
                }
            }
            else
            {
                SetData(WorkflowArgsConstants.OverWriteCheckReport, true);
            }

            SetData(WorkflowArgsConstants.ResultFailAll, false);
        }
        else
        {
            SetData(WorkflowArgsConstants.OverWriteCheckReport, false);
            SetData(WorkflowArgsConstants.ResultFailAll, true);
        }

        SetData(WorkflowArgsConstants.GenericCriterionList, m_genericCriteria);

        if (m_editPointNamesCheckBox != null)
        {
            SetIntParamValue(CheckMarkingWorkflowArgs.UseDesignName, m_editPointNamesCheckBox.IsChecked(m_iEditPointNamesIndex) ? 0 : 1);
        }

        SetData(WorkflowArgsConstants.CheckPointName, m_pointNameEditTextControl.ValueText);
        SetData(WorkflowArgsConstants.CheckPointCode, m_pointCodeEditTextControl.ValueText);

        // save the last point name for search workflow
        SetParamValue(CheckMarkingWorkflowArgs.LastCheckPointName, m_pointNameEditTextControl.ValueText);

        SetData(WorkflowArgsConstants.Notes, m_notesTextControl.ValueText);
        GlobalData.bStakeReportDiagram = false;

        // The list is cleared first so a repeated validation does not add photos twice; empty rows
        // are skipped and only file names are kept.
        m_singleShotPhotos.Clear();
        foreach (IGCEditableTextControl textControl in photoEditors)
        {
            string controlData = textControl.ValueText.ToString();
            if (controlData.Length != 0)
            {
                m_singleShotPhotos.Add(controlData);
            }
        }

        SetData(WorkflowArgsConstants.ImageAssignment, m_singleShotPhotos.ToArray());

        return true;
    }

    /// <summary>
    /// Creates the check point through the data model callback, then sends an issue when any
    /// criterion failed, the whole report was failed, or a reinspection point is flagged for
    /// upload.
    /// </summary>
    protected override bool OnAction()
    {
        bool bAnyFailed = false;
        // The loop reads IsPassed on every row without stopping early, so each criterion's pass
        // state is updated.
        foreach (CriterionRow row in m_CriteriaUIList)
        {
            if (!row.IsPassed)
            {
                bAnyFailed = true;
            }
        }

        CreateCheckPointCallback cb = ((ICheckReportDataModel)GetData(WorkflowArgsConstants.CheckReportDataModel)).CreateCheckPointHandler;
        IGCPoint newlyCreatedCheckPoint = null;
        // With no callback no point is created and no issue is sent.
        if (cb != null)
        {
            newlyCreatedCheckPoint = cb(Args);

            if (bAnyFailed || m_bAllFailClicked)
            {
                return SendCheckReportIssue();
            }

            if (GlobalData.bIsReinspection &&
                SCS900ShapeObjectDB.Instance.InspectionDataManager.IsIssueToBeUploaded(newlyCreatedCheckPoint))
            {
                return SendCheckReportIssue();
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the upload command until it succeeds or the user declines a retry after a cancel or
    /// failure; it returns true in every case, so a failed upload does not block the action.
    /// </summary>
    private bool SendCheckReportIssue()
    {
        SendCheckReportIssueToServerCommand command = new SendCheckReportIssueToServerCommand(this);
        while (true)
        {
            this.RunCommandUntilFinish(command);

            if (command.IsCancelled)
            {
                if (ShowYesNoMessage(NLSmartString.FromFixedText(SCS900Strings.Title_Warning, SCS900Strings.Msg_IssueReportUploadCancelled, SCS900Strings.Query_Retry)) == MessageBoxResultType.Yes)
                {
                    continue;
                }
                break;
            }

            if (!command.IsSuccess)
            {
                // Uses the generic failure text when the command gave no error message, otherwise
                // includes that message.
                NLSmartString errText = (command.LastErrorMsg.IsEmpty()) ?
                    NLSmartString.FromFixedText(SCS900Strings.Title_Warning, SCS900Strings.Err_IssueUploadFailed_NoAddtMsg, SCS900Strings.Query_Retry) :
                    NLSmartString.FromFixedText(SCS900Strings.Title_Warning, SCS900Strings.Err_IssueUploadFailedFormat(command.LastErrorMsg), SCS900Strings.Query_Retry);

                if (this.ShowYesNoMessage(errText) == MessageBoxResultType.Yes)
                {
                    continue;
                }
            }
            break;
        }
        return true;
    }

    #region event handlers
    void ImageValueEditing(object sender, EventArgs e)
    {
        // Let the pending events finish before moving the focus to the browse button
        Action syn = () =>
        {
            m_fileBrowseButton.Focus();
            OnChoosePhotoClicked(sender, e);
        };

        ((IGCUIControl)GetUIFactory().GetActiveForm()).BeginInvoke(syn);
    }

    /// <summary>
    /// Each offset change is written into the data model right away; text that fails to parse sets
    /// the offset to 0.0.
    /// </summary>
    void OnStationOffsetTextChanged(object sender, EventArgs e)
    {
        try
        {
            m_CheckData.MeasurementStationOffset = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).FromString(m_stationOffsetTextControl.ValueText.ToString());
        }
        catch
        {
            m_CheckData.MeasurementStationOffset = 0.0;
        }
    }

    void OnInwardOffsetTextChanged(object sender, EventArgs e)
    {
        try
        {
            m_CheckData.MeasurementInwardOffset = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).FromString(m_inwardOffsetTextControl.ValueText.ToString());
        }
        catch
        {
            m_CheckData.MeasurementInwardOffset = 0.0;
        }
    }

    void OnVerticalOffsetTextChanged(object sender, EventArgs e)
    {
        try
        {
            m_CheckData.MeasurementElevationOffset = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.ThreeDigits).FromString(m_verticalOffsetTextControl.ValueText.ToString());
        }
        catch
        {
            m_CheckData.MeasurementElevationOffset = 0.0;
        }
    }

    /// <summary>
    /// Passes the clicked button's offset type to the orientation workflow through the args, then
    /// runs it.
    /// </summary>
    void OnOrientationHistoryClicked(object sender, EventArgs e)
    {
        SetData(WorkflowArgsConstants.SelectedOrientationOptions, (CheckReportOffsetHelpType)((IGCUIControl)sender).ApplicationData);

        IWorkflow theOrientationWorkflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.InsertNewCheckOffsetOrientation);

        ExecuteWorkflow(theOrientationWorkflow);
    }

    /// <summary>
    /// Adds an empty photo row just before the fail-all button, up to MaxPhotoCount rows.
    /// </summary>
    void OnAddPhotoRow(object sender, EventArgs e)
    {
        if (photoEditors.Count >= MaxPhotoCount)
        {
            return;
        }
        photoPath = string.Empty;
        IGCEditableTextControl theNewControl = AddPhotoCapturer();
        photoEditors.Add(theNewControl);
        criteriaPanel.AddControlBefore(theNewControl, m_allFailButton);
        RefreshPanelDisplay(true);
    }

    /// <summary>
    /// Removes the clicked photo row from the list and the panel, refreshes, then disposes it.
    /// </summary>
    void OnDeletePhotoRow(object sender, EventArgs e)
    {
        IGCEditableTextControl theControl = ((IGCUIControl)sender).ApplicationData as IGCEditableTextControl;

        if (photoEditors.Count == 1)
        {
            // the last row stays, so only reset its value
            photoPath = string.Empty;
            theControl.ValueText = NLSmartString.Empty;
            return;
        }

        photoEditors.Remove(theControl);
        criteriaPanel.RemoveControl(theControl);
        RefreshPanelDisplay(true);
        ((IDisposable)theControl).Dispose();
    }

    /// <summary>
    /// A criterion row asks for a redraw after its answer is cleared by a measurement change.
    /// </summary>
    void OnCriterionRefreshRequested()
    {
        RefreshPanelDisplay();
    }

    void OnCopyReportClicked(object sender, EventArgs e)
    {
        CopyLastReport();
    }

    void OnAllCriteriaFailed(object sender, EventArgs e)
    {
        ShowQueryFailWholeReport(criteriaPanel);
    }
    #endregion // event handlers

    /// <summary>
    /// One criterion line with its question text and sticky pass and fail buttons; pass and fail
    /// exclude each other and both can be off; Build must be called before the other members are
    /// used.
    /// </summary>
    internal class CriterionRow
    {
        #region Private Members
        private ICheckReportDataModel m_DataModel;
        private IGCCompoundControl m_criteriaMainGroup;
        private IGCStaticTextControl m_criteriaStaticTextControl;
        private IGCBitmapButtonControl m_passControl;
        private IGCBitmapButtonControl m_failControl;
        private IGCUIFactory m_UIFactory;
        private IGCInspectionDesignCriterion m_Criteria;
        /// <summary>
        /// Report view of the criterion made from the data model; it supplies the tolerance state,
        /// the extra bottom controls and the text shown for the row.
        /// </summary>
        public ICheckReportCriterion reportCriterion;
        private bool m_bPassed;
        private bool m_bFailed;
        #endregion // Private Members

        #region Events
        public event System.Action RefreshRequested;
        #endregion Events

        #region Public Properties

        public CheckToleranceStates? CriterionToleranceState
        {
            get
            {
                if (null != reportCriterion)
                {
                    return reportCriterion.ToleranceState;
                }
                return null;
            }
        }

        public IGCCompoundControl Control
        {
            get
            {
                return m_criteriaMainGroup;
            }
        }

        /// <summary>
        /// Reading this also writes the result onto the criterion's PassedInspection, so each read
        /// keeps the criterion in step with the buttons.
        /// </summary>
        public bool IsPassed
        {
            get
            {
                if (m_bPassed == true)
                {
                    if (m_Criteria != null)
                    {
                        m_Criteria.PassedInspection = true;
                    }
                    return true;
                }

                if (m_Criteria != null)
                {
                    m_Criteria.PassedInspection = false;
                }
                return false;
            }
        }

        public bool HasAnswer
        {
            get
            {
                return m_bFailed || m_bPassed;
            }
        }

        public string CriteriaGuidText
        {
            get
            {
                if (m_Criteria == null)
                {
                    return String.Empty;
                }
                return m_Criteria.CriteriaGuid.ToString();
            }
        }

        /// <summary>
        /// Falls back to the displayed text when the row has no criterion.
        /// </summary>
        public string QuestionText
        {
            get
            {
                if (m_Criteria != null)
                {
                    return m_Criteria.CriteriaQuestion.ToString();
                }

                return m_criteriaStaticTextControl.StaticText.ToString();
            }
        }
        #endregion Public Properties

        #region Public UI Creation

        /// <summary>
        /// Creates the report criterion, subscribes to measurement changes, builds the controls and
        /// fills the row text; the fail button is added to the right side before the pass button.
        /// </summary>
        public IGCCompoundControl Build(IGCUIFactory UIFactory, IGCInspectionDesignCriterion criteria, ICheckReportDataModel DataModel, int iIndex)
        {
            m_Criteria = criteria;
            m_DataModel = DataModel;
            reportCriterion = DataModel.GenerateReportCriterion(criteria);
            reportCriterion.DataModel.MeasuredLocationChanged += OnMeasuredLocationChanged;

            SetupUI(UIFactory, iIndex);

            IGCUIControl[] bottomControls = reportCriterion.GetBottomControls(UIFactory);

            m_criteriaMainGroup.AddLeftControl(m_criteriaStaticTextControl);
            m_criteriaMainGroup.AddRightControl(m_failControl);
            m_criteriaMainGroup.AddRightControl(m_passControl);

            if (bottomControls != null)
            {
                foreach (IGCUIControl theControl in bottomControls)
                {
                    m_criteriaMainGroup.AddBottomControl(theControl);
                }
            }

            UpdateStaticText();
            return m_criteriaMainGroup;
        }

        /// <summary>
        /// When a measurement change affects this criterion, any answer is cleared and the text
        /// rebuilt, since the result no longer matches the measurement.
        /// </summary>
        private void OnMeasuredLocationChanged(MeasureChangeFlags flags)
        {
            if (!reportCriterion.IsAffectedByMeasurementChange(flags))
            {
                return;
            }
            m_failControl.Pressed = false;
            m_passControl.Pressed = false;
            m_bFailed = false;
            m_bPassed = false;
            UpdateStaticText();
            RefreshRequested?.Invoke();
        }

        private void UpdateStaticText()
        {
            m_criteriaStaticTextControl.StaticText = m_DataModel.BuildCriteriaText(reportCriterion);
        }

        private void SetupUI(IGCUIFactory UIFactory, int iIndex)
        {
            m_UIFactory = UIFactory;
            m_criteriaMainGroup = m_UIFactory.CreateCompoundControl();
            m_criteriaMainGroup.ShouldShowDivider = true;

            m_criteriaStaticTextControl = m_UIFactory.CreateStaticTextControl();
            m_criteriaStaticTextControl.IsMultiLine = true;
            m_criteriaStaticTextControl.AutoWidth = 80;

            m_criteriaStaticTextControl.AutomationID = @"Criteria" + iIndex;

            m_passControl = m_UIFactory.CreateBitmapButtonControl(UIBitmapButton.Pass);
            m_passControl.IsStickyButton = true;
            m_passControl.Click += OnPassClick;

            m_failControl = m_UIFactory.CreateBitmapButtonControl(UIBitmapButton.Fail);
            m_failControl.IsStickyButton = true;
            m_failControl.Click += OnFailClick;
        }

        #endregion

        #region Pass Fail control handling

        /// <summary>
        /// Clears both buttons first, then selects exactly one of them.
        /// </summary>
        public void SetResult(bool bPassed)
        {
            ClearResult();
            if (bPassed)
            {
                SelectPass();
                return;
            }
            SelectFail();
        }

        private void ClearResult()
        {
            m_failControl.Pressed = false;
            m_passControl.Pressed = false;
            m_bFailed = false;
            m_bPassed = false;
        }

        private void SelectPass()
        {
            m_passControl.Pressed = true;
            m_failControl.Pressed = false;
            m_bPassed = true;
            m_bFailed = false;
        }

        private void SelectFail()
        {
            m_failControl.Pressed = true;
            m_passControl.Pressed = false;
            m_bFailed = true;
            m_bPassed = false;
        }
        #endregion Pass Fail control handling

        #region event handlers
        /// <summary>
        /// Clicking fail toggles it: the first click selects fail, a second clears the answer; no
        /// confirmation is asked.
        /// </summary>
        private void OnFailClick(object sender, EventArgs e)
        {
            if (m_bFailed == false)
            {
                SelectFail();
                return;
            }
            ClearResult();
        }

        /// <summary>
        /// Clicking pass when not yet passed may ask for confirmation; declining unpresses the
        /// button and leaves the earlier answer; clicking again when passed clears the answer.
        /// </summary>
        private void OnPassClick(object sender, EventArgs e)
        {
            NLSmartString warningMsg = null;
            MessageBoxResultType answer;

            if (m_bPassed == false)
            {
                // The out-of-tolerance warning is skipped with low-accuracy GNSS, but the
                // unsupported design value warning is still checked.
                bool bLowAccuracyGnss = reportCriterion.DataModel.UsingLowAccuracyGNSS;
                if (!bLowAccuracyGnss)
                {
                    // Verify the instrument is in tolerance
                    if (reportCriterion.ToleranceState != null && reportCriterion.ToleranceState == CheckToleranceStates.OutsideAbsoluteTolerance)
                    {
                        warningMsg = NLSmartString.FromFixedText(SCS900Strings.Title_Warning, SCS900Strings.Warning_PosOutOfTolerance, SCS900Strings.Query_PassItAnyway);
                        answer = m_UIFactory.ShowMessageBox(SCS900Strings.Title_Question, warningMsg, MessageBoxType.YesNo);
                        if (answer != MessageBoxResultType.Yes)
                        {
                            m_passControl.Pressed = false;
                            return;
                        }
                    }
                }
                if (reportCriterion.WasDesignValueNotSupported)
                {
                    warningMsg = NLSmartString.FromFixedText(SCS900Strings.Title_Warning, SCS900Strings.Warning_UnknownDesignValueType, SCS900Strings.Query_PassItAnyway);
                    answer = m_UIFactory.ShowMessageBox(SCS900Strings.Title_Question, warningMsg, MessageBoxType.YesNo);
                    if (answer != MessageBoxResultType.Yes)
                    {
                        m_passControl.Pressed = false;
                        return;
                    }
                }
            }

            if (m_bPassed == true)
            {
                ClearResult();
            }
            else
            {
                SelectPass();
            }
        }
        #endregion // event handlers
    }
}
