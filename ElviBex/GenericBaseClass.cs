namespace ElviBex
{
	/// <summary>
	/// Base for types that report readiness. IsReady stays false until a derived class sets
	/// _isReady.
	/// </summary>
	public abstract class GenericBaseClass
	{
		protected bool _isReady = false;
		public bool IsReady { get { return _isReady; } }
		protected GenericBaseClass() { }
	}
}
