// What every LUFAPI reply event carries (written for the missing interface).
namespace LUFAPI.events {
  public interface IEventData {
    string ErrorText { get; }
    string getVal(string key);
  }
}
