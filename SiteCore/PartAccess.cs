/*
 * Gives a page part (a user control) access to its own configuration, stored in a ".define" XML
 * file beside the page that hosts it. The constructor resolves the page path, loads that file,
 * finds the ctrl element whose id matches the control's ID, and reads its settings and parames
 * into ValueCol wrappers. IsReady turns true only after every one of these steps succeeds; any
 * early return leaves it false. GetSetting and its typed wrappers read setting values, while edits
 * made through the Settings collection are written back to the same ctrl element by ApplyModify,
 * which saves the whole file.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using ElviBex;
using CommonCore;

namespace SiteCore
{
    //===================================
    //PartAccess
    public class PartAccess
    {

        /// <summary>
        /// Null when construction stopped early or reading the settings failed.
        /// </summary>
        public ValueCol Settings
        {
            get { return _settings_vc; }
        }

        /// <summary>
        /// Null when the ctrl element has no parames element or reading it failed.
        /// </summary>
        public ValueCol Parames
        {
            get { return _parames; }
        }

        public ValueCol PageDatas
        {
            get { return _pageData; }
        }

        public string CtrlId
        {
            get {return _ctrlId;}
        }

        public string PartName
        {
            get {return _partName;}
        }
        public string PageVirPath
        {
            get { return _pageVirPath; }
        }        
        public bool IsReady
        {
            get {return _isReady;}
        }

        private UserControl _uc = null;
        private Page _page = null;
        private XmlDom _pdfDom = new XmlDom();
        private XmlDomNode _ctrlNd = null;
        private ValueCol _settings_vc = null;
        private ValueCol _parames = null;
        private ValueCol _pageData = null;

        private string _ctrlId = "";
        private string _partName = "";
        private string _pageVirPath = "";
        private string _pdfFullPath = "";
        private bool _isReady = false;
        /// <summary>
        /// Passed by ref to MappingPath.ByAutoPage for each ResPath setting that is not in virpath
        /// mode.
        /// </summary>
        private string _pageRelPath = "";
        /// <summary>
        /// Normalized setting values built at construction; while non-null, GetSetting reads from
        /// here instead of the XML.
        /// </summary>
        private NameValueCollection _settings = null;

        public PartAccess(UserControl partSelf)
        {
            #region # 第一步： "准备-发起-尝试"代码区肇事!!!  此段代码很容易发生"异常"

            // Leaves _isReady false, so every getter later returns its empty result.
            if (partSelf == null || partSelf.Page == null)
                return;

            _uc = partSelf;
            _page = _uc.Page;

            //这里可能抛“内存溢出”异常，仅在局部加括弧来捕获异常。
            #region #  try...catch...区
            try
            {
                // Any exception from the hidden-field lookup is swallowed, and the path then falls
                // back to the page's own virtual path.
                HiddenField hfPagePath = (HiddenField)_page.FindControl("hfPagePath");
                if (hfPagePath != null)
                {
                    _pageVirPath = hfPagePath.Value.Trim();
                    FileDo.RegularPath(ref _pageVirPath, false);
                }
            }
            catch (Exception)
            {
            }
            #endregion

            if (_pageVirPath == "")
                _pageVirPath = _page.AppRelativeVirtualPath;

            // The define file is the page path with ".define" appended, e.g. "~/news/list.aspx"
            // maps to the physical path of "~/news/list.aspx.define".
            _pdfFullPath = _page.Server.MapPath(_pageVirPath + ".define");
            #endregion
            #region # 第二步： "检查-搜集-组织"代码区肇事!!!   
            _pdfDom.Load(_pdfFullPath);
            if (!_pdfDom.IsReady) return;

            _ctrlId = _uc.ID;
            if (_ctrlId == "")
                return;

            // The control's ID is inserted between single quotes in the XPath, so the ctrl element
            // is looked up by that exact id.
            _ctrlNd = _pdfDom.GetNode("//ctrl[@id='" + _ctrlId + "']");
            if (_ctrlNd == null)
                return;

            _partName = _ctrlNd.GetAttr("name");

            // Settings are read after _ctrlNd is set; _ReadParames stores its result in _parames
            // itself, so its return value is not needed here.
            _settings = _ReadSettings();
            _ReadParames();
            #endregion
            #region # 第五步： "确定-返回-结束"代码区肇事!!!  

            _isReady = true;
            #endregion

        }

        /// <summary>
        /// Reads each parame child of ctrl/parames as a name/value pair; any exception is logged
        /// and yields null.
        /// </summary>
        NameValueCollection _ReadParames()
        {
            if (_ctrlNd == null)
                return null;


            XmlDomNode xn;
            NameValueCollection nvCol;

            #region # 读取Parames 部件参数列表

            try
            {
                xn = _ctrlNd.GetNode("parames");
                if (xn == null) return null;
                nvCol = xn.ReadCollection("parame", "name", "value");
                _parames = new ValueCol(nvCol);

                return nvCol;
            }
            catch (Exception e)
            {
                Todo.DebugOut("[PartAccess._ReadParames]  未知异常：" + e.Message);
                return null;
            }
            #endregion 
        }

        /// <summary>
        /// Each ctrl/settings/setting element becomes one entry keyed by its name attribute;
        /// because the NameValueCollection indexer replaces on set, a later duplicate name
        /// overwrites an earlier one.
        /// </summary>
        NameValueCollection _ReadSettings()
        {
            if (_ctrlNd == null)
                return null;

            try
            {
                NameValueCollection nvCol = new NameValueCollection();

                //设置项支持服务器文件从虚路径到绝对路径的转换...
                //转换时，需知道：文件的使用位置、虚路径，并参照"约定路径的前缀"指示符进行。

                //遍历节点，对混合型的，进行逐一规格化处理
                XmlNodeList xnlist = _ctrlNd.GetNodes("settings/setting");
                foreach (XmlNode xn in xnlist)
                {
                    string setName = XmlDom.GetAttr("name", xn);

                    //***** 对配置项值（设置项）进行规格化 根据设置项的type值，对具体的值进行转换，在进行规格化
                    //比如设置项是“服务器端图片”类型，则出来的路径应该是“虚路径”和“相对路径”转换。
                    nvCol[setName] = _GetSettingValue(new XmlDomNode(xn));
                }
                // Settings exposes a ValueCol built from this collection; it is what ApplyModify
                // checks for changes.
                _settings_vc = new ValueCol(nvCol);
                return nvCol;
            }
            catch (Exception e)
            {
                Todo.DebugOut("[PartAccess._ReadSettings]  未知异常：" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// 对设置项进行规格化修改，这是它的Private方法
        /// </summary>
        /// <param name="setXdn">设置项XML节点对象</param>
        /// <returns></returns>
        string _GetSettingValue(XmlDomNode setXdn)
        {
            string setName = setXdn.GetAttr("name");

            // Names made of two underscores followed only by letters or digits, such as "__Title",
            // are system settings and read as empty; "_Title" or "__a_b" are processed normally.
            if (sysSettingReg.IsMatch(setName))
                return "";
            //取得节点的 type
            string setType = setXdn.GetAttr("type");
            // TextBlock and HyperText settings take their text from the first CDATA section; every
            // other type uses the value attribute.
            string val = "";
            
            //进行值处理 
            if (setType == "TextBlock" || setType == "HyperText")
                val = setXdn.GetFirstCData();       //取其CData值
            else
                val = setXdn.GetAttr("value");      //取其attr:value值

            //对服务器文件路径类型（ResPath）进行规格化
            if (setType == "ResPath")
            {
                // The mode is compared in lower case, so "VirPath" also returns the value
                // unchanged; any other mode resolves the value relative to the page path.
                string mode = setXdn.GetAttr("mode").ToLower();
                if (mode == "virpath") return val;
                return MappingPath.ByAutoPage(val, _pageVirPath, ref _pageRelPath);
            }

            return val;
        }




        /// <summary>
        /// 获取页面访问次数
        /// </summary>
        /// <returns></returns>
        public int GetPageAccessCount()
        {
            // Returns 0 when the define file has no pageData entry named accessCount.
            XmlDomNode xnAccNum = _pdfDom.GetNode("//pageData/data[@name='accessCount']");
            if (xnAccNum == null) return 0;
            return Todo.ToInt32(xnAccNum.GetAttr("value"));
        }

        #region 设置项修改部分代码
        /// <summary>
        /// 应用修改
        /// </summary>
        /// <returns></returns>
        public bool ApplyModify()
        {
            //通过本部件读取的设置项集合自动更新CTRL节点下的值
            if (_settings_vc == null) return false;
            // Returns true without touching the file when nothing was changed, and false only when
            // settings were never read or the write fails.
            if (_settings_vc.IsModified)
            {
                return _WriteSettings(_settings_vc.NeedWriteData);
            }
            return true;
        }

        /// <summary>
        /// 这是它的Private方法
        /// </summary>
        /// <param name="nvCol"></param>
        /// <returns></returns>
        bool _WriteSettings(NameValueCollection nvCol)
        {
            // Writing needs a fully constructed instance and a ctrl element to write into.
            if (!_isReady || _ctrlNd == null || nvCol == null)
                return false;

            try
            {
                // An existing settings element is required; none is created here.
                XmlDomNode xn = _ctrlNd.GetNode("settings");
                if (xn == null) return false;
                // The file is saved only after a successful write, and the save writes the whole
                // define file, not just this control.
                bool bl = xn.WriteCollection("setting", "name", "value", nvCol);
                if (bl)
                {
                    //写入成功
                    _pdfDom.Save();
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Todo.DebugOut("[PartAccess._WriteSettings]  未知异常：" + e.Message);
                return false;
            }
        }
        #endregion


        /// <summary>
        /// 这是它的Public方法
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public string GetSetting(string settingName)
        {
            // An instance that is not ready returns "" for every setting, which the typed wrappers
            // then convert.
            if (!_isReady) return "";

            // The XML fallback below is only reached when _ReadSettings returned null after an
            // exception.
            if (_settings != null)
                return Todo.Get(settingName, _settings);

            if (_ctrlNd == null)
                return "";

            // The setting name is inserted into the XPath between single quotes, so it must match
            // the name attribute exactly.
            XmlDomNode xn = _ctrlNd.GetNode("settings/setting[@name='" + settingName + "']");
            if (xn == null)
            {
                Todo.DebugOut("PartAccess.GetSetting 没有找到" + settingName + "设置项节点");
                return "";
            }

            return _GetSettingValue(xn);
        }

        //得到设置项的值(做为布尔值)
        /// <summary>
        /// 这是它的Public方法
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public bool GetSettingBool(string settingName)
        {
            return Todo.ToBool(GetSetting(settingName));
        }

        //得到设置项的值(做为布尔值)
        /// <summary>
        /// 这是它的Public方法
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public bool GetSettingBool(string settingName, bool defaultValue)
        {
            return Todo.ToBool(GetSetting(settingName), defaultValue);
        }

        //得到设置项的值(做为整数值)
        /// <summary>
        /// 这是它的Public方法
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public int GetSettingInt(string settingName)
        {
            return Todo.ToInt32(GetSetting(settingName));
        }

        //得到设置项的值(做为整数值)
        /// <summary>
        /// 这是它的Public方法
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetSettingInt(string settingName, int defaultValue)
        {
            return Todo.ToInt32(GetSetting(settingName), defaultValue);
        }

        /// <summary>
        /// Matches names made of two leading underscores followed by one or more ASCII letters or
        /// digits, with nothing else.
        /// </summary>
        static Regex sysSettingReg = new Regex("^__[a-zA-Z0-9]+$", RegexOptions.Compiled);

    }




}
