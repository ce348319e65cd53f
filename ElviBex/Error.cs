using System;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace ElviBex
{
    // 内部异常，带UES编码
    public class InnerAppExp : ApplicationException
    {
        private int innerUES;
        public InnerAppExp(string source, string message, int ues)
            : base(message)
        {
            Todo.DebugOut("[" + source + "] " + ues + ";" + message);
            Source=source;
            innerUES = ues;
        }
        public InnerAppExp(string message, int ues)
            : base(message)
        {
            Todo.DebugOut(ues + ";" + message);
            innerUES = ues;
        }
        public InnerAppExp(string source, Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex)
        {
            Todo.DebugOut("[" + source + "] " + ues + ";未知异常：" + ex.Message);
            Source = source;
            innerUES = ues;
        }
        public InnerAppExp(Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex)
        {
            Todo.DebugOut(ues + ";未知异常：" + ex.Message);
            innerUES = ues;
        }
        public int UES { get { return innerUES; } }
        /// <summary>
        /// The format is "code;message", for example "-1;未知异常：..." when the wrapped exception
        /// constructors are used.
        /// </summary>
        public string Output { get { return innerUES + ";" + this.Message; } }
    }

    // 错误列表
    public class ErrorList
    {
        private StringCollection errmsgs;
        private List<int> errnums;
        private bool isOK;

        public ErrorList()
        {
            errmsgs = new StringCollection();
            errnums = new List<int>();
        }

        /// <summary>
        /// IsOK follows only the most recent entry. Code 0 marks success, and any other code marks
        /// failure.
        /// </summary>
        public void Add(string msg, int num)
        {
            Todo.DebugOut(num.ToString() + "" + msg + ";"); //作调式输出

            errmsgs.Add(msg);
            errnums.Add(num);
            if (num == 0)
            {
                isOK = true;
                return;
            }
            isOK = false;
        }

        public void Success()
        {
            errmsgs.Add("操作成功");
            errnums.Add(0);
            isOK = true;
        }

        public void Clear()
        {
            errmsgs.Clear();
            errnums.Clear();
        }

        /// <summary>
        /// The result has one slot per entry, so its length equals Count. Slots for code 0 entries
        /// stay null.
        /// </summary>
        public string[] GetMsg()
        {
            string[] res = new string[errmsgs.Count];
            for (int i = 0; i < errmsgs.Count; i++)
            {
                if (errnums[i] != 0)
                {
                    res[i] = errmsgs[i];
                }
            }

            return res;
        }

        /// <summary>
        /// Entries with code 0 are skipped. Message text is inserted without HTML encoding.
        /// </summary>
        public string GetHtmlOutput(string cssClass)
        {
            string res = "";
            for (int i = 0; i < errmsgs.Count; i++)
            {
                if (errnums[i] != 0)
                {
                    res = res + "<span class=\"" + cssClass + "\">" +
                        errnums[i] + " : " + errmsgs[i] + "</span>";
                }
            }

            return res;
        }

        public Int64 Count { get { return errmsgs.Count; } }
        public Boolean IsOK { get { return isOK; } }

    }
}
