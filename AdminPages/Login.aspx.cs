using System;
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using Allavia.WebIntelli.Common;

public partial class Admin_Login : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        lbResult.Visible = false;
        string adminName = NowRequest.Get("adminName", Session);        
        // Sessions already logged in skip the form.
        if (adminName == "admin")
        {
            Response.Redirect("Default.aspx");
        }
    }
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        string inputName = tbLogName.Text.Trim();
        string inputPwd = tbPwd.Text;
        //取密码md5值
        inputPwd = Todo.MD5(inputPwd);
        //管理员密码
        string pwd = Common.ReadAdminPassword(inputName);
        // Both the name and the hashed password must match.
        if (inputName == "admin" && inputPwd == pwd)
        {

            // Page_Load here and on ChangePwd check for this exact value.
            Session["adminName"] = "admin";
            Response.Redirect("Default.aspx");
        }
        else
        {
            lbResult.Visible = true;
        }
    }
}
