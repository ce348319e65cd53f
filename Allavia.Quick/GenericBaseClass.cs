/*
 * Abstract base exposing a readiness flag that only derived classes can set.
 */
namespace Allavia.Quick
{
	public abstract class GenericBaseClass
	{
		protected GenericBaseClass() { }
		
		public bool IsReady {
			get { return _isReady; }
		}
		protected bool _isReady = false;
	}
}
