/*
 * Wraps a NameValueCollection for reading and writing, and records each changed value in a second
 * collection so callers can tell whether anything changed and what to write back.
 */
using System;
using System.Collections.Specialized;

using Allavia.Quick;

namespace Allavia.Quick
{
	public class ValueCol
	{
		private NameValueCollection _nvc = null;
		private NameValueCollection _wnvc = null;
		public ValueCol(NameValueCollection srcNvc)
		{
			_nvc = srcNvc;
		}

		public string this[string key] {
			get {
				if (_nvc != null)
					return Allavia.Quick.DataDo.Get(key, _nvc);
				return "";
			}
			// The new value is trimmed and compared with the trimmed current value. A missing key
			// throws inside the try and counts as empty. So setting " 5" over "5" records nothing.
			set {
				string val = value.Trim();
				string pVal = "";
				try
				{
					pVal = _nvc[key].Trim();
				}
				catch (Exception) { }
				if (pVal == val)
					return;

				if (_wnvc == null)
					_wnvc = new NameValueCollection();
				_wnvc[key] = val;
				_nvc[key] = val;
			}
		}

		public bool IsModified {
			get
			{
				if (_wnvc != null && _wnvc.HasKeys())
					return true;
				return false;
			}
		}
		/// <summary>
		/// Null until the first real change.
		/// </summary>
		public NameValueCollection NeedWriteData
		{
			get
			{
				return _wnvc;
			}
		}

		public bool GetBool(string key)
		{
			return Allavia.Quick.Todo.ToBool(this[key]);
		}
		public bool GetBool(string key, bool defaultValue)
		{
			return Allavia.Quick.Todo.ToBool(this[key], defaultValue);
		}
		public int GetInt(string key)
		{
			return Allavia.Quick.Todo.ToInt32(this[key]);
		}
		public int GetInt(string key, int defaultValue)
		{
			return Allavia.Quick.Todo.ToInt32(this[key], defaultValue);
		}

		public int Count
		{
			get
			{
				return _nvc.Count;
			}
		}
	}
}
