/*
 * Renders an input form from a field table whose rows carry type, name, title and value, and later
 * copies posted control values back into that table's value column. RenderForm adds an HtmlTable
 * to the container with one label-and-control row per field. SaveForm finds each control by the id
 * "ctrl_" + name and writes its content into the row. That shared id scheme ties the two together,
 * so the same table must drive both, and the controls must already exist in the container when
 * SaveForm runs. HyperText fields use an FCKeditor instance.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ElviBex;
using System.Text.RegularExpressions;
using FredCK.FCKeditorV2;


namespace CommonCore
{
	/// <summary>
	/// FormData 的摘要说明
	///
	/// 生成文档输入窗口, 格式文本采用 FCKeditor 编辑器.
	///
	/// </summary>


	public class FormDataAccess : GenericBaseClass
	{
		#region    类内字段

		/// <summary>
		/// One row per field; SaveForm writes into it, so callers read the results through
		/// FormData.
		/// </summary>
		private DataTable _formData;		// 文档属性

		private Control _formControl;		// 用于输入的窗口

		private string _formTableCssClass = "";	// 输入表单Table的css样式

		private string _lableCellCssClass = "";	// 标签Table的css样式

		private string _ctrlCellCssClass = "";	// 控件Table的css样式

		/// <summary>
		/// When empty, the editor uses "~/FCKeditor/".
		/// </summary>
		private string _htmlEditorBasePath = "";	// HTML编辑器的基础路径

		#endregion

		#region    类内属性

		public DataTable FormData
		{
			get { return _formData; }
		}

		public string FormTableCssClass
		{
			get
			{
				return _formTableCssClass;
			}
			set
			{
				_formTableCssClass = value;
			}
		}

		public string LableCellCssClass
		{
			get
			{
				return _lableCellCssClass;
			}
			set
			{
				_lableCellCssClass = value;
			}
		}

		public string ControlCellCssClass
		{
			get
			{
				return _ctrlCellCssClass;
			}
			set
			{
				_ctrlCellCssClass = value;
			}
		}

		public string HtmlEditorBasePath
		{
			get
			{
				return _htmlEditorBasePath;
			}
			set
			{
				_htmlEditorBasePath = value;
			}
		}

		#endregion



		#region    构造函数

		/// <summary>
		/// An empty or null table, or a null container, leaves _isReady false. RenderForm and
		/// SaveForm do not test _isReady; their try/catch logs any exception instead.
		/// </summary>
		public FormDataAccess(DataTable formData, Control formControl)
		{
			if (formData == null || formData.Rows.Count < 1 || formControl == null)
			{
				return;
			}

			_formData = formData;

			_formControl = formControl;

			_isReady = true;
		}


		#endregion


		#region    类内方法

		#region	    读取和显示表单
		public void RenderForm()
		{
			try
			{

				HtmlTable table = new HtmlTable();

				// The table is attached first, and rows are appended to it as each field is
				// processed.
				_formControl.Controls.Add(table);

				table.CellPadding = 0;
				table.CellSpacing = 0;

				if (_formTableCssClass != "")
				{
					table.Attributes.Add("class", _formTableCssClass);
				}


				foreach (DataRow dr in _formData.Rows)
				{
					// The result is ignored, so a field that cannot be rendered is simply skipped.
					_CreateControl( dr, table);
				}
			}
			catch (Exception err)
			{
                Todo.DebugOut( "FormDataAccess.RenderForm   Error: " + err.Message );
			}
		}

		// 前端信息都将创建到 table
        private bool _CreateControl(DataRow dr, HtmlTable table)
		{
			try
			{
				string ctype = Todo.Get( "type", dr );
				// A field needs a type, a name and a title, or no row is created.
				if (ctype == "" )
					return false;

				string cname = Todo.Get( "name", dr );
				if (cname == "" )
					return false;

				string ctitle = Todo.Get( "title", dr );
				if (ctitle == "" )
					return false;

				string cvalue = Todo.Get( "value", dr );

				// Must match the id that _SaveControl looks up.
				string ctrlId = "ctrl_" + cname;

				HtmlTableRow tableRow = new HtmlTableRow();
				HtmlTableCell lableCell = new HtmlTableCell();
				HtmlTableCell ctrlCell = new HtmlTableCell();

				if (_lableCellCssClass != "")
				{
					lableCell.Attributes.Add("class", _lableCellCssClass);
				}

				if (_ctrlCellCssClass != "")
				{
					ctrlCell.Attributes.Add("class", _ctrlCellCssClass);
				}

				System.Web.UI.WebControls.Label cLable = new System.Web.UI.WebControls.Label();
				cLable.ID = "lb_" + cname;
				cLable.Text = ctitle + "：";
				lableCell.Controls.Add(cLable);
				tableRow.Cells.Add(lableCell);

				// The label row goes in now with an empty control cell, and the editor gets its
				// own row spanning both columns. The switch below has no HyperText case, so the
				// method then returns false with both rows already added.
				if (ctype == "HyperText")
				{
					FCKeditor fck = new FCKeditor();
					fck.DefaultLanguage = "zh-cn";
					fck.AutoDetectLanguage = false;
					fck.Height = 360;
					if (_htmlEditorBasePath == "")
					{
						fck.BasePath = "~/FCKeditor/";
					}
					else
					{
						fck.BasePath = _htmlEditorBasePath;
					}
					fck.ID = ctrlId;
					fck.Value = cvalue;

					fck.ToolbarSet = "Wi_Content";

					fck.SkinPath = "skins/silver/";
					lableCell.Attributes.Add("style", "text-align:left;");
					tableRow.Cells.Add(ctrlCell);
					table.Controls.Add(tableRow);


					HtmlTableRow tableRow1 = new HtmlTableRow();
					HtmlTableCell ctrlCell1 = new HtmlTableCell();
					ctrlCell1.Controls.Add(fck);
					ctrlCell1.ColSpan = 2;
					tableRow1.Cells.Add(ctrlCell1);
					table.Controls.Add(tableRow1);
				}

				// Shared by all text-type cases; its CssClass defaults to the type name, and the
				// Boolean case does not use it.
				TextBox ctrlText = new TextBox();
				ctrlText.CssClass = ctype;

                switch (ctype)
				{
					case "Boolean":     //单选
						CheckBox ctrlCheck = new CheckBox();
						ctrlCheck.CssClass = "Boolean";
						ctrlCheck.ID = ctrlId;
						ctrlCheck.Text = ctitle;
						ctrlCheck.Checked = Todo.ToBool( cvalue );
						ctrlCell.Controls.Add(ctrlCheck);
					break;

					case "Integer":     //整数
						ctrlText.ID = ctrlId;
						ctrlText.Text = Todo.ToInt32( cvalue ).ToString();
						ctrlCell.Controls.Add(ctrlText);
					break;

					case "RealNumber":  //实数
						ctrlText.ID = ctrlId;
						ctrlText.Text = cvalue;
						ctrlCell.Controls.Add(ctrlText);
					break;

					case "TextLine":    //单行文本
						ctrlText.ID = ctrlId;
						ctrlText.Text = cvalue;
						ctrlCell.Controls.Add(ctrlText);
					break;

					case "TextBlock":   //多行文本(段落)
						ctrlText.ID = ctrlId;
						ctrlText.TextMode = TextBoxMode.MultiLine;
						ctrlText.CssClass = "TextBlock";
						ctrlText.Text = cvalue;
						ctrlCell.Controls.Add(ctrlText);
					break;

					case "DateTime":    //时间
						ctrlText.ID = ctrlId;
						ctrlText.Text = cvalue;
						ctrlCell.Controls.Add(ctrlText);
					break;

					case "ResPath":     //资源路径
						ctrlText.CssClass = "ResPath";
						ctrlText.ID = ctrlId;
						ctrlText.Text = cvalue;
						ctrlCell.Controls.Add(ctrlText);

						HtmlInputButton ctrlResButton = new HtmlInputButton();
						ctrlResButton.ID = ctrlId + "_btnPath";
						ctrlResButton.Value = "..";
						ctrlResButton.Attributes.Add("class", "PathBtn");
						// The button only runs the page script btnPath_Click() in the browser.
						ctrlResButton.Attributes.Add("onclick", "btnPath_Click();");
						ctrlCell.Controls.Add(ctrlResButton);
					break;

					default:
					// Unknown types return before the label row is added, so they leave no trace
					// in the table.
					return false;
				}

				tableRow.Cells.Add(ctrlCell);
				table.Controls.Add(tableRow);
				return true;
			}
			catch (Exception err)
			{
                Todo.DebugOut( "FormDataAccess._CreateControl   Error: " + err.Message );
				return false;
			}
		}
		#endregion


		#region 将前端数据写回数据库.
		public void SaveForm()
		{
			try
			{
				// Per-field results are ignored; one failing field does not stop the rest.
				foreach (DataRow dr in _formData.Rows)
				{
					_SaveControl( dr );
				}
			}
			catch( Exception err )
			{
                Todo.DebugOut( "FormDataAccess.SaveForm   Error:" + err.Message );
			}
		}

		// 控件数据将返回到参数 dr
		private bool _SaveControl( DataRow dr )
		{
			try
			{
				string ctype = Todo.Get( "type", dr );
				if (ctype == "" )
				{
					return false;
				}

				string cname = Todo.Get( "name", dr );
				if (cname == "" )
				{
					return false;
				}

				string ctrlId = "ctrl_" + cname;
                Todo.DebugOut("FormDataAccess._SaveControl   ctrlId=" + ctrlId + "    ctype=" + ctype);

				// Searches the container's naming scope; if the control is missing, the row keeps
				// its old value.
				Control cControl = _formControl.FindControl( ctrlId );
				if (cControl == null)
				{
					return false;
				}

                switch (ctype)
				{
					case "Boolean":     //单选
						CheckBox cCheck = cControl as CheckBox;
						if (cCheck == null)
							return false;

						// Stores a bool, while the text cases store strings.
						dr["value"] = cCheck.Checked;
					break;

					case "Integer":     //整数
						TextBox cInt = cControl as TextBox;
						if (cInt == null)
							return false;

						dr["value"] = Todo.ToInt32( cInt.Text );
					break;

					case "RealNumber":  //实数
						TextBox cReal = cControl as TextBox;
						if (cReal == null)
							return false;

						dr["value"] = cReal.Text;
					break;

					case "TextLine":    //单行文本
						TextBox ctrlTextLine = cControl as TextBox;
						if (ctrlTextLine == null)
							return false;

						dr["value"] = ctrlTextLine.Text;

                        Todo.DebugOut("FormDataAccess._SaveControl     cTextBox=" + ctrlTextLine + "    cTextBox.Text=" + ctrlTextLine.Text);
					break;

					case "TextBlock":   //多行文本(段落)
						TextBox ctrlTextBlock = cControl as TextBox;
						if (ctrlTextBlock == null)
							return false;

						dr["value"] = ctrlTextBlock.Text;
					break;

					case "HyperText":
						FCKeditor cFck = cControl as FCKeditor;
						if (cFck == null)
							return false;

						string filter = cFck.Value;
						// Keeps only the text between <body> and </body> when the editor returns a
						// whole document, then removes every single quote. Example:
						// "<html><body><p>it's</p></body></html>" becomes "<p>its</p>".
						Match m = bodyRg.Match( filter );
						if( m.Success )
						{
							filter = m.Groups[1].Value;
						}
						filter = filter.Replace( "'", "" );	// 过滤单引号
						dr["value"] = filter;
					break;

					case "DateTime":    //时间
						TextBox ctrlDateTime = cControl as TextBox;
						if (ctrlDateTime == null)
							return false;

						dr["value"] = ctrlDateTime.Text;
					break;

					case "ResPath":     //资源路径
						TextBox ctrlResPath = cControl as TextBox;
						if (ctrlResPath == null)
							return false;

						dr["value"] = ctrlResPath.Text;
					break;

					default:
					return false;
				}

                Todo.DebugOut("FormDataAccess._SaveControl   value=" + dr["value"].ToString() );

                return true;
			}
			catch(Exception err)
			{
                Todo.DebugOut("FormDataAccess._SaveControl   Error:" + err.Message );
				return false;
			}

		}
		#endregion


		#endregion


		#region    辅助方法
		/// <summary>
		/// [^\0] matches any character except NUL, newlines included, and the greedy * runs to the
		/// last &lt;/body&gt;.
		/// </summary>
		private static Regex bodyRg = new Regex( "<body>([^\0]*)</body>", RegexOptions.IgnoreCase );
		#endregion
	}
}
