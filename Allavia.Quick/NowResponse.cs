using System.Web.UI.WebControls;

namespace Allavia.Quick {
	public static class NowResponse {
		/// <summary>
		/// Valid only while a request is being handled, because HttpContext.Current is null
		/// otherwise.
		/// </summary>
		public static System.Web.HttpResponse _ {
			get {
				return System.Web.HttpContext.Current.Response;
			}
		}

		/// <summary>
		/// 显示错误提示信息
		/// </summary>
		/// <param name="lb">文本框</param>
		/// <param name="msg">提示内容</param>
		public static void ShowMessage(Label lb, string msg) {
			if (lb == null || string.IsNullOrEmpty(msg)) return;
			lb.Text = msg;
			lb.Visible = true;
			// End stops the request, so nothing after the caller's call runs; the label is written
			// out first, as the page will not render it.
			lb.RenderControl(new System.Web.UI.HtmlTextWriter(_.Output));
			_.End();
		}

		/// <summary>
		/// 显示错误提示信息
		/// </summary>
		/// <param name="lb">文本框</param>
		/// <param name="msg">提示内容</param>
		public static void ShowMessage(Label lb, string msg, bool isEnd) {
			if (lb == null || string.IsNullOrEmpty(msg)) return;
			lb.Text = msg;
			lb.Visible = true;
			if (isEnd) {
				lb.RenderControl(new System.Web.UI.HtmlTextWriter(_.Output));
				_.End();
			}
		}

		/// <summary>
		/// 结果清除当前页面的 QueryString
		/// </summary>
		public static void RedirectFresh() {
			_.Redirect(System.Web.HttpContext.Current.Request.Path);
		}

		/// <summary>
		/// 使用指定的新的 QueryString 刷新当前页面
		/// </summary>
		/// <param name="newQueryString">新的查询字符串</param>
		public static void RedirectFresh(string newQueryString) {
			// The text is appended as given. An empty string leaves a trailing "?".
			_.Redirect(System.Web.HttpContext.Current.Request.Path + "?" + newQueryString);
		}

	}
}
