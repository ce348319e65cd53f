using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Allavia.Quick {
    public class InnerAppExp : ApplicationException {
        /// <summary>
        /// Caller-supplied code, exposed by UES and prefixed to Output.
        /// </summary>
        private int innerUES = 0;
        public InnerAppExp(string source, string message, int ues)
            : base(message) {

            Todo.DebugOut("["+source+"] " + ues + ";" + message);
            this.Source = source;
            innerUES = ues;
        }
        public InnerAppExp(string message, int ues)
            : base(message) {

            Todo.DebugOut(ues + ";" + message);
            innerUES = ues;
        }
        /// <summary>
        /// The wrapped exception becomes InnerException, and its message follows a fixed prefix.
        /// </summary>
        public InnerAppExp(string source, System.Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex) {
            Todo.DebugOut("[" + source + "] " + ues + ";未知异常：" + ex.Message);
            this.Source = source;
            innerUES = ues;
        }
        public InnerAppExp(System.Exception ex, int ues)
            : base("未知异常：" + ex.Message, ex) {
            Todo.DebugOut(ues + ";未知异常：" + ex.Message);
            innerUES = ues;
        }

        public int UES { get { return innerUES; } }
        /// <summary>
        /// For example, code 12 with message "x" gives "12;x".
        /// </summary>
        public string Output { get { return innerUES + ";" + this.Message; } }
    }
    public class ErrorList {
        private StringCollection errmsgs = null;
        private List<int> errnums = null;
        private bool isOK = false;

        public ErrorList() {
            errmsgs = new StringCollection();
            errnums = new List<int>();
        }

        public void Add(string msg, int num) {
            Todo.DebugOut(num.ToString()+"" + msg+";");
            errmsgs.Add(msg);
            errnums.Add(num);
            // A nonzero code turns IsOK false even after earlier successes, and a later zero turns
            // it true again.
            if (num == 0)
                isOK = true;
            else
                isOK = false;
        }
        public void Success() {
            errmsgs.Add("操作成功");
            errnums.Add(0);
            isOK = true;
        }
        /// <summary>
        /// Empties both lists but leaves IsOK unchanged.
        /// </summary>
        public void Clear() {
            errmsgs.Clear();
            errnums.Clear();
        }


        /// <summary>
        /// The array keeps one slot per entry, so success entries come back as null: after Add("a",
        /// 5) then Success(), the result is ["a", null].
        /// </summary>
        public string[] GetMsg() {
            string[] str = new string[errmsgs.Count];
            for (int i = 0; i < errmsgs.Count; i++) {
                if (errnums[i] != 0)
                    str[i] = errmsgs[i];
            }
            return str;
        }

        public string GetHtmlOutput(string cssClass) {
            string str = "";
            for (int i = 0; i < errmsgs.Count; i++) {
                if (errnums[i] != 0)
                    str += "<span class=\"" + cssClass + "\">" + errnums[i] + " : " + errmsgs[i] + "</span>";
            }

            return str;
        }

        public long Count { get { return errmsgs.Count; } }
        public bool IsOK { get { return isOK; } }
    }

}
