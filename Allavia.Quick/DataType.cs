/*
 * Caches the Type objects for Int32, String, Single and Boolean, looked up once by name in the
 * static constructor. Get looks up any other type name the same way.
 */
using System;

namespace Allavia.Quick
{
	public static class DataType
	{
		private static Type _Int32 = null;
		private static Type _String = null;
		private static Type _Float = null;
		private static Type _Bool = null;

		static DataType()
		{
			_Int32 = Type.GetType("System.Int32");
			_String = Type.GetType("System.String");
			_Float = Type.GetType("System.Single");
			_Bool = Type.GetType("System.Boolean");
		}

		public static Type Int32 { get { return _Int32; } }
		public static Type String { get { return _String; } }
		public static Type Float { get { return _Float; } }
		public static Type Bool { get { return _Bool; } }

		public static Type Get(string typeName)
		{
			try
			{
				// Type.GetType already returns null for a name it cannot find. The catch also
				// turns any exception, such as the one for a null name, into null.
				return Type.GetType(typeName);
			}
			catch
			{
				return null;
			}
		}

	}
}
