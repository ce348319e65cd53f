 /// <summary>
 /// Contract for creating a user from a name, returning an integer.
 /// </summary>
 public interface IDataProvider
 {
  int CreateUser(string userName);
 }
