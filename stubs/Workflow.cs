// Stand-in for the host application's workflow framework; not part of the project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Framework.Workflow
{
    public enum WORKFLOW_TYPE
    {
        CaptureImage, FilePicker, ImageChoose, InsertNewCheckOffsetOrientation, LogDataBaseFiles, PointTextReport,
        SearchForPtsFromCheckLocation, SetDatabaseReportCMD, StakeoutPoints, WF_STATUS_AND_CONTROL,
        connectTheodoliteInstrument, measureInstrument, stepMeasure
    }

    public interface IWorkflowArgs
    {
        object GetData(string key);
        void SetData(string key, object value);
    }

    /// <summary>Workflow data; keys it does not hold fall back to the parent's.</summary>
    public class WorkflowArgs : IWorkflowArgs
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>The keys set since the host last cleared it.</summary>
        public readonly List<string> SetKeys = new List<string>();
        public IWorkflowArgs Parent;
        public object GetData(string key) => Values.TryGetValue(key, out object v) ? v : Parent?.GetData(key);
        public void SetData(string key, object value)
        {
            Values[key] = value;
            if (!SetKeys.Contains(key))
                SetKeys.Add(key);
        }
    }

    public interface IWorkflow
    {
        IWorkflowArgs Args { get; }
        bool Run();
    }

    public class WorkflowManager
    {
        public const string MEASURE_MODE_ARG = "MeasureMode";
        public static WorkflowManager Instance { get; } = new WorkflowManager();

        readonly Dictionary<WORKFLOW_TYPE, Func<IWorkflowArgs, IWorkflow>> m_factories = new Dictionary<WORKFLOW_TYPE, Func<IWorkflowArgs, IWorkflow>>();
        internal readonly Stack<IWorkflow> Running = new Stack<IWorkflow>();

        public void Register(WORKFLOW_TYPE type, Func<IWorkflowArgs, IWorkflow> factory) { m_factories[type] = factory; }

        public IWorkflow CreateWorkflow(WORKFLOW_TYPE type)
        {
            WorkflowArgs args = type == WORKFLOW_TYPE.CaptureImage ? new TakePhotoArgs() : new WorkflowArgs();
            args.Parent = Running.Count > 0 ? Running.Peek().Args : null;
            return m_factories.TryGetValue(type, out var factory) ? factory(args) : new HostWorkflow(type, args);
        }

        public WorkflowArgsQuickModifier CreateWorkflowArgsQuickModifier(Type argsType) => new WorkflowArgsQuickModifier();
    }

    public class WorkflowArgsQuickModifier
    {
        public void SetBoolValue(BoolParam param, bool value) { param.BoolValue = value; }
        public void SetValue(Param param, NLSmartString value) { param.Value = value; }
    }

    public abstract class AsynchronousCommand
    {
        protected AsynchronousCommand(WorkflowPanelTask task) { }
        public virtual bool IsCancelEnabled => true;
        public bool IsCancelled { get; internal set; }
        protected internal abstract bool OnStart();
        protected internal abstract bool OnExecute();
        protected internal abstract bool OnFinish();
        protected internal abstract bool OnCancel();
        protected void UpdateWaitMessageBox(NLSmartString msg) { HostScreen.Show("[wait] " + msg); }
    }

    public abstract class WorkflowPanelTask
    {
        protected WorkflowPanelTask(IWorkflowArgs args) { Args = args; }
        public IWorkflowArgs Args { get; }
        public abstract NLSmartString TaskName { get; }
        protected virtual bool ShouldShowKeyboard => true;
        internal PanelBasedWorkflow Owner;
        internal readonly GCPanel Panel = new GCPanel();
        internal GCUIFactory Factory;
        internal NLSmartString ActionText;
        internal bool? OkShown, CancelShown;
        AsynchronousCommand m_preCommand;
        Action m_preCommandDone;

        protected internal virtual bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory) => true;
        protected internal virtual bool OnValidateData(out NLSmartString errorMsg) { errorMsg = NLSmartString.Empty; return true; }
        protected internal virtual bool OnAction() => true;
        protected internal virtual void OnDestroyPanel() { }

        internal void CreatePanel(PanelBasedWorkflow owner, GCUIFactory factory)
        {
            Owner = owner;
            Factory = factory;
            OnCreatePanel(Panel, factory);
            if (m_preCommand != null)
            {
                RunCommandUntilFinish(m_preCommand);
                m_preCommandDone?.Invoke();
            }
        }

        public object GetData(string key) => Args.GetData(key);
        public void SetData(string key, object value) { Args.SetData(key, value); }
        public bool ExecuteWorkflow(IWorkflow workflow) => workflow.Run();
        protected IGCUIFactory GetUIFactory() => Factory;
        protected void SetPreCommand(AsynchronousCommand command, Action done) { m_preCommand = command; m_preCommandDone = done; }
        protected void SetActionButtonText(NLSmartString text) { ActionText = text; }
        protected void ShowOkButton(bool show) { OkShown = show; }
        protected void ShowCancelButton(bool show) { CancelShown = show; }
        protected void RefreshPanelDisplay(bool all = false) { }
        protected void PostOKEvent() { Owner.OkPosted = true; }
        protected void SetParamValue(Param param, NLSmartString value) { param.Value = value; }
        protected void SetIntParamValue(IntParam param, int value) { param.IntValue = value; }
        protected void SetBoolParamValue(BoolParam param, bool value) { param.BoolValue = value; }
        protected void ShowErrorMessage(NLSmartString msg) { HostScreen.MessageBox(null, msg, MessageBoxType.OkOnly); }
        protected MessageBoxResultType ShowYesNoMessage(NLSmartString msg) => HostScreen.MessageBox(null, msg, MessageBoxType.YesNo);
        protected MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString msg, MessageBoxType type) => HostScreen.MessageBox(title, msg, type);

        /// <summary>Runs the command; a wait box that can be cancelled asks the user first.</summary>
        protected void RunCommandUntilFinish(AsynchronousCommand command)
        {
            command.IsCancelled = false;
            if (!command.OnStart())
                return;
            if (command.IsCancelEnabled && (HostScreen.Ask("[wait] press enter, or type cancel") ?? "cancel") == "cancel")
            {
                command.OnCancel();
                command.IsCancelled = true;
                return;
            }
            if (command.OnExecute())
                command.OnFinish();
        }
    }

    /// <summary>Runs its tasks' panels on the console screen.</summary>
    public abstract class PanelBasedWorkflow : IWorkflow
    {
        protected PanelBasedWorkflow(IWorkflowArgs args) { Args = args; }
        public IWorkflowArgs Args { get; }
        public virtual NLSmartString WorkflowName => NLSmartString.Empty;
        public virtual bool IsTransparentWindow => false;

        WorkflowPanelTask m_initial, m_final, m_active;
        WorkflowPanelTask[] m_tabs;
        Func<WorkflowPanelTask> m_tabSelector;
        NLSmartString m_actionText = NLSmartString.FromFixedText("OK"), m_cancelText = NLSmartString.FromFixedText("Cancel");
        bool m_okShown = true;
        internal bool OkPosted;

        protected void AddInitialTask(WorkflowPanelTask task) { m_initial = task; }
        protected void SetFinalTask(WorkflowPanelTask task) { m_final = task; }
        protected void EnableTabView(WorkflowPanelTask[] tabs, Func<WorkflowPanelTask> selector, bool enable) { m_tabs = tabs; m_tabSelector = selector; }
        protected WorkflowPanelTask GetActiveTask() => m_active;
        protected void SetActionButtonText(NLSmartString text) { m_actionText = text; }
        protected void ShowOkButton(bool show) { m_okShown = show; }
        protected void SetCancelButtonText(NLSmartString text) { m_cancelText = text; }
        protected object GetData(string key) => Args.GetData(key);
        protected void SetData(string key, object value) { Args.SetData(key, value); }
        protected bool ExecuteWorkflow(IWorkflow workflow) => workflow.Run();

        protected virtual bool OnInit() => true;
        protected virtual bool OnWorkflowAccept() => true;
        protected virtual bool OnWorkflowCancel() => true;
        protected virtual void OnCleanUp() { }
        protected virtual void OnRightfunctionKey(object sender, EventArgs args) { }

        public bool Run()
        {
            WorkflowManager.Instance.Running.Push(this);
            try
            {
                OnInit();
                var factory = new GCUIFactory();
                WorkflowPanelTask[] tasks = m_tabs ?? new[] { m_initial };
                m_active = m_tabSelector != null ? m_tabSelector() : m_initial;
                foreach (WorkflowPanelTask task in tasks)
                    task.CreatePanel(this, factory);
                while (true)
                {
                    string line = OkPosted ? "ok" : ReadCommand();
                    OkPosted = false;
                    string[] words = (line ?? "cancel").Split(new[] { ' ' }, 3);
                    List<GCControl> lines = m_active.Panel.Lines();
                    try
                    {
                        switch (words[0])
                        {
                            case "type":
                            case "click":
                            case "check":
                                lines[int.Parse(words[1]) - 1].Act(words[0], words.Length > 2 ? words[2] : null);
                                break;
                            case "tab":
                                m_active = tasks[int.Parse(words[1]) - 1];
                                break;
                            case "key":
                                m_active.Panel.PressKey((Keys)Enum.Parse(typeof(Keys), words[1].Replace("ctrl+", "Control,"), true));
                                break;
                            case "fn":
                                OnRightfunctionKey(this, EventArgs.Empty);
                                break;
                            case "ok":
                                if ((m_active.OkShown ?? m_okShown) && Accept())
                                    return true;
                                break;
                            case "cancel":
                                if (OnWorkflowCancel())
                                {
                                    CleanUp(tasks);
                                    return false;
                                }
                                break;
                            default:
                                HostScreen.Show("commands: type N text, click N [k], check N, tab N, key ctrl+t, fn, ok, cancel");
                                break;
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                    {
                        HostScreen.Show("[error] " + line + ": " + e.Message);
                    }
                }
            }
            finally
            {
                WorkflowManager.Instance.Running.Pop();
            }
        }

        bool Accept()
        {
            if (!m_active.OnValidateData(out NLSmartString errorMsg))
            {
                HostScreen.MessageBox(null, errorMsg, MessageBoxType.OkOnly);
                return false;
            }
            // the tab shown is validated; every tab acts
            WorkflowPanelTask[] tasks = m_tabs ?? new[] { m_initial };
            if (!tasks.All(task => task.OnAction()) || !OnWorkflowAccept())
                return false;
            CleanUp(tasks);
            return true;
        }

        void CleanUp(WorkflowPanelTask[] tasks)
        {
            foreach (WorkflowPanelTask task in tasks)
                task.OnDestroyPanel();
            OnCleanUp();
        }

        string ReadCommand()
        {
            HostScreen.Show("== " + WorkflowName);
            if (m_tabs != null)
                HostScreen.Show("tabs: " + string.Join("  ", m_tabs.Select((t, i) => (t == m_active ? "*" : "") + (i + 1) + ":" + t.TaskName)));
            List<GCControl> lines = m_active.Panel.Lines();
            for (int i = 0; i < lines.Count; i++)
                HostScreen.Show((i + 1).ToString().PadLeft(3) + ". " + lines[i].Describe());
            var buttons = new List<string>();
            if (m_active.OkShown ?? m_okShown)
                buttons.Add("ok: " + (m_active.ActionText ?? m_actionText));
            if (m_active.CancelShown ?? true)
                buttons.Add("cancel: " + m_cancelText);
            return HostScreen.Ask(string.Join("  ", buttons));
        }
    }
}
