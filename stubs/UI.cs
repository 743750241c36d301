// Stand-in for the host application's UI control factory and console screen; not part of the project.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Data;

namespace Brimeto.SCS900.UI
{
    public enum UIControlWidthType { Default, Compact, Medium, Wide, Fixed, Stretchable }
    public enum UIBitmapButton { Pass, Fail, History, AddPhoto, SinglePhotoDelete, Camera, FileBrowse, ViewPhoto }
    public enum UIFontType { Normal, Bold }
    public enum MessageBoxType { OkOnly, YesNo }
    public enum MessageBoxResultType { OK, Cancel, Yes, No }
    public delegate void ItemClickHandler(int itemId);

    /// <summary>The console screen: what the user reads and types.</summary>
    public static class HostScreen
    {
        public static TextReader In = Console.In;
        public static TextWriter Out = Console.Out;

        public static void Show(string text) { Out.WriteLine(text); }

        /// <summary>Prints the prompt and reads the user's line; null at the end of input.</summary>
        public static string Ask(string prompt)
        {
            Out.Write(prompt + " > ");
            string line = In.ReadLine();
            Out.WriteLine(line ?? "");
            return line?.Trim();
        }

        public static bool AskYes(string prompt)
        {
            string answer = (Ask(prompt + " [yes/no]") ?? "").ToLowerInvariant();
            return answer == "y" || answer == "yes" || answer == "ok";
        }

        public static MessageBoxResultType MessageBox(NLSmartString title, NLSmartString msg, MessageBoxType type)
        {
            string text = (title == null || title.IsEmpty() ? "" : title + ": ") + msg;
            if (type == MessageBoxType.OkOnly)
            {
                Show("[message] " + text);
                return MessageBoxResultType.OK;
            }
            return AskYes("[question] " + text) ? MessageBoxResultType.Yes : MessageBoxResultType.No;
        }
    }

    public interface IGCUIControl
    {
        object ApplicationData { get; set; }
        string AutomationName { get; set; }
        string AutomationID { get; set; }
        bool Enabled { get; set; }
        int AutoWidth { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        void Focus();
        void BeginInvoke(Delegate method);
    }

    public interface IGCStaticTextControl : IGCUIControl
    {
        NLSmartString StaticText { get; set; }
        bool IsMultiLine { get; set; }
        bool HasBorder { get; set; }
        UIFontType TextFontType { get; set; }
    }

    public interface IGCEditableTextControl : IGCUIControl
    {
        NLSmartString LabelText { get; set; }
        NLSmartString ValueText { get; set; }
        bool ReadOnly { get; set; }
        UIControlWidthType ValueWidthType { get; set; }
        int MaxLength { get; set; }
        bool WordWrap { get; set; }
        void SetHeightNum(int lines);
        void AddBitmapButton(IGCBitmapButtonControl button);
        event EventHandler TextChanged;
        event EventHandler ValueEditing;
    }

    public interface IGCBitmapButtonControl : IGCUIControl
    {
        bool IsStickyButton { get; set; }
        bool Pressed { get; set; }
        event EventHandler Click;
    }

    public interface IGCCompoundControl : IGCUIControl
    {
        bool ShouldShowDivider { get; set; }
        void AddLeftControl(IGCUIControl control);
        void AddRightControl(IGCUIControl control);
        void AddBottomControl(IGCUIControl control);
    }

    public interface IGCBitmapControl : IGCUIControl
    {
        StringAlignment Alignment { get; set; }
        void SetBitmap(NLSmartBitmap bitmap, bool scale, string layout = null);
    }

    public interface IGCReportControl : IGCUIControl
    {
        void AddReportItem(ReportGroupItem item);
        void RemoveAllItems();
    }

    public interface IGCCheckBoxGroupControl : IGCUIControl
    {
        event ItemClickHandler ItemClick;
        int AddCheckBox(NLSmartString text);
        void SetChecked(int item, bool check);
        bool IsChecked(int item);
        void AttachControls(int item, IGCUIControl[] controls);
    }

    public interface IGCButtonGroupControl : IGCUIControl
    {
        void AddButton(NLSmartString text, EventHandler click);
    }

    public interface IGCStaticSpacerControl : IGCUIControl
    {
    }

    public interface IGCExpandablePanel
    {
        void AddControl(IGCUIControl control);
        void AddControlBefore(IGCUIControl control, IGCUIControl before);
        void RemoveControl(IGCUIControl control);
        void SetMainControl(IGCUIControl control, bool focus);
        event KeyEventHandler KeyUp;
    }

    public interface IGCUIFactory
    {
        IGCApplication Application { get; }
        IGCStaticTextControl CreateStaticTextControl();
        IGCEditableTextControl CreateEditableTextControl(bool numeric = false);
        IGCCompoundControl CreateCompoundControl();
        IGCBitmapControl CreateBitmapControl();
        IGCReportControl CreateReportControl();
        IGCCheckBoxGroupControl CreateCheckBoxGroupControl();
        IGCButtonGroupControl CreateButtonGroupControl();
        IGCStaticSpacerControl CreateStaticSpacerControl();
        IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton type, bool border = true);
        IGCBitmapButtonControl CreateCameraBitmapControl();
        IGCBitmapButtonControl CreateFileBrowseBitmapControl();
        IGCBitmapButtonControl CreateViewPhotoBitmapControl();
        MessageBoxResultType ShowMessageBox(NLSmartString msg, MessageBoxType type);
        MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString msg, MessageBoxType type);
        object GetActiveForm();
        NLSmartBitmap ScaleBitmap(NLSmartBitmap bitmap);
    }

    /// <summary>In-memory control: holds what the code sets; the screen's user acts on it.</summary>
    public class GCControl : IGCUIControl, IGCStaticTextControl, IGCEditableTextControl, IGCBitmapButtonControl, IGCCompoundControl,
        IGCBitmapControl, IGCReportControl, IGCCheckBoxGroupControl, IGCButtonGroupControl, IGCStaticSpacerControl, IDisposable
    {
        public readonly string Kind;
        public GCControl(string kind) { Kind = kind; }

        public object ApplicationData { get; set; }
        public string AutomationName { get; set; }
        public string AutomationID { get; set; }
        public bool Enabled { get; set; } = true;
        public int AutoWidth { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public void Focus() { }
        public void BeginInvoke(Delegate method) { method.DynamicInvoke(); }
        public void Dispose() { }

        // static and editable text
        public NLSmartString StaticText { get; set; } = NLSmartString.Empty;
        public bool IsMultiLine { get; set; }
        public bool HasBorder { get; set; }
        public UIFontType TextFontType { get; set; }
        public NLSmartString LabelText { get; set; } = NLSmartString.Empty;
        NLSmartString m_value = NLSmartString.Empty;
        public NLSmartString ValueText
        {
            get { return m_value; }
            set { m_value = value ?? NLSmartString.Empty; TextChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool ReadOnly { get; set; }
        public UIControlWidthType ValueWidthType { get; set; }
        public int MaxLength { get; set; }
        public bool WordWrap { get; set; }
        public void SetHeightNum(int lines) { }
        public readonly List<GCControl> BitmapButtons = new List<GCControl>();
        public void AddBitmapButton(IGCBitmapButtonControl button) { BitmapButtons.Add((GCControl)button); }
        public event EventHandler TextChanged;
        public event EventHandler ValueEditing;

        // bitmap button
        public bool IsStickyButton { get; set; }
        public bool Pressed { get; set; }
        public event EventHandler Click;

        // compound
        public bool ShouldShowDivider { get; set; }
        public readonly List<GCControl> Children = new List<GCControl>();
        public void AddLeftControl(IGCUIControl control) { Children.Add((GCControl)control); }
        public void AddRightControl(IGCUIControl control) { Children.Add((GCControl)control); }
        public void AddBottomControl(IGCUIControl control) { Children.Add((GCControl)control); }

        // bitmap
        public StringAlignment Alignment { get; set; }
        public NLSmartBitmap Bitmap;
        public void SetBitmap(NLSmartBitmap bitmap, bool scale, string layout = null) { Bitmap = bitmap; }

        // report
        public readonly List<ReportGroupItem> ReportItems = new List<ReportGroupItem>();
        public void AddReportItem(ReportGroupItem item) { ReportItems.Add(item); }
        public void RemoveAllItems() { ReportItems.Clear(); }

        // check boxes (their attached controls are the children)
        public readonly List<NLSmartString> Boxes = new List<NLSmartString>();
        readonly HashSet<int> m_checked = new HashSet<int>();
        public event ItemClickHandler ItemClick;
        public int AddCheckBox(NLSmartString text) { Boxes.Add(text); return Boxes.Count - 1; }
        public void SetChecked(int item, bool check) { if (check) m_checked.Add(item); else m_checked.Remove(item); }
        public bool IsChecked(int item) => m_checked.Contains(item);
        public void AttachControls(int item, IGCUIControl[] controls) { Children.AddRange(controls.Cast<GCControl>()); }

        // buttons
        public readonly List<KeyValuePair<NLSmartString, EventHandler>> Buttons = new List<KeyValuePair<NLSmartString, EventHandler>>();
        public void AddButton(NLSmartString text, EventHandler click) { Buttons.Add(new KeyValuePair<NLSmartString, EventHandler>(text, click)); }

        /// <summary>The control's screen line; null when it shows nothing of its own.</summary>
        public string Describe()
        {
            switch (Kind)
            {
                case "text": return StaticText.ToString();
                case "edit":
                    return LabelText + ": " + ValueText + (Enabled ? "" : " (disabled)")
                        + string.Concat(BitmapButtons.Select((b, k) => " (" + k + ":" + b.Kind + ")"));
                case "checkbox": return string.Join("  ", Boxes.Select((b, i) => (IsChecked(i) ? "[x] " : "[ ] ") + b));
                case "buttons": return string.Join("  ", Buttons.Select(b => "<" + b.Key + ">"));
                case "bitmap": return "bitmap " + Bitmap;
                case "report":
                    return "report" + string.Concat(ReportItems.SelectMany(g => g.Items).Select(i => "\n      " + i.Key + ": " + i.Value));
                case "compound": case "spacer": return null;
                default: return (Pressed ? "(pressed) " : "( ) ") + Kind;
            }
        }

        /// <summary>The screen's user types, clicks or checks this control.</summary>
        public void Act(string verb, string arg)
        {
            if (verb == "type")
            {
                if (ReadOnly) ValueEditing?.Invoke(this, EventArgs.Empty);
                else ValueText = NLSmartString.FromFixedText(arg);
            }
            else if (verb == "check")
            {
                int item = string.IsNullOrEmpty(arg) ? 0 : int.Parse(arg);
                SetChecked(item, !IsChecked(item));
                ItemClick?.Invoke(item);
            }
            else if (verb == "click")
            {
                int k = string.IsNullOrEmpty(arg) ? 0 : int.Parse(arg);
                if (BitmapButtons.Count > 0) BitmapButtons[k].Act("click", null);
                else if (Buttons.Count > 0) Buttons[k].Value(this, EventArgs.Empty);
                else
                {
                    if (IsStickyButton) Pressed = !Pressed;
                    Click?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>The panel a task fills.</summary>
    public class GCPanel : IGCExpandablePanel
    {
        public readonly List<GCControl> Controls = new List<GCControl>();
        public void AddControl(IGCUIControl control) { Controls.Add((GCControl)control); }
        public void AddControlBefore(IGCUIControl control, IGCUIControl before)
        {
            int i = Controls.IndexOf((GCControl)before);
            Controls.Insert(i < 0 ? Controls.Count : i, (GCControl)control);
        }
        public void RemoveControl(IGCUIControl control) { Controls.Remove((GCControl)control); }
        public void SetMainControl(IGCUIControl control, bool focus) { }
        public event KeyEventHandler KeyUp;
        public void PressKey(Keys keys) { KeyUp?.Invoke(this, new KeyEventArgs(keys)); }

        /// <summary>Every control with a line of its own, those inside compound controls and attached to check boxes too.</summary>
        public List<GCControl> Lines()
        {
            var lines = new List<GCControl>();
            Action<GCControl> add = null;
            add = c =>
            {
                if (c.Describe() != null) lines.Add(c);
                c.Children.ForEach(add);
            };
            Controls.ForEach(add);
            return lines;
        }
    }

    public class GCUIFactory : IGCUIFactory
    {
        public IGCApplication Application => HostApplication.Instance;
        public IGCStaticTextControl CreateStaticTextControl() => new GCControl("text");
        public IGCEditableTextControl CreateEditableTextControl(bool numeric = false) => new GCControl("edit");
        public IGCCompoundControl CreateCompoundControl() => new GCControl("compound");
        public IGCBitmapControl CreateBitmapControl() => new GCControl("bitmap");
        public IGCReportControl CreateReportControl() => new GCControl("report");
        public IGCCheckBoxGroupControl CreateCheckBoxGroupControl() => new GCControl("checkbox");
        public IGCButtonGroupControl CreateButtonGroupControl() => new GCControl("buttons");
        public IGCStaticSpacerControl CreateStaticSpacerControl() => new GCControl("spacer");
        public IGCBitmapButtonControl CreateBitmapButtonControl(UIBitmapButton type, bool border = true) => new GCControl(type.ToString());
        public IGCBitmapButtonControl CreateCameraBitmapControl() => new GCControl("Camera");
        public IGCBitmapButtonControl CreateFileBrowseBitmapControl() => new GCControl("FileBrowse");
        public IGCBitmapButtonControl CreateViewPhotoBitmapControl() => new GCControl("ViewPhoto");
        public MessageBoxResultType ShowMessageBox(NLSmartString msg, MessageBoxType type) => HostScreen.MessageBox(null, msg, type);
        public MessageBoxResultType ShowMessageBox(NLSmartString title, NLSmartString msg, MessageBoxType type) => HostScreen.MessageBox(title, msg, type);
        public object GetActiveForm() => new GCControl("form");
        public NLSmartBitmap ScaleBitmap(NLSmartBitmap bitmap) => bitmap;
    }
}
