using System;
using System.Collections.Specialized;

namespace ElviBex
{
	// 值集合，基于NameValueCollection实现
	public class ValueCol
	{
		private NameValueCollection _nvc;
		private NameValueCollection _wnvc;

		public ValueCol(NameValueCollection srcNvc)
		{
			_nvc = srcNvc;
		}

		public String this[string key]
		{
			get
			{
				if (_nvc != null)
				{
					return Todo.Get(key, _nvc);
				}
				return "";
			}
			set
			{
				// Both the new and the stored value are trimmed before comparing, so a change only
				// in surrounding spaces is not recorded as an edit.
				string tm = value.Trim();
				string dm = "";
				try
				{
					// A missing key makes the indexer return null, and Trim then throws. The catch
					// leaves dm as "", so any non-empty value counts as a change.
					dm = _nvc[key].Trim();
				}
				catch (Exception)
				{
					// 没有出错，可返回空
				}

				if (dm == tm)
				{// 没有更改直接返回
					return;
				}

				if (_wnvc == null)
				{
					_wnvc = new NameValueCollection();
				}

				// Add appends rather than replacing, so editing one key several times keeps every
				// edited value under that key in NeedWriteData.
				_wnvc.Add(key, tm);

				// The source collection passed to the constructor is updated in place, so the
				// caller's collection sees the new value too.
				_nvc[key] = tm;
			}
		}

		// 是否修改过
		public bool IsModified
		{
			get
			{
				// The write collection is only created on the first real change, so it stays null,
				// and this returns false, until then.
				if (_wnvc != null && _wnvc.HasKeys())
				{
					return true;
				}
				return false;
			}
		}

		// 需要修改的数据
		public NameValueCollection NeedWriteData { get { return _wnvc; } }

		#region 读取指定类型的数据
		public bool GetBool(string key)
		{
			return Todo.ToBool(this[key]);
		}
		public bool GetBool(string key, bool defaultValue)
		{
			return Todo.ToBool(this[key], defaultValue);
		}

		public int GetInt(string key)
		{
			return Todo.ToInt32(this[key]);
		}
		public int GetInt(string key, Int32 defaultValue)
		{
			return Todo.ToInt32(this[key], defaultValue);
		}
		#endregion

		#region 属性
		/// <summary>
		/// 数量
		/// </summary>
		public Int32 Count { get { return _nvc.Count; } }
		#endregion

	}
}
