/*
 * Install page that takes SQL Server credentials, can test them, and stores the connection in the
 * site configuration. Once a connection string has been stored, only an admin session may open it.
 * btnConfirm_Click runs its steps in order: it writes the templated string with the site path,
 * then the database name into the WSDF site attributes, the real string through SitePath, and the
 * name into the CSD file. It finally reloads DefaultSite so the loaded site uses the new database.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using Allavia.WebIntelli.Common;

public partial class Admin_Install_Install : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // 安装之后（已写入站点连接），只有登录的管理员可以再次安装
        if (SiteCore.SitePath.GetSiteConnStr() != "" && NowRequest.Get("adminName", Session) != "admin")
        {
            Response.Redirect("../Login.aspx");
            return;
        }
        // 回发时保留用户填写的站点路径
        if (!IsPostBack)
        {
            // Default is the physical folder one level above this page's folder; it is only set on
            // first load, so an edited path survives postbacks.
            string path = Request.MapPath("../");
            tbSitePath.Text = path;
        }
    }
    protected void btnTestConn_Click(object sender, EventArgs e)
    {
        string sqlServer = tbServerName.Text;
        string userName = tbUserName.Text;
        string pwd = tbPwd.Text;
        string dbName = tbDbName.Text;
        // Any empty field ends the test silently, leaving lbInfo unchanged from the previous
        // request.
        if (sqlServer == "" || userName == "" || pwd == "" || dbName == "") return;
        string connStr = getConnStr(sqlServer, userName, pwd, dbName);
        string sql = " select count(*) from sysobjects;";
        int intCount = SqlDbDo.ReadToIntValue(connStr, sql);
        if (intCount > 0)
        {
            lbInfo.Text = "数据库连接成功!";
        }
        else
        {
            lbInfo.Text = "数据库连接出错!";
        }
    }
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        string sqlServer = tbServerName.Text;
        string userName = tbUserName.Text;
        string pwd = tbPwd.Text;
        string dbName = tbDbName.Text;
        string thisSitePath = tbSitePath.Text;
        // The literal $_DbName_$ token is written in place of the database name here, while the
        // real name goes to the WSDF and CSD files below.
        string connStr = getConnStr(sqlServer, userName, pwd, "$_DbName_$");

        if (!Common.WriteConnStrAndSitePath(thisSitePath, connStr))
        {
            lbInfo.Text = "写入配置出错!";
            return;
        }

        //1.写入WSDF中站点信息
        WsdfAccess.SetSiteAttr("DefaultSite", "dbName", dbName);
        connStr = getConnStr(sqlServer, userName, pwd, dbName);
        SiteCore.SitePath.SetSiteConnStr(connStr);
        //3.写入内容源定义中的数据库名，站点页面的内容访问由此读取
        XmlDoc csdf = new XmlDoc(SiteCore.SitePath.CSDFile);
        csdf.RootElem.SetAttr("dbName", dbName);
        csdf.Save();
        //4.已加载的默认站点改用刚写入的数据库
        SiteManage.LoadSite("DefaultSite");

        Response.Redirect("~/Default.aspx");

    }

    private string getConnStr(string serverName, string userName, string pwd, string dbName)
    {
        // For example, ("srv", "u", "p", "db") gives "server=srv; uid=u; pwd=p; database=db".
        return string.Format("server={0}; uid={1}; pwd={2}; database={3}", serverName, userName, pwd, dbName);
    }
}
