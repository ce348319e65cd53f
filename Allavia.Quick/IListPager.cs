/*
 * Contract for dividing a counted list of items into pages and tracking the current page.
 */
namespace Allavia.Quick
{
 public interface IListPager
 {
  int PageSize{get;set;}

        int PageCount { get; }

        int ItemCount { get; set; }
        int PageIndex { get; set; }

        void FreshPager();
 }
}
