/*
 * Keeps a website's column description XML (the CSDF file) and the site's database in step. Column
 * sets and columns are elements in the XML, each column also has a database table, and each field
 * a database column. An instance is bound to a ColumnManage and its parent WebSite when it is
 * constructed. It is then made ready by one of Create, LoadToSelf or RestoreToSelf, chosen by the
 * site's State, and each of these throws once the instance is ready. Later calls build XPath
 * strings from names or dot-separated paths, change the in-memory DOM, call the Data helpers with
 * the cached connection string, and save the file.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections.Specialized;

using Allavia.Quick;

using Allavia.WebIntelli.Common;

namespace Allavia.WebIntelli.Core
{
  using Allavia.WebIntelli.Data.CMS;

  /// <summary>
  /// 栏目数据描述文件相关操作类
  /// </summary>
  /// <remarks>占有权属于对WebSite的栏目管理的CaseManage类</remarks>
  internal class CsdfAccess:GenericBaseClass
	{   
    #region 私有属性
    /// <summary>
    /// Site whose DbName, DbConnStr, AppDataPath, CsdfFile and State drive the database and file
    /// operations here; set in the constructor, which throws rather than leave it null.
    /// </summary>
    private WebSite _ownerSite = null;
    private ColumnManage _ownerCase = null;
    /// <summary>
    /// In-memory copy of the site's CSDF file; it is empty until an initialiser loads it, and
    /// editing methods save the whole document back through it.
    /// </summary>
    private XmlDoc _csdfDom = new XmlDoc();
    /// <summary>
    /// Connection string passed to the table and field operations; it is read again from the site
    /// after Create and RestoreToSelf, because they change the site's DbName.
    /// </summary>
    private string _selfDbConnStr = "";

    /// <summary>
    /// 数据库名称
    /// </summary>
    private string DbName
    {
      get
      {
        // Gives "" when no site is bound, so DetachDb and BackupDb can return false instead of
        // calling Data without a name.
        if(this._ownerSite == null )
          return "";
        return this._ownerSite.DbName;
      }
    }

    /// <summary>
    /// 保存数据描述DOM
    /// </summary>
    private void SaveDom()
    {
      this._csdfDom.Save();
    }
    #endregion

    /// <summary>
    /// Exposes the root element of the loaded description document, including any unsaved in-memory
    /// edits.
    /// </summary>
    internal XmlElem RootNode
    {
      get
      {
        return this._csdfDom.RootElem;
      }
    }
    #region 静态部分
    private static readonly string AllSiteDbConnStr;
    private static readonly string SiteOperateConnStr;
    static CsdfAccess()
    {
      // Connection string for all sites, read once from Common.Common when the type is first used.
      AllSiteDbConnStr = Common.Common.AllSiteConnectionString;
    }
    #endregion
    #region 构造与初始化操作
    /// <summary>
    /// 创建一个读取器工厂类，创建器必须绑定到一个栏目集管理类对象的
    /// </summary>
    /// <param name="colCase">一个栏目集管理类对象</param>
    internal CsdfAccess( ColumnManage colCase)
    {
      // Stays false until an initialiser succeeds; all three initialisers refuse to run once it is
      // true.
      this._isReady = false;
      // A column manager without a parent site cannot be served, so construction fails at once
      // instead of leaving null owners.
      if(colCase == null || colCase.ParentSite == null)
        throw new InnerAppExp("CsdfAccess","参数错误，无法构造 ColumnManage 对象",-1);
      this._ownerCase = colCase;
      this._ownerSite = colCase.ParentSite;
      this._selfDbConnStr = this._ownerSite.DbConnStr;
    }


    /// <summary>
    /// 创建新的栏目操作类基础数据库
    /// </summary>
    internal void Create()
    {
      // Allowed only for a new site in the Creating state that is not a backup, and only while the
      // instance is not yet ready; anything else throws.
      if(this._isReady || this._ownerCase == null || this._ownerSite == null || this._ownerSite.State != WebSiteState.Creating ||  this._ownerSite.IsBackup)
        throw new InnerAppExp("CsdfAccess.Create","参数错误，无法创建",-1);
      
      bool DbCreateResult;
      string bName = this._ownerSite.Name;
      string dbPath = this._ownerSite.AppDataPath;
      // The database is created in the site's AppDataPath and named after the site; a false result
      // aborts before the site or the file is changed.
      DbCreateResult = Data.CreateDb(dbPath,bName);
      if(!DbCreateResult)
        throw new InnerAppExp("CsdfAccess.Create 创建数据库失败 ",-1);
      // DbName is set before DbConnStr is read again, so the cached connection string refers to
      // the new database.
      this._ownerSite.DbName = bName;
      this._selfDbConnStr = _ownerSite.DbConnStr;
      
      // Loads the CSDF file and records the database name in the root's dbName attribute, so the
      // file and the site name the same database.
      this._csdfDom.Load(this._ownerSite.CsdfFile);
      if(this._csdfDom.IsReady)
      {
        this._csdfDom.RootElem.SetAttr("dbName",bName);
        this._csdfDom.Save();
      }
      else
        throw new InnerAppExp("","参数错误，无法",-1);
      this._isReady = true;
    }


    /// <summary>
    /// 加载当前网站数据描述文件到 Dom
    /// </summary>
    internal void LoadToSelf()
    {
      // For an existing site in the Loading state; throws if the instance is already ready or the
      // site is in any other state.
      if(this._isReady || this._ownerCase == null || this._ownerSite == null || this._ownerSite.State != WebSiteState.Loading)
        throw new InnerAppExp("","参数错误，无法",-1);
      
      this._csdfDom.Load(this._ownerSite.CsdfFile);
      // A file that fails to load returns silently and leaves the instance not ready; callers see
      // the failure only through readiness.
      if(!this._csdfDom.IsReady)
        return;
      this._selfDbConnStr = this._ownerSite.DbConnStr;
      this._isReady = true;
    }

    /// <summary>
    /// 恢复栏目管理数据到自身的XmlDom
    /// </summary>
    /// <returns>恢复成功则为真，失败为假</returns>
    internal bool RestoreToSelf(string dName)
    {
      // Runs only for a site that is being restored or cloned and is not yet ready; the database
      // comes from the backup file Db.bak.
      if(this._isReady || this._ownerCase == null || this._ownerSite == null || (this._ownerSite.State != WebSiteState.Restoring && this._ownerSite.State != WebSiteState.Cloning) )
        throw new InnerAppExp("RestoreToSelf","参数错误，无法恢复",-1);
      try
      {
        string dbPath = this._ownerSite.AppDataPath;
        // Plain concatenation, so AppDataPath is expected to end with a directory separator.
        string bakFilePath = dbPath + @"Db.bak";
        string targetName = dName;
        while(!Data.ValidateDb( targetName ))
        {
          targetName = Todo.AdjustName(targetName);
        }
        if(!Data.RestoreDb( targetName,bakFilePath,dbPath))
          return false;
        // After a successful restore the site takes the name that was actually used, and the
        // connection string is refreshed. The backup file is passed to FileDo.SureInexists, and
        // the dbName attribute is rewritten to match.
        this._ownerSite.DbName = targetName;
        this._selfDbConnStr = this._ownerSite.DbConnStr;
        FileDo.SureInexists(bakFilePath);
        this._csdfDom.Load(this._ownerSite.CsdfFile);
        if(!this._csdfDom.IsReady)
          return false;
        this._csdfDom.RootElem.SetAttr("dbName",targetName);
        this._csdfDom.Save();
        this._isReady = true;
        return true;
      }
      catch(Exception ex)
      {
        // Any exception is logged and reported as false, leaving the instance not ready.
        Todo.DebugOut("[CsdfAccess.RestoreToSelf] 还原数据库出现未知异常：" + ex.Message);
        return false;
      }
    }
    #endregion

    #region 栏目数据库文件维护方法


    /// <summary>
    /// Detaches the site's database under its current name; returns false without calling Data when
    /// that name is empty.
    /// </summary>
    internal bool DetachDb()
    {
      if(this.DbName == "")
        return false;
      return Data.DetachDb(this.DbName);
    }

    /// <summary>
    /// Writes a backup of the site's database to the given file; an empty DbName gives false.
    /// </summary>
    internal bool BackupDb( string bakFilePath )
    {
      if(this.DbName == "")
        return false;
      return Data.BackupDb(this.DbName,bakFilePath);
    }
    #endregion
    #region 栏目集描述文件接口方法
    #region 创建栏目集
    /// <summary>
    /// 创建栏目集并写入到XMl数据描述文件中
    /// </summary>
    /// <param name="path">所属栏目集路径</param>
    /// <param name="name">栏目集名称，重名时自动调整</param>
    /// <param name="title">栏目集的标题</param>
    internal bool CreateColumnSet(string path,string name,string title)
    {
      try
      {
        // The path is dot-separated, and its first segment stands for the root; see
        // GetXpathForColumnSet.
        string xpath = GetXpathForColumnSet( path );
        if(xpath == "")
          throw new InnerAppExp(".","栏目集路径错误",-1);
        XmlNode node;
        for(int i=0;i<31;i++)
        {
          node = this._csdfDom.GetElem(xpath + @"/columnSet[@name='" + name + @"']");
          if(node == null)
            break;
          name = Todo.AdjustName(name);
        }
        XmlNode pnode = this._csdfDom.GetElem(xpath);
        if(pnode == null)
          throw new InnerAppExp(".","所属栏目集不存在",-1);
        // The new set is appended under the parent with name and title attributes, and then the
        // whole file is saved.
        XmlElem newNode = this._csdfDom.CreateElem("columnSet",pnode);
        if(newNode == null)
          throw new InnerAppExp(".","创建栏目集出错",-1);
        newNode.SetAttr("name",name);
        newNode.SetAttr("title",title);
        this.SaveDom();
        return true;
      }
      catch(InnerAppExp ex)
      {
        // Application exceptions pass through unchanged; any other exception is wrapped in an
        // InnerAppExp that carries its message.
        throw ex;
      }
      catch(Exception ex)
      {
        throw new InnerAppExp(".","未知异常：" + ex.Message,-1);
      }
    }
    #endregion
    #region 重命名栏目集
    /// <summary>
    /// 重命名栏目集
    /// </summary>
    /// <param name="path">要重新命名的栏目集路径</param>
    /// <param name="newName">重命名后的栏目集名称</param>
    internal bool RenameColumnSet(string path,string newName)
    {
      try
      {
        string xpath = GetXpathForColumnSet( path );
        if(xpath == "")
          throw new InnerAppExp(".","栏目集路径错误",-1);
        XmlNode sameNameNode = this._csdfDom.GetElem(xpath + @"/columnSet[@name='" + newName + @"']");
        if(sameNameNode!=null)
          throw new InnerAppExp(".","当前位置已存在同名栏目集",-1);
        // The set addressed by path receives newName as its title attribute; its name attribute is
        // left as it is.
        XmlElem node = this._csdfDom.GetElem(xpath);
        if(node == null)
          throw new InnerAppExp(".","指定栏目集不存在",-1);
        node.SetAttr("title",newName);
        this.SaveDom();
        return true;
      }
      catch(InnerAppExp ex)
      {
        throw ex;
      }
      catch(Exception ex)
      {
        throw new InnerAppExp(".","未知异常：" + ex.Message,-1);
      }
    }
    #endregion
    #region 删除栏目集
    /// <summary>
    /// 删除栏目集
    /// </summary>
    internal bool DeleteColumnSet(string path)
    {
      try
      {
        string xpath = GetXpathForColumnSet( path );
        if(xpath == "")
          throw new InnerAppExp(".","栏目集路径错误",-1);
        XmlElem node =  this._csdfDom.GetElem(xpath);
        // Only empty sets are removed: any child node, column or nested set, refuses the deletion.
        // A path that matches nothing fails here on a null node, and that failure is reported
        // through the generic wrapper.
        if(node.ChildNodes.Count > 0)
          throw new InnerAppExp(".","栏目集不为空，无法删除",-1);
        bool result = XmlDo.Remove(node);
        if(!result)
          throw new InnerAppExp(".","栏目集删除出错",-1);
        this.SaveDom();
        return true;
      }
      catch(InnerAppExp ex)
      {
        throw ex;
      }
      catch(Exception ex)
      {
        throw new InnerAppExp(".","未知异常：" + ex.Message,-1);
      }
    }
    #endregion
    #endregion
    #region 栏目描述接口方法
    #region 栏目创建

    internal bool CreateColumn(string colSetPath,string name,string title)
    {
      // Throws with code -3 when no description document is loaded.
      if(!this._csdfDom.IsReady)
        throw new InnerAppExp("WebSite.CreateColumn","CSDF DOM 加载失败",-3);
      string xpath = GetXpathForColumnSet(colSetPath);
      XmlNode xmlSb = this._csdfDom.GetElem(xpath);
      // Names are checked across the whole document, not only inside the target set, since the
      // name also becomes the column's database table name.
      XmlNode sameNameCol = this._csdfDom.GetElem("//column[@name='" + name + "']");
      if(sameNameCol != null)
        return false;
      XmlElem node = this._csdfDom.CreateElem("column",xmlSb);
      if(node == null)
        return false;
      node.SetAttr("name",name);
      node.SetAttr("title",title);
      // Both index attributes start empty; SetFieldNameIndex fills NameIndex later.
      node.SetAttr("NumberIndex","");
      node.SetAttr("NameIndex","");
      XmlElem nodeFields = this._csdfDom.CreateElem("fields",node);
      // Fields come from the "empty" template. If it yields no child nodes, the method returns
      // false before any table is created or the file is saved, and the new element stays only in
      // the in-memory DOM.
      nodeFields.InnerXml = Common.Common.GetColumnTemplateXml("empty");
      if(nodeFields.ChildNodes  == null || nodeFields.ChildNodes.Count < 1)
        return false;
      // The table is built from the template's field nodes, and the file is saved only after this
      // call returns.
      Data.CreateDbTable(this._selfDbConnStr,name,nodeFields.ChildNodes);

      this._csdfDom.Save();
      return true;
    }
    #endregion
    #region 栏目清空
    /// <summary>
    /// 清空栏目
    /// </summary>
    /// <param name="colName"></param>
    internal bool ClearColumn(string colName) 
    {
      // Removes the column element and drops its table; returns false and touches nothing when no
      // column has that name.
      string xpath  = "//column[@name='" + colName + "']";
      XmlElem removeNode = this._csdfDom.GetElem(xpath);
			if(removeNode == null)
                return false;
			XmlDo.Remove(removeNode);
      Data.DeleteDbTable(this._selfDbConnStr,colName);				
			this._csdfDom.Save();
      return true;
    }
    #endregion
    #region 栏目枚举
    /// <summary>
    /// 栏目枚举
    /// </summary>
    /// <returns>栏目名称数组</returns>
    internal string[] ListColumns() 
    {
      if(!this._csdfDom.IsReady)
        return null;
      // //column matches columns at any depth, so names from every set come back in document
      // order; the result is null, not an empty array, when there are none.
      XmlNodeList nodes = this._csdfDom.GetNodes("//column");
      int count = nodes.Count;
      if(!(count > 0))
        return null;
      string[] strs = new string[count];
			for(int i =0;i<count;i++) 
			{
				string colName = XmlDo.GetAttr("name",nodes[i]);
				strs[i] = colName;			
			}	
      return strs;
    }
  
    #endregion
    #region 栏目属性路径获取
    /// <summary>
    /// 返回栏目所在的路径，路径表达式采用.和栏目路径的标题annotation连接
    /// </summary>
    /// <param name="cloName">栏目名称</param>
    /// <returns>栏目所在的路径</returns> 
    public string GetColumnPath(string cloName)
    {
      if(!this._csdfDom.IsReady)
        return "";
      string xpath = "";
      string path = "";
      XmlNode  node = this._csdfDom.GetElem("//column[@name='" + cloName +"']");
      // Walks up from the column to contentSource, excluding it, and prepends each element's
      // title. A column titled News in a set titled Products gives ".Products.News", returned as
      // "Products.News". An unknown column gives "".
      for (XmlNode pN = node;pN != null && pN.Name!="contentSource"; pN=pN.ParentNode)
      {
        path=XmlDo.GetAttr ("title",pN) ;
        xpath="."+path+xpath;
      }
      if(xpath == "")
        return "";
      return xpath.Substring(1);				
      }	
    #endregion
    #region GetXpath
    /// <summary>
    /// 由栏目集绝对路径 (.拆分)到xpath路径
    /// </summary>
    /// <param name="path">栏目集的路径</param>
    /// <returns> Xpath 地址</returns>
    private static string GetXpathForColumnSet(string path)
    {
      // The first segment stands for the root and is skipped. "root.a.b" gives
      // //contentSource/columnSet[@name='a']/columnSet[@name='b'], one segment gives
      // //contentSource, and "" gives "", which callers treat as a bad path.
      if(path == "")
        return "";
      string xpath = "//contentSource";
      string[] items = path.Split('.');
      if(items.Length < 1)
        return "";
      else if(items.Length == 1)
        return xpath;
      else
      {
        for(int i=1;i<items.Length;i++)
        {
          xpath = xpath + @"/columnSet[@name='" + items[i] + @"']";
        }
      }
      return xpath;
    }
    /// <summary>
    /// 由栏目绝对路径 (.拆分)到xpath路径
    /// </summary>
    /// <param name="path">栏目的路径</param>
    /// <returns> Xpath 地址</returns>
    private static string GetXpathForColumn(string path)
    {
      if(path == "" || path == null)
        return "";
      string[] items = path.Split('.');
      if((items.Length <= 0))
        return "";
      string xpath = "//contentSource";
      // Middle segments become sets and the last becomes the column: "root.a.news" gives
      // //contentSource/columnSet[@name='a']/column[@name='news']. With one segment, the column is
      // sought directly under contentSource.
      for(int i=1;i<items.Length-1;i++)
      {
          xpath = xpath + @"/columnSet[@name='" + items[i] + @"']";
      }
      xpath = xpath + @"/column[@name='" + items[items.Length-1] + @"']";
      return xpath;
    }

    #endregion
    #region  栏目信息操作
    #region 栏目属性管理操作
    /// <summary>
    /// 设置栏目属性
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="attrName">属性名称</param>
    /// <param name="attrValue">属性值</param>
    internal void SetColumnAttr(string colName,string attrName,string attrValue)
    {
      try
      {
        // An unknown column leaves the DOM unchanged, but the file is still saved; any failure is
        // rethrown as an InnerAppExp.
        XmlElem node = this._csdfDom.GetElem("//column[@name='" + colName + "']");
        if(node != null)
          node.SetAttr(attrName,attrValue);

        this._csdfDom.Save();
      }
      catch(Exception ex)
      {
        throw new InnerAppExp("重命名错误 ：" + ex.Message,-1);
      }
    }




    #endregion
    #region 获取栏目属性接口
    /// <summary>
    /// 获取栏目属性
    /// </summary>
    /// <param name="itemName">栏目名称</param>
    /// <returns>栏目属性集合数组</returns> 
    internal StringDictionary GetColumnAttrs(string itemName)
    {
      try
			{
        if(!this._csdfDom.IsReady)
          return null;
        // Returns exactly four attributes: name, title, NumberIndex and NameIndex. Any exception
        // is replaced by a plain Exception, and the original is lost.
        XmlNode node=this._csdfDom.GetElem("//column[@name='" + itemName + "']");
				StringDictionary attrs = new StringDictionary();
				attrs.Add("name",XmlDo.GetAttr("name",node)) ;
				attrs.Add("title",XmlDo.GetAttr("title",node)) ;
				attrs.Add("NumberIndex",XmlDo.GetAttr("NumberIndex",node)) ;
				attrs.Add("NameIndex",XmlDo.GetAttr("NameIndex",node)) ;
				return attrs;
			}
			catch (Exception)
			{
				throw new Exception("The method or operation is not implemented.");
			}
    }
    /// <summary>
    /// 栏目取参数
    /// </summary>
    /// <param name="colName"></param>
    /// <param name="parName"></param>
    /// <returns></returns>
    internal string GetColumnParame(string colName,string parName)
    {
      // Parameters are parame elements under the column's parames element; the value attribute is
      // returned, or "" when the column or the parameter is absent.
      XmlElem node = this._csdfDom.GetElem("//column[@name='" + colName + "']/parames/parame[@name='" +parName +"']");
      if(node == null)
        return "";
      return node["value"];
    }


    #endregion

    #region 读取栏目元素XML源码
    /// <summary>
    /// 获取栏目元素的XML源码
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <returns>获取栏目元素的XML源码区段，无效时返回空串</returns>
    internal string GetColumnOuterXml(string colName)
    { 
      // Returns the column element's full markup, fields included, or "" for an unknown name.
      XmlNode node = this._csdfDom.GetElem("//column[@name='" + colName + "']");
      if(node == null)
        return "";
      return node.OuterXml;
    }

    /// <summary>
    /// 读取栏目XML源码
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <returns>栏目XML源码</returns>
    internal string ReadColumnXml(string colName)
    {
      XmlNode node = this._csdfDom.GetElem("//column[@name='" + colName + "']");
      if(node == null)
        return "";
      return node.OuterXml;
    }
    /// <summary>
    /// 获取相关栏目节点
    /// </summary>
    /// <param name="colSet">栏目集节点路径</param>
    /// <param name="xPath">相对路径</param>
    /// <returns>栏目节点</returns>
    internal XmlElem GetColumn(string colSet,string xPath)
    {
      if(!this._csdfDom.IsReady)
        return null;
      // xPath is appended directly and so should begin with "/". For example, colSet "root.a" with
      // "/column[@name='x']" gives //contentSource/columnSet[@name='a']/column[@name='x'].
      string colXpath = GetXpathForColumnSet(colSet) + xPath;
      return this._csdfDom.GetElem(colXpath);
    }
    #endregion
    #endregion
    #region field 字段操作接口

    #region 新建字段
    /// <summary>
    /// 新建字段
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="attrs">字段属性集合数组</param>
    /// <returns>操作成功返回True否则返回Flase</returns>
    internal bool CreateField(string colName,StringDictionary attrs)
    {
      string name = attrs["name"];
      string fType = attrs["type"];
      bool notNull = false;
      // Only the exact string "true" turns notNull on.
      if(attrs["notNull"] == "true")
        notNull = true;
      if(!this._csdfDom.IsReady)
        throw new InnerAppExp("CSDF DOM 加载失败",-3);
      // Returns false and changes nothing when the column has no fields element or already has a
      // field with that name.
      XmlElem fieldNode = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields");
      if(fieldNode == null)
        return false;
      XmlElem sameNameField = fieldNode.GetElem("field[@name='" + name +"']");
      if(sameNameField != null)
        return false;
      XmlElem newField = this._csdfDom.CreateElem("field",fieldNode);
      // StringDictionary keeps keys in lower case, so "notNull" comes back as "notnull" and is
      // restored here. Other mixed-case keys are written in lower case, so defaultValue becomes
      // defaultvalue, the spelling used by UpdateField and GetFieldAttr.
      foreach(string key in attrs.Keys)
      {
        string subValue = attrs[key];
        newField.SetAttr(key == "notnull" ? "notNull" : key ,subValue);
      }
      string dV = DataDo.Get("defaultValue", attrs);
      // The database column gets the same name, type, default and null setting; the file is saved
      // only after this call returns.
      Data.CreateDbField(this._selfDbConnStr,colName,name,fType,dV,notNull);
      this._csdfDom.Save();
      return true;
    }

    /// <summary>
    /// Retries under adjusted names and returns the name finally used; after 30 failed attempts, or
    /// on any exception (which is logged), it returns "". The tryCreate flag is not read.
    /// </summary>
    internal string CreateField(string colName,StringDictionary attrs,bool tryCreate)
    {
      try
      {
        string name = attrs["name"];
        for(int i = 0;i<31;i++)
        {
          if(i==30)
            return "";
          if(CreateField(colName,attrs))
            break;
          // Each retry adjusts the originally requested name and writes it into the caller's
          // attrs, so the dictionary ends up holding the last name tried.
          attrs["name"] = Todo.AdjustName(name);
        }
        return attrs["name"];
      }
      catch(Exception ex)
      {
        Todo.DebugOut("[CreateField] 创建字段出现异常：" + ex.Message);
        return ""; 
      }
    }
    #endregion
    
    #region 修改字段属性
    /// <summary>
    /// 修改字段属性
    /// </summary>
    /// <param name="colName">栏目名</param>
    /// <param name="attrs">字段属性集合数组</param>
    internal bool UpdateField(string colName,StringDictionary attrs)
    {
      string name = attrs["name"];
      string fType = attrs["type"];
      // notNull is read through DataDo.GetBool and stored back as "true" or "false".
      bool notNull = DataDo.GetBool("notNull", attrs);
      // The field is matched by attrs["name"]; its name itself is not changed here.
      XmlElem fieldNode = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields/field[@name='" + attrs["name"]+ "']");
      if(fieldNode != null)
      {
        fieldNode.SetAttr("title" ,attrs["title"]);
        fieldNode.SetAttr("type" ,fType);
        fieldNode.SetAttr("visible" ,attrs["visible"]);

        fieldNode.SetAttr("hidden" ,attrs["hidden"]);
        fieldNode.SetAttr("notNull",notNull.ToString().ToLower());
        // defaultvalue is written only for not-null fields, and filespath only for the fileUpdate
        // type, the same conditions under which GetFieldAttr reads them back.
        if(notNull) fieldNode.SetAttr("defaultvalue" ,attrs["defaultvalue"]);
        if(fType.Equals("fileUpdate"))
        {
          fieldNode.SetAttr("filespath" ,attrs["filespath"]);
        }

      }
      // The database update and the save run even when no field element matched, and the method
      // returns true in every case that reaches the end.
      Data.UpdateDbField(this._selfDbConnStr,colName,name,fType,notNull);
      this._csdfDom.Save();
      return true;
    }
    #endregion
    #region 字段删除
    /// <summary>
    /// 字段删除
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="fieldName">字段名称</param>
    internal bool DeleteField(string colName,string fieldName)
    {
      // The element leaves the in-memory DOM before the database call; the file is saved, and true
      // returned, only when Data.DeleteDbField succeeds.
      XmlNode node = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields/field[@name='"+ fieldName +"']");
      XmlDo.Remove(node);
      bool result = Data.DeleteDbField(this._selfDbConnStr,colName,fieldName);
      if(result)
      {
        this._csdfDom.Save();
        return true;
      }
      return false;
    }
    #endregion
    #region 字段信息操作
    #region 字段显示隐藏
    /// <summary>
    /// 字段显示隐藏设置
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="fieldName">字段名称</param>
    internal void HideField(string colName,string fieldName)
    {
      try
      {
        XmlElem xmlFd = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields/field[@name='" + fieldName+ "']");
        if(xmlFd == null)
          return;
        // Toggles the attribute: exactly "true" becomes "false", and any other value, including a
        // missing one, becomes "true".
        if(xmlFd["hidden"] == "true")
        {
          xmlFd.SetAttr("hidden","false");

        }
        else
        {
          xmlFd.SetAttr("hidden","true");
        }
        this._csdfDom.Save();
      }
      catch(Exception ex)
      {
        throw new InnerAppExp("属性隐藏错误" + ex.Message,-1);
        
      }
    }
    #endregion
    #region 获得字段属性
    /// <summary>
    /// 获得字段属性
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="fieldName">字段名</param>
    /// <returns>字段属性集合数组</returns>
    internal StringDictionary GetFieldAttr(string colName,string fieldName)
    {
      // An unknown field yields an empty dictionary; an exception is logged and yields null.
      StringDictionary attrs = new StringDictionary();
      try
      {
        XmlElem xmlFd = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields/field[@name='" + fieldName+ "']");
        if(xmlFd != null)
        {
          attrs.Add("name",xmlFd["name"]);
          attrs.Add("title",xmlFd["title"]);
          string fType = xmlFd["type"];
          attrs.Add("type",fType);
          attrs.Add("visible",xmlFd["visible"]);
          attrs.Add("hidden",xmlFd["hidden"]);
          attrs.Add("notNull" ,xmlFd["notNull"]);
          if(xmlFd["notNull"].Equals("true"))
            attrs.Add("defaultvalue" ,xmlFd["defaultvalue"]);
          if(fType.Equals("fileUpdate"))
            attrs.Add("filespath",xmlFd["filespath"]);
        }
        return attrs;
      }
      catch(Exception ex)
      {
        Todo.DebugOut("[.GetFieldAttr] 读取字段属性出现异常：" + ex.Message);
        return null;
      }
    }

    internal DataTable GetFields(string colName)
    {
      XmlElem fdsNode = this._csdfDom.GetElem("//column[@name='" + colName + "']/fields");
      if(fdsNode == null)
        return null;
      // Each field element becomes a row holding the listed attributes, and the loop below swaps
      // stored codes for display text.
      DataTable dt =  fdsNode.ReadChildNodesTable("field","name,title,type,visible,NameIndex,notNull,hidden");
      if(dt!=null)
      {
        foreach(DataRow dr in dt.Rows)
        {
          string type = DataDo.Get("type",dr);
          // The type code becomes the title from the field type table; visible codes outside the
          // four cases are left as stored.
          dr["type"] = Common.Common.GetFieldTypeAttr(type, "title");
          string visible = DataDo.Get("visible",dr);
          switch(visible)
          {
            case "always":
              dr["visible"] = "总是显示";
              break;
            case "form":
              dr["visible"] = "内容编辑时显示";
              break;
            case "list":
              dr["visible"] = "内容列表中显示";
              break;
            case "none":
              dr["visible"] = "不显示";
              break;
          }
           bool notNull = DataDo.GetBool("notNull", dr);
           if(notNull)
             dr["notNull"] = "允许";
           else
             dr["notNull"] = "不允许";
          // A row is marked as the index when the column element's NameIndex attribute equals the
          // field's name; other rows keep their own NameIndex value.
          if(fdsNode.ParentNode != null && 
            fdsNode.ParentNode["NameIndex"] == DataDo.Get("name",dr))
          {
            dr["NameIndex"] = "索引";

          }
          bool hidden = DataDo.GetBool("hidden", dr);
          if(hidden)
            dr["hidden"] = "隐藏";
          else
            dr["hidden"] = "显示";

        }

      }
      return dt;
    }



    /// <summary>
    /// 设置Name字段索引
    /// </summary>
    /// <param name="colName">栏目名称</param>
    /// <param name="fieldName">栏目下字段名称</param>
    internal void SetFieldNameIndex(string colName ,string fieldName)
    {
      try
      {
        XmlElem colNode = this._csdfDom.GetElem("//column[@name='" + colName + "']");
        // An unknown column leaves colNode null, and the resulting exception is wrapped in an
        // InnerAppExp with code -1.
        colNode.SetAttr("NameIndex" ,fieldName);

        this._csdfDom.Save();
      }
      catch(InnerAppExp ex)
      {
        throw ex;
      }
      catch(Exception ex)
      {
        throw new InnerAppExp("SetFieldNameIndex",ex,-1);
      }
    }
    #endregion
    #endregion
    #endregion
    #endregion
	}
}
