/*
 * Builds an ASP.NET input form from a DataTable whose rows carry type, name, title and value
 * columns, and writes the posted values back into that same table. The constructor keeps the table
 * and the host control. RenderForm adds one HtmlTable to the host and turns each row into a label
 * cell plus an input control whose ID is "ctrl_" followed by the row's name. SaveForm later finds
 * each control by that same ID and stores its content in the row's value column, so both passes
 * must agree on names and types. On a postback the controls must be rebuilt before SaveForm can
 * read the posted values.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using Allavia.Quick;
using FredCK.FCKeditorV2;

namespace Allavia.WebIntelli.Common
{
    public class FormDataAccess : GenericBaseClass
    {
        /// <summary>
        /// Source and target of every field: one row per field, read by RenderForm and overwritten
        /// in its value column by SaveForm.
        /// </summary>
        private DataTable _formData = null;
        public DataTable FormData { get { return _formData; } }
        /// <summary>
        /// Container that receives the generated table; SaveForm searches it for the generated
        /// controls, so it has to be the same container used when rendering.
        /// </summary>
        private Control _formControl = null;

        private string _formTableCssClass = "";
        public string FormTableCssClass { get { return _formTableCssClass; } set { _formTableCssClass = value; } }

        private string _lableCellCssClass = "";
        public string LableCellCssClass { get { return _lableCellCssClass; } set { _lableCellCssClass = value; } }

        private string _ctrlCellCssClass = "";
        public string ControlCellCssClass { get { return _ctrlCellCssClass; } set { _ctrlCellCssClass = value; } }

        /// <summary>
        /// Left empty, the editor falls back to "~/FCKeditor/".
        /// </summary>
        private string _htmlEditorBasePath = "";
        public string HtmlEditorBasePath { get { return _htmlEditorBasePath; } set { _htmlEditorBasePath = value; } }

        public FormDataAccess(DataTable formData, Control formControl)
        {
            // A null or empty table or a null container leaves both fields null and _isReady
            // false. RenderForm and SaveForm do not check the flag, so in that state their loops
            // throw inside their try blocks and only the error is logged.
            if (formData == null || formData.Rows.Count < 1 || formControl == null) return;
            _formData = formData;
            _formControl = formControl;
            _isReady = true;
        }
        public void RenderForm()
        {
            try
            {
                HtmlTable t = new HtmlTable();
                _formControl.Controls.Add(t);
                t.CellPadding = 0;
                t.CellSpacing = 0;
                if (_formTableCssClass != "")
                    t.Attributes.Add("class", _formTableCssClass);
                // Rows are rendered in table order and the result of _CreateControl is not used,
                // so skipped rows simply leave no row in the form.
                foreach (DataRow r in _formData.Rows)
                {                    
                    _CreateControl(r, t);
                }
            }
            catch (Exception ex) { Todo.DebugOut("FormDataAccess.RenderForm   Error: " + ex.Message); }
        }
        /// <summary>
        /// Returns false without adding anything when type, name or title is empty, or when the
        /// type is not a known kind; an exception is logged and also gives false. Names must be
        /// unique across the table, because the IDs "ctrl_" + name and "lb_" + name are built from
        /// them.
        /// </summary>
        private bool _CreateControl(DataRow dr, HtmlTable table)
        {
            try
            {
                // caption
                string ctype = DataDo.Get("type", dr);
                string name = DataDo.Get("name", dr);
                string title = DataDo.Get("title", dr);
                string value = DataDo.Get("value", dr);
                if (ctype == "" || name == "" || title == "") return false;
                string ctrlId = "ctrl_" + name;

                HtmlTableRow row = new HtmlTableRow();
                HtmlTableCell lc = new HtmlTableCell();
                HtmlTableCell cc = new HtmlTableCell();
                if (_lableCellCssClass != "")
                    lc.Attributes.Add("class", _lableCellCssClass);
                if (_ctrlCellCssClass != "")
                    cc.Attributes.Add("class", _ctrlCellCssClass);

                // lableCell
                Label label = new Label();
                label.ID = "lb_" + name;
                // The title is followed by a full-width colon.
                label.Text = title + "：";
                lc.Controls.Add(label);
                row.Cells.Add(lc);

                // A HyperText field takes two table rows: the label with an empty control cell,
                // then a second row whose single cell spans both columns and holds the editor. The
                // switch below has no HyperText case, so nothing more is added for it.
                if (ctype == "HyperText")
                {
                    // create editorText
                    FCKeditor editor = new FCKeditor();
                    editor.DefaultLanguage = "zh-cn";
                    editor.AutoDetectLanguage = false;
                    editor.Height = 360;
                    if (_htmlEditorBasePath == "")
                        editor.BasePath = "~/FCKeditor/";
                    else
                        editor.BasePath = _htmlEditorBasePath;
                    editor.ID = ctrlId;
                    editor.Value = value;
                    editor.ToolbarSet = "Wi_Content";
                    editor.SkinPath = "skins/silver/";

                    lc.Attributes.Add("style", "text-align:left;");
                    
                    row.Cells.Add(cc);
                    table.Controls.Add(row);

                    HtmlTableRow row1 = new HtmlTableRow();
                    HtmlTableCell cc1 = new HtmlTableCell();
                    cc1.Controls.Add(editor);
                    cc1.ColSpan = 2;
                    row1.Cells.Add(cc1);

                    table.Controls.Add(row1);
                }

                // contentCell
                TextBox ctrl = new TextBox();
                ctrl.CssClass = ctype;
                switch (ctype)
                {
                    // Checked only when the stored value converts to 1; SaveForm writes back 1 or
                    // 0.
                    case "Boolean":
                        CheckBox cb = new CheckBox();
                        cb.CssClass = "Boolean";
                        cb.ID = ctrlId;
                        cb.Text = title;
                        cb.Checked = Todo.ToInt32(value)==1;
                        cc.Controls.Add(cb);
                        break;
                    case "Integer":
                        ctrl.ID = ctrlId;
                        ctrl.Text = Todo.ToInt32(value).ToString();
                        cc.Controls.Add(ctrl);
                        break;
                    // RealNumber, TextLine and DateTime are shown as raw text without checks and
                    // saved back unchanged.
                    case "RealNumber":
                        ctrl.ID = ctrlId;
                        ctrl.Text = value;
                        cc.Controls.Add(ctrl);
                        break;
                    case "TextLine":
                        ctrl.ID = ctrlId;
                        ctrl.Text = value;
                        cc.Controls.Add(ctrl);
                        break;
                    case "TextBlock":
                        ctrl.ID = ctrlId;
                        ctrl.TextMode = TextBoxMode.MultiLine;
                        ctrl.CssClass = "TextBlock";
                        ctrl.Text = value;
                        cc.Controls.Add(ctrl);
                        break;
                    case "DateTime":
                        ctrl.ID = ctrlId;
                        ctrl.Text = value;
                        cc.Controls.Add(ctrl);
                        break;
                    // Next to the text box comes a ".." button with ID "ctrl_" + name + "_btnPath"
                    // whose click calls a page script function btnPath_Click(). It is a plain HTML
                    // input, and SaveForm does not read it.
                    case "ResPath":
                        ctrl.CssClass = "ResPath";
                        ctrl.ID = ctrlId;
                        ctrl.Text = value;
                        cc.Controls.Add(ctrl);
                        HtmlInputButton btnPath = new HtmlInputButton();
                        btnPath.ID = ctrlId+"_btnPath";
                        btnPath.Value = "..";
                        btnPath.Attributes.Add("class", "PathBtn");
                        btnPath.Attributes.Add("onclick", "btnPath_Click();");
                        cc.Controls.Add(btnPath);
                        break;
                    // Unknown types return here after the label cell is built but before the row
                    // reaches the table, so they add nothing to the form.
                    default:
                        return false;
                }

                row.Cells.Add(cc);
                table.Controls.Add(row);
                return true;
            }
            catch (Exception ex) { Todo.DebugOut("FormDataAccess._CreateControl   Error: " + ex.Message); return false; }
        }
        /// <summary>
        /// Call only after RenderForm has built the controls for this request, since each value
        /// comes from FindControl on the same container. Rows whose control is missing or of
        /// another class are left unchanged.
        /// </summary>
        public void SaveForm()
        {
            try
            {
                foreach (DataRow r in _formData.Rows)
                {
                    _SaveControl(r);
                }
            }
            catch (Exception ex) { Todo.DebugOut("FormDataAccess.SaveForm   Error:" + ex.Message); }
        }
        /// <summary>
        /// Returns true only when the value column was updated. Rows with an empty type or name,
        /// with no matching control, with a control of a different class than the type expects, or
        /// with an unknown type keep their old value and return false.
        /// </summary>
        private bool _SaveControl(DataRow dr)
        {
            try
            {
                // caption
                string ctype = DataDo.Get("type", dr);
                string name = DataDo.Get("name", dr);
                if (ctype == "" || name == "") return false;
                string ctrlId = "ctrl_" + name;
            Todo.DebugOut("FormDataAccess._SaveControl   ctrlId=" + ctrlId + "    ctype=" + ctype);

                // The ID built here has to match the one set in _CreateControl, or the lookup
                // returns null.
                Control ct= _formControl.FindControl(ctrlId);
                if (ct == null) return false;

                switch (ctype)
                {
                    case "Boolean":
                        CheckBox cb = ct as CheckBox;
                        if (cb == null) return false;
                        // Stored as the integer 1 or 0, the same encoding RenderForm reads back.
                        dr["value"] = cb.Checked ? 1 : 0;
                        break;
                    case "Integer":
                        TextBox tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = Todo.ToInt32(tb.Text);
                        break;
                    case "RealNumber":
                        tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = tb.Text;
                        break;
                    case "TextLine":
                        tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = tb.Text;
Todo.DebugOut("FormDataAccess._SaveControl     cTextBox="+tb+"    cTextBox.Text="+tb.Text);
                        break;
                    case "TextBlock":
                        tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = tb.Text;
                        break;
                    // When the editor's HTML holds a body element, only the text between <body>
                    // and </body> is kept, and then every apostrophe is removed. For example
                    // "<html><BODY>it's</BODY></html>" is saved as "its".
                    case "HyperText":
                        FCKeditor cEditor = ct as FCKeditor;
                        if (cEditor == null) return false;
                        string str1 = cEditor.Value;
                        System.Text.RegularExpressions.Match mc1 = bodyRg.Match(str1);
                        if (mc1.Success)
                            str1 = mc1.Groups[1].Value;
                        str1 = str1.Replace("'", "");
                        dr["value"] = str1;
                        break;
                    case "DateTime":
                        tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = tb.Text;
                        break;
                    case "ResPath":
                        tb = ct as TextBox;
                        if (tb == null) return false;
                        dr["value"] = tb.Text;
                        break;
                    default:
                        return false;
                }
Todo.DebugOut("FormDataAccess._SaveControl   value="+dr["value"].ToString());
                return true;
            }
            catch (Exception ex) { Todo.DebugOut("FormDataAccess._SaveControl   Error:" + ex.Message); return false; }
        }
        /// <summary>
        /// Case-insensitive. [^\0]* matches any run of characters except NUL, line breaks included,
        /// and because it is greedy it reaches the last &lt;/body&gt; in the text.
        /// </summary>
        static private System.Text.RegularExpressions.Regex bodyRg = new System.Text.RegularExpressions.Regex(@"<body>([^\0]*)</body>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }
}
