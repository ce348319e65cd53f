using System;
using System.Data;
using System.Collections.Specialized;
using Allavia.Quick;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 一个内容栏目，所有操作都经由站点的 CsdfAccess (ColumnManage.CsAccess) 完成
    /// </summary>
    public class Column
    {
        private ColumnManage owner = null;
        private string name = "";
        private string title = "";

        public Column(ColumnManage owner)
        {
            this.owner = owner;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// 栏目标题，设置时写入 CSDF
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The store is written before the field, so if SetColumnAttr throws, the cached
                // title keeps its old value. Before Load has run, name is "", and that is the
                // column addressed.
                owner.CsAccess.SetColumnAttr(name, "title", value);
                title = value;
            }
        }

        /// <summary>
        /// 从 CSDF 读取栏目属性
        /// </summary>
        public void Load(string colName)
        {
            StringDictionary attrs = owner.CsAccess.GetColumnAttrs(colName);
            name = colName;
            title = DataDo.Get("title", attrs);
        }

        /// <summary>
        /// 在栏目集中创建栏目（同名时调整名称后重试）
        /// </summary>
        /// <returns>创建成功的栏目名，失败返回 ""</returns>
        public string Create(string colSetPath, string name, string title)
        {
            // Up to 30 names are tried, each adjusted from the previous one. The parameter hides
            // the field, so the field name is set only by Load on success. On failure nothing is
            // loaded.
            for (int i = 0; i < 30; i++)
            {
                if (owner.CsAccess.CreateColumn(colSetPath, name, title))
                {
                    Load(name);
                    return name;
                }
                name = Todo.AdjustName(name);
            }
            return "";
        }

        /// <summary>
        /// These methods pass colName straight through and never use this column's own name.
        /// </summary>
        public bool Clear(string colName)
        {
            return owner.CsAccess.ClearColumn(colName);
        }

        public DataTable GetFields(string colName)
        {
            return owner.CsAccess.GetFields(colName);
        }

        public StringDictionary GetFieldAttr(string colName, string fieldName)
        {
            return owner.CsAccess.GetFieldAttr(colName, fieldName);
        }

        public bool CreateField(string colName, StringDictionary attrs)
        {
            return owner.CsAccess.CreateField(colName, attrs);
        }

        public bool UpdateField(string colName, StringDictionary attrs)
        {
            return owner.CsAccess.UpdateField(colName, attrs);
        }

        public void HideField(string colName, string fieldName)
        {
            owner.CsAccess.HideField(colName, fieldName);
        }

        public bool DeleteField(string colName, string fieldName)
        {
            return owner.CsAccess.DeleteField(colName, fieldName);
        }

        public void SetFieldNameIndex(string colName, string fieldName)
        {
            owner.CsAccess.SetFieldNameIndex(colName, fieldName);
        }
    }
}
