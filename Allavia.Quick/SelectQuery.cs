/*
 * Assembles SELECT statement text from string parts, either as one query or as a single page that
 * uses TOP with a NOT IN subquery on IdField. Select, From and Where can be set outright or built
 * up piece by piece with the matching Add methods. Those methods format into a StringBuilder
 * seeded with the current value, and assigning the property discards that builder. All parts are
 * inserted as given, so each must already be a valid SQL fragment.
 */
using System.Data.Common;
using System.Text;
using Allavia.Quick;

namespace Allavia.Quick
{
	/// <summary>
	/// 查询尽量用这个类。适用于Mysql，SQLServer。
	/// </summary>
	public class SelectQuery
	{
		/// <summary>
		/// Written after the OrderBy columns using its ToString text.
		/// </summary>
		private SortMode _SortMode;

		/// <summary>
		/// 构造一个仅仅Select操作的对象。出现分页查询错误。
		/// </summary>
		public SelectQuery()
		{
			_IsPageing = false;
		}
		/// <summary>
		/// 构造一个新的实例。可选是否为分页查询。if isPageing == true then 必须指定IdField ，否则会导致分页查询错误。
		/// </summary>
		/// <param name="isPageing">是否分页查询。</param>
		public SelectQuery(bool isPageing)
		{
			_IsPageing = isPageing;
		}
		/// <summary>
		/// 生成分页查询语句。
		/// </summary>
		/// <param name="pageSize">每页显示的记录数。</param>
		/// <param name="pageIndex">当前显示页的页码。</param>
		/// <returns>成功则返回Sql语句，失败则返回空。</returns>
		public string GetPagerSql(int pageSize, int pageIndex)
		{
			// Returns "" when pageSize is below 1, pageIndex is negative, paging is off, or Select
			// or From is empty.
			if (pageSize < 1 || string.IsNullOrEmpty(Select) || !IsPageing || pageIndex < 0 || string.IsNullOrEmpty(From)) return "";
			// The first page needs no exclusion subquery. For example, pageSize 10 gives "select
			// top 10 <Select> from <From> where ... order by ...".
			if (pageIndex == 0)
			{
				StringBuilder sb = new StringBuilder(128);
				sb.AppendFormat("select top {0} {1} ", pageSize, Select);
				sb.AppendFormat("  from {0} ", From);
				if (!string.IsNullOrEmpty(Where)) sb.AppendFormat("where {0} ", Where);
				if (!string.IsNullOrEmpty(OrderBy)) sb.AppendFormat("order by {0} {1}", OrderBy, SortMode);
				sb.AppendFormat(" ;");
				return sb.ToString();
			}
			else
			{
				if (string.IsNullOrEmpty(IdField)) return "";

				StringBuilder sb = new StringBuilder(256);
				sb.AppendFormat("select top {0} {1} ", pageSize, Select);
				sb.AppendFormat("  from {0} ", From);
				sb.AppendFormat(" where {0} not in ", IdField);
				// Skips the first pageSize*pageIndex ids. For example, pageSize 10 and pageIndex 2
				// exclude the top 20 ids from the subquery and take the top 10 of the remaining
				// rows.
				sb.AppendFormat("     ( select top {0} {1} ", pageSize * pageIndex, IdField);
				sb.AppendFormat("         from {0} ", From);
				string order = "";
				if (!string.IsNullOrEmpty(OrderBy)) order = string.Format("order by {0} {1}", OrderBy, SortMode);
				if (!string.IsNullOrEmpty(Where))
				{
					// The Where text appears twice: inside the subquery before the order clause,
					// and again in the outer query as "and (<Where>)" followed by the same order
					// clause.
					sb.AppendFormat(" where {0} {1} ) and ({0}) {1};", Where, order);
				}
				else
				{
					// Without a Where clause, the order clause closes the subquery and is repeated
					// for the outer query.
					sb.AppendFormat(" {0} ) {0} ;", order);
				}
				return sb.ToString();
			}
		}
		/// <summary>
		/// 生成非分页查询语句。
		/// </summary>
		/// <returns>成功则返回Sql语句，失败则返回空。</returns>
		public string GetNormalSql()
		{
			if (string.IsNullOrEmpty(Select) || string.IsNullOrEmpty(From)) return "";
			StringBuilder sb = new StringBuilder(128);
			sb.AppendFormat("select {0} ", Select);
			sb.AppendFormat("  from {0} ", From);
			if (!string.IsNullOrEmpty(Where)) sb.AppendFormat("where {0} ", Where);
			if (!string.IsNullOrEmpty(OrderBy)) sb.AppendFormat("order by {0} {1}", OrderBy, SortMode);
			sb.AppendFormat(" ;");
			return sb.ToString();
		}


		private bool _IsPageing = false;
		/// <summary>
		/// 是否启用分页查询功能。(默认是False) true-启用，false-不启用。
		/// </summary>
		public bool IsPageing { get { return _IsPageing; } set { _IsPageing = value; } }

		private string _Select = "";
		private StringBuilder _SelectSb = null;
		/// <summary>
		/// 要查询的字段。
		/// </summary>
		public string Select
		{
			get
			{
				// Once an Add call has created a builder, the builder's text replaces the stored
				// string.
				if (_SelectSb != null) return _SelectSb.ToString();
				return _Select;
			}
			// Assigning a value drops any text appended so far through SelectAdd.
			set { _Select = value; _SelectSb = null; }
		}
		/// <summary>
		/// 追加查询字段。
		/// </summary>
		public void SelectAdd(string select, params object[] args)
		{
			// The builder starts from the current _Select and no separator is inserted. For
			// example, Select "a" followed by SelectAdd(",{0}", "b") gives "a,b". The capacity is
			// only a hint of four times the format length.
			if (_SelectSb == null) _SelectSb = new StringBuilder(_Select, select.Length * 4);
			_SelectSb.AppendFormat(select, args);
		}
		private string _From = "";
		private StringBuilder _FromSb = null;
		/// <summary>
		/// 要查询的表名(复杂表名)。
		/// </summary>
		public string From
		{
			get
			{
				if (_FromSb != null) return _FromSb.ToString();
				return _From;
			}
			set { _From = value; _FromSb = null; }
		}
		/// <summary>
		/// 追加查询语句。
		/// </summary>
		public void FromAdd(string from, params object[] args)
		{
			// Works the same way as SelectAdd, seeding the builder from the current _From.
			if (_FromSb == null) _FromSb = new StringBuilder(_From, from.Length * 4);
			_FromSb.AppendFormat(from, args);
		}
		private string _Where = "";
		private StringBuilder _WhereSb = null;
		/// <summary>
		/// 设置查询条件，可为空表示不设置。
		/// </summary>
		/// <remarks>
		/// 如果该查询为分页查询，请勿设置该查询的topN 值(或，无符号的这些数字)。
		/// </remarks> 
		public string Where
		{
			get
			{
				if (_WhereSb != null) return _WhereSb.ToString();
				return _Where;
			}
			set { _Where = value; _WhereSb = null; }
		}
		/// <summary>
		/// 追加查询条件。
		/// </summary>
		public void WhereAdd(string where, params object[] args)
		{
			// Works the same way as SelectAdd, so any AND/OR joining the conditions must be part
			// of the appended text.
			if (_WhereSb == null) _WhereSb = new StringBuilder(_Where, where.Length * 4);
			_WhereSb.AppendFormat(where, args);
		}

		/// <summary>
		/// Required for every page after the first; if it is empty, GetPagerSql returns "" for
		/// those pages.
		/// </summary>
		private string _IdField = "";
		/// <summary>
		/// 只要IsPageing = true 则，需指定表的身份字段。
		/// </summary>
		public string IdField { get { return _IdField; } set { _IdField = value; } }

		private string _OrderBy = "";
		/// <summary>
		/// 排序字段名(字段之间用逗号分开)。
		/// </summary>
		public string OrderBy { get { return _OrderBy; } set { _OrderBy = value; } }

		/// <summary>
		/// 排序类型，默认升序。
		/// </summary>
		public SortMode SortMode { get { return _SortMode; } set { _SortMode = value; } }
	}
}
