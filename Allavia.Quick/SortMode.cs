/*
 * Names the two sort directions, ascending and descending, as enum values.
 */
namespace Allavia.Quick
{
 public  enum SortMode
 {
  ASC,DESC
 }
}
