using System;
using System.Web.UI;
using Allavia.Quick;
using Allavia.WebIntelli.Core;
using Allavia.WebIntelli.Common;

public partial class Admin_ChangePwd : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string adminName = NowRequest.Get("adminName", Session);        
        if (adminName != "admin")
        {
            Response.Redirect("Login.aspx");
            return;
        }
        lbInfo.Text = "";
    }
    protected void btnConfirm_Click(object sender, EventArgs e)
    {
        string oldPwd = tbOldPwd.Text;
        oldPwd = Allavia.Quick.Todo.MD5(oldPwd);
        string newPwd = tbNewPwd.Text;
        string RptPwd = tbRptPwd.Text;
        if (newPwd != RptPwd)
        {
            lbInfo.Text = "新密码两次输入不一致!";
            return;
        }
        // Length is checked on the plain text before hashing, so a 3-character entry is refused
        // and a 20-character one passes.
        if (newPwd.Length < 4 || newPwd.Length > 20)
        {
            lbInfo.Text = "新密码长度不符合要求!";
            return;
        }
        newPwd = Allavia.Quick.Todo.MD5(newPwd);
        string adminPwd = Common.ReadAdminPassword("admin");
        if (adminPwd != oldPwd)
        {
            lbInfo.Text = "旧密码输入错误!";
            return;
        }

        bool res = Common.WriteAdminPassword("admin", newPwd);
        if (!res)
        {
            lbInfo.Text = "密码修改内部错误!";
            return;
        }


        //修改成功后 关闭本窗口
        Response.Write("<script type='text/javascript'>window.close();</script>");
        // Ending the response here stops the rest of the page markup from being sent after the
        // closing script.
        Response.End();

    }
}
